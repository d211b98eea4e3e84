/*
 * Supplies the keyword and punctuation terminals of the locale grammar. Each TerminalKeyWord
 * string becomes an Irony KeyTerm that LanguageGrammar places in its rules.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Grammar
{
    public class LanguageTerminal : TerminalBase
    {
        #region Definitions

        public KeyTerm LocaleTerm { get; set; }
        public KeyTerm KeyValuesTerm { get; set; }
        public KeyTerm EndLocaleTerm { get; set; }
        public KeyTerm EqualTerm { get; set; }
        public KeyTerm OpenBracketTerm { get; set; }
        public KeyTerm CloseBracketTerm { get; set; }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // The base initialization runs first. The grammar also uses the Identifier and
            // StringLiteral terminals, which come from TerminalBase and are not declared here.
            base.Initialize();

            this.LocaleTerm = this.ToTerm(TerminalKeyWord.Locale);
            this.KeyValuesTerm = this.ToTerm(TerminalKeyWord.KeyValues);
            this.EndLocaleTerm = this.ToTerm(TerminalKeyWord.EndLocale);
            this.EqualTerm = this.ToTerm(TerminalKeyWord.Equals);
            this.OpenBracketTerm = this.ToTerm(TerminalKeyWord.OpenBracket);
            this.CloseBracketTerm = this.ToTerm(TerminalKeyWord.CloseBracket);
        }

        #endregion
    }
}
