/*
 * Keeps the literal keyword and symbol text of the display language in one place. DisplayTerminal
 * turns these strings into terms, so editing a value here changes the source text that the parser
 * accepts.
 */
namespace VelroLor.Grammar.Display.Grammar
{
    public static class TerminalKeyWord
    {
        public const string Display = "Display";
        public const string Scripts = "Scripts";
        public const string Script = "Script";
        public const string Styles = "Styles";
        public const string Style = "Style";
        public const string EndDisplay = "EndDisplay";
        public const string OpenParenthese = "(";
        public const string CloseParenthese = ")";
        public const string Equals = "=";
        public const string OpenBracket = "{";
        public const string CloseBracket = "}";
        public const string Dot = ".";
    }
}
