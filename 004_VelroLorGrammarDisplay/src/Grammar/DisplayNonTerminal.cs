/*
 * Holds the Irony NonTerminal objects of the display grammar, each pairing a rule name with the
 * AST node class meant to represent it. Initialize replaces all of them with fresh instances,
 * including the QualifiedName ones declared on the base class, and DisplayGrammar assigns their
 * Rule properties afterwards. The parameterless constructor always initializes, which the
 * grammar's new() constraint relies on; the bool constructor lets a caller skip this.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.Display.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Grammar
{
    public class DisplayNonTerminal : NonTerminalBase
    {
        public NonTerminal DisplayDefinition { get; set; }
        public NonTerminal DisplayBody { get; set; }
        public NonTerminal VariableAssignments { get; set; }
        public NonTerminal VariableAssignment { get; set; }
        public NonTerminal StylesBlock { get; set; }
        public NonTerminal StylesBody { get; set; }
        public NonTerminal StyleBlock { get; set; }
        public NonTerminal ScriptsBlock { get; set; }
        public NonTerminal ScriptsBody { get; set; }
        public NonTerminal ScriptBlock { get; set; }

        /// <summary>
        /// Passing false leaves the properties declared here null until Initialize is called.
        /// </summary>
        public DisplayNonTerminal(bool initialize)
        {
            if (initialize)
            {
                Initialize();
            }
        }
        public DisplayNonTerminal()
        {
            Initialize();
        }
        
        /// <summary>
        /// Each call builds new NonTerminal objects, so any Rule set on the earlier ones is
        /// dropped; rules must be assigned after the last call.
        /// </summary>
        public void Initialize()
        {
            DisplayDefinition = new NonTerminal("display_definition", typeof(DisplayDefinitionNode));
            DisplayBody = new NonTerminal("display_body", typeof(DisplayBodyNode));
            VariableAssignments= new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
            VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
            StylesBlock = new NonTerminal("styles_block", typeof(StylesBlockNode));
            StylesBody = new NonTerminal("styles_body", typeof(StylesBodyNode));
            StyleBlock = new NonTerminal("style_block", typeof(StyleBlockNode));
            ScriptsBlock = new NonTerminal("scripts_block", typeof(ScriptsBlockNode));
            ScriptsBody = new NonTerminal("scripts_body", typeof(ScriptsBodyNode));
            ScriptBlock = new NonTerminal("script_block", typeof(ScriptBlockNode));
            // The qualified-name nonterminals are set up here too, so DisplayGrammar can use
            // NonTerminal.QualifiedName in its rule.
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }
    }
}
