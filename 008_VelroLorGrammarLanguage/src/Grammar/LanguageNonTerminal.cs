/*
 * Holds the Irony nonterminals of the locale grammar and binds each one to the AST node type built
 * for it. LanguageGrammar attaches its rules to these same instances, so they must exist before
 * the grammar constructor assigns rules.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.Language.Node;
using Irony.Parsing;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Language.Grammar
{
    public class LanguageNonTerminal : NonTerminalBase
    {
        #region Definitions

        public NonTerminal LanguageDefinition { get; set; }
        public NonTerminal LanguageBody { get; set; }
        public NonTerminal KeyValuesBlock { get; set; }
        public NonTerminal VariableAssignments { get; set; }
        public NonTerminal VariableAssignment { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// With false, Initialize is skipped, so none of the nonterminals it creates are assigned
        /// until it is called.
        /// </summary>
        public LanguageNonTerminal(bool initialize)
        {
            if (initialize)
            {
                this.Initialize();
            }
        }

        public LanguageNonTerminal()
        {
            this.Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call replaces all eight nonterminals with new instances, so calling it after the
        /// grammar has set its rules discards those rules. The three qualified-name nonterminals
        /// are inherited properties and are also assigned here.
        /// </summary>
        public void Initialize()
        {
            #region Definitions

            this.LanguageDefinition = new NonTerminal("language_definition", typeof(LanguageDefinitionNode));
            this.LanguageBody = new NonTerminal("language_body", typeof(LanguageBodyNode));
            this.KeyValuesBlock = new NonTerminal("key_values", typeof(KeyValuesBlockNode));
            this.VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
            this.VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));

            #endregion

            this.QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }

        #endregion
    }
}
