/*
 * Holds the literal text the scanner matches for each keyword and punctuation mark. Changing a
 * value changes the source syntax the grammar accepts.
 */
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Language.Grammar
{
    public static class TerminalKeyWord
    {
        public const string Locale = "Locale";
        public const string KeyValues = "KeyValues";
        public const string EndLocale = "EndLocale";
        public const string Equals = "=";
        public const string OpenBracket = "{";
        public const string CloseBracket = "}";
        public const string Dot = ".";
    }
}
