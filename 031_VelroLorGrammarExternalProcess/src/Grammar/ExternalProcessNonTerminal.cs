/*
 * Holds the nonterminal objects for the external-process grammar. It creates each one with its
 * parse name and the AST node type Irony builds for it. ExternalProcessGrammar reads these
 * properties to assign rules, so Initialize must have run before the grammar constructor uses
 * them. The three qualified-name nonterminals set at the end are inherited from NonTerminalBase
 * but are bound here to this namespace's node classes.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.ExternalProcess.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Grammar
{
    public class ExternalProcessNonTerminal : NonTerminalBase
    {
        public NonTerminal ExternalProcessDeclaration { get; set; }
        public NonTerminal ExternalProcessDeclarationBody { get; set; }
        public NonTerminal VariableType { get; set; }
        public NonTerminal GenericList { get; set; }
        public NonTerminal UsesStatements { get; set; }
        public NonTerminal UsesStatement { get; set; }
        public NonTerminal ExternalProcessDefinition { get; set; }
        public NonTerminal ExternalProcessInputsDeclaration { get; set; }
        public NonTerminal ExternalProcessOutputsDeclaration { get; set; }
        public NonTerminal VariableAssignment { get; set; }
        public NonTerminal VariableAssignments { get; set; }
        public NonTerminal VariableDeclaration { get; set; }
        public NonTerminal VariableDeclarations { get; set; }

        /// <summary>
        /// Passing false leaves every property unset, so Initialize must be called before the set
        /// is used to build rules.
        /// </summary>
        public ExternalProcessNonTerminal(bool initialize)
        {
            if (initialize) Initialize();
        }

        /// <summary>
        /// The parameterless constructor satisfies the new() constraint on ExternalProcessGrammar
        /// and always initializes.
        /// </summary>
        public ExternalProcessNonTerminal()
        {
            Initialize();
        }

        /// <summary>
        /// Calling this again replaces every nonterminal with a new instance, and rules assigned to
        /// the earlier instances are not carried over.
        /// </summary>
        public void Initialize()
        {
            ExternalProcessDefinition = new NonTerminal("external_process_definition", typeof(ExternalProcessDefinitionNode));
            ExternalProcessDeclaration = new NonTerminal("external_process_declaration", typeof(ExternalProcessDeclarationNode));
            ExternalProcessDeclarationBody = new NonTerminal("external_process_body", typeof(ExternalProcessDeclarationBodyNode));
            UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
            UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));
            // These two take their names from the shared NonTerminalName constants rather than
            // string literals.
            VariableAssignments = new NonTerminal(NonTerminalName.variable_assignments, typeof(VariableAssignmentsNode));
            VariableAssignment = new NonTerminal(NonTerminalName.variable_assignment, typeof(VariableAssignmentNode));
            ExternalProcessInputsDeclaration = new NonTerminal("external_process_inputs_declaration", typeof(ExternalProcessInputsDeclarationNode));
            ExternalProcessOutputsDeclaration = new NonTerminal("external_process_outputs_declaration", typeof(ExternalProcessOutputsDeclarationNode));
            VariableDeclarations = new NonTerminal("variable_declarations", typeof(VariableDeclarationsNode));
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
            VariableType = new NonTerminal("variable_type", typeof(VariableTypeNode));
            // VariableTypeNode.Init compares against the name "generic_list" to tell a list type
            // from a plain identifier, so renaming it here breaks that check.
            GenericList = new NonTerminal("generic_list", typeof(GenericListNode));
            
            // Replaces the inherited qualified-name nonterminals so the tree is built from this
            // namespace's QualifiedName node classes.
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }
    }
}
