/*
 * Binds each non-terminal of the external process grammar to an Irony NonTerminal whose node type
 * is one of this assembly's C# node classes. When Irony builds the syntax tree, it creates that
 * node type for the rule, so the parsed tree uses the C# source-generating overrides.
 */
using VelroLor.Grammar.ExternalProcess.CSharp.Node;
using VelroLor.Grammar.ExternalProcess.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Grammar
{
    /// <summary>
    /// This class has the same simple name as the base class it extends. The base is therefore
    /// written with its full namespace. ExternalProcessParser selects this subclass as
    /// CSharp.Grammar.ExternalProcessNonTerminal when it builds ExternalProcessGrammar.
    /// </summary>
    public class ExternalProcessNonTerminal : VelroLor.Grammar.ExternalProcess.Grammar.ExternalProcessNonTerminal
    {
        /// <summary>
        /// The constructor only fills the non-terminal properties the base class declares. Each one
        /// pairs a rule name with the node type to create. Replacing a typeof here changes which
        /// node class generates source for that rule.
        /// </summary>
        public ExternalProcessNonTerminal() : base(false)
        {
            ExternalProcessDefinition = new NonTerminal("external_process_definition", typeof(ExternalProcessDefinitionNode));
            ExternalProcessDeclaration = new NonTerminal("external_process_declaration", typeof(ExternalProcessDeclarationNode));
            ExternalProcessDeclarationBody = new NonTerminal("external_process_body", typeof(ExternalProcessDeclarationBodyNode));

            UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
            UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));

            // Unlike the others, these two rule names come from NonTerminalName constants rather
            // than string literals.
            VariableAssignments = new NonTerminal(NonTerminalName.variable_assignments, typeof(VariableAssignmentsNode));
            VariableAssignment = new NonTerminal(NonTerminalName.variable_assignment, typeof(VariableAssignmentNode));

            ExternalProcessInputsDeclaration = new NonTerminal("external_process_inputs_declaration", typeof(ExternalProcessInputsDeclarationNode));
            ExternalProcessOutputsDeclaration = new NonTerminal("external_process_outputs_declaration", typeof(ExternalProcessOutputsDeclarationNode));

            VariableDeclarations = new NonTerminal("variable_declarations", typeof(VariableDeclarationsNode));
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
            VariableType = new NonTerminal("variable_type", typeof(VariableTypeNode));

            // The type-name rules, generic_list and the three qualified_name rules, are also bound
            // to C# node classes. Declared types are therefore handled by the overrides in this
            // assembly too.
            GenericList = new NonTerminal("generic_list", typeof(GenericListNode));
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }
    }
}
