/*
 * Turns keyword and punctuation text from TerminalKeyWord into KeyTerm objects that DisplayGrammar
 * uses in its rules. Initialize is an override, so the base class decides when it runs, and it
 * calls base.Initialize before setting these terms.
 */
using Irony.Parsing;
using VelroLor.Grammar.Common.Grammar;

namespace VelroLor.Grammar.Display.Grammar
{
    public class DisplayTerminal : TerminalBase
    {
        public KeyTerm DisplayTerm { get; set; }
        public KeyTerm ScriptsTerm { get; set; }
        public KeyTerm ScriptTerm { get; set; }
        public KeyTerm StylesTerm { get; set; }
        public KeyTerm StyleTerm { get; set; }
        public KeyTerm EndDisplayTerm { get; set; }
        public KeyTerm OpenParentheseTerm { get; set; }
        public KeyTerm CloseParentheseTerm { get; set; }
        public KeyTerm EqualTerm { get; set; }
        public KeyTerm OpenBracketTerm { get; set; }
        public KeyTerm CloseBracketTerm { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // Each term matches the exact text of its constant, e.g. the Display and EndDisplay
            // keywords around a definition.
            DisplayTerm = ToTerm(TerminalKeyWord.Display);
            ScriptsTerm = ToTerm(TerminalKeyWord.Scripts);
            ScriptTerm = ToTerm(TerminalKeyWord.Script);
            StylesTerm = ToTerm(TerminalKeyWord.Styles);
            StyleTerm = ToTerm(TerminalKeyWord.Style);
            EndDisplayTerm = ToTerm(TerminalKeyWord.EndDisplay);
            OpenParentheseTerm = ToTerm(TerminalKeyWord.OpenParenthese);
            CloseParentheseTerm = ToTerm(TerminalKeyWord.CloseParenthese);
            // The assignment rule uses this term between an identifier and a string literal.
            EqualTerm = ToTerm(TerminalKeyWord.Equals);
            OpenBracketTerm = ToTerm(TerminalKeyWord.OpenBracket);
            CloseBracketTerm = ToTerm(TerminalKeyWord.CloseBracket);
        }
    }
}
