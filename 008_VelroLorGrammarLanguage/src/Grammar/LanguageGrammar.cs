/*
 * Defines the grammar of a locale file: the Locale keyword, a qualified name, a body, and
 * EndLocale. The body is a list of assignments followed by a KeyValues block in braces. The
 * constructor attaches rules to the terminal and nonterminal objects that the base class supplies,
 * then sets the root where parsing starts.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Language.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Grammar
{
    [Language("VelroLor.Grammar.Language", "1.0", "VelroLor Language Grammar")]
    public class LanguageGrammar<TNonTerminal, TTerminal> : Common.Grammar.GrammarBase<TNonTerminal, TTerminal>
        where TNonTerminal : LanguageNonTerminal, new()
        where TTerminal : LanguageTerminal, new()
    {
        #region Constructors
        
        /// <summary>
        /// This input matches the rules: Locale App.Strings Locale = "en" KeyValues { Title = "Hi"
        /// } EndLocale. Both assignment lists use MakeStarRule with a null delimiter, so either
        /// list may be empty and entries need no separator.
        /// </summary>
        public LanguageGrammar()
            : base()
        {
            this.MarkReservedWords();
            this.MarkTransient();

            // language definition:
            this.NonTerminal.LanguageDefinition.Rule = this.Terminal.LocaleTerm
                + this.NonTerminal.QualifiedName
                + this.NonTerminal.LanguageBody
                + this.Terminal.EndLocaleTerm;

            // language body:
            this.NonTerminal.LanguageBody.Rule = this.NonTerminal.VariableAssignments
                + this.NonTerminal.KeyValuesBlock;

            // key values
            this.NonTerminal.KeyValuesBlock.Rule = this.Terminal.KeyValuesTerm
                + this.Terminal.OpenBracketTerm
                + this.NonTerminal.VariableAssignments
                + this.Terminal.CloseBracketTerm;

            // variable assignments:
            this.NonTerminal.VariableAssignments.Rule = MakeStarRule(this.NonTerminal.VariableAssignments, null, this.NonTerminal.VariableAssignment);

            // variable assignment:
            this.NonTerminal.VariableAssignment.Rule = this.Terminal.Identifier
                + this.Terminal.EqualTerm
                + this.Terminal.StringLiteral;

            // Parsing starts at LanguageDefinition, so the whole input must match that rule.
            this.Root = this.NonTerminal.LanguageDefinition;
        }

        #endregion

        private void MarkReservedWords()
        {
        }

        private void MarkTransient()
        {
        }
    }
}
