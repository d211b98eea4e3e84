/*
 * Replaces the base grammar's nonterminals with ones that build HTML-specific node types, so a
 * parse with this grammar yields this namespace's node classes. Each nonterminal pairs a rule name
 * with the node type Irony creates for matches of that rule.
 */
using VelroLor.Grammar.Display.Html.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Html.Grammar
{
	public class DisplayNonTerminal : VelroLor.Grammar.Display.Grammar.DisplayNonTerminal
	{
		public DisplayNonTerminal()
			: base(false)
		{
			// Each rule name gets the HTML node subclass of the same role; for example,
			// display_definition gets DisplayDefinitionNode, whose GenerateSource passes its
			// output to DisplayWriter.
			this.DisplayDefinition = new NonTerminal("display_definition", typeof(DisplayDefinitionNode));
			this.DisplayBody = new NonTerminal("display_body", typeof(DisplayBodyNode));

			this.VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
			this.VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));

			this.StylesBlock = new NonTerminal("styles_block", typeof(StylesBlockNode));
			this.StylesBody = new NonTerminal("styles_body", typeof(StylesBodyNode));
			this.StyleBlock = new NonTerminal("style_block", typeof(StyleBlockNode));

			this.ScriptsBlock = new NonTerminal("scripts_block", typeof(ScriptsBlockNode));
			this.ScriptsBody = new NonTerminal("scripts_body", typeof(ScriptsBodyNode));
			this.ScriptBlock = new NonTerminal("script_block", typeof(ScriptBlockNode));

			this.QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
			this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
			this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
		}
	}
}
