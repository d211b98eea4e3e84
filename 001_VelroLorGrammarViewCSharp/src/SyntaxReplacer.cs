/*
 * Converts words of a source notation into C# text: type and keyword words become C# names,
 * question marks are dropped, and operator words become C# symbols. The static methods share no
 * state, so callers can apply them in any order.
 */
namespace VelroLor.Grammar.View.CSharp
{
    using System;
    using System.Text.RegularExpressions;

    public class SyntaxReplacer
    {
        public static string PerformKeywordReplacements(string processLine)
        {
            // The regex pass replaces a keyword only when whitespace or a line edge bounds it, so
            // "<Text>" is untouched there; the chained Replace calls convert those generic forms.
            // Example: "Text name" becomes "string name".
            return ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(processLine, "Empty", "null"), "VAR", "var"), "Text", "string"), "Integer", "int"), "Date", "DateTime")
                .Replace("<Text>", "<string>")
                .Replace("<Integer>", "<int>")
                .Replace("<Date>", "<DateTime>");
        }

        private static string ReplaceKeyword(string processLine, string keyword, string replaceValue)
        {
            // The lookarounds match the boundaries without consuming them, so surrounding
            // whitespace is kept.
            return Regex.Replace(processLine, string.Format(@"(?<=^|\s){0}(?=\s|$)", keyword), replaceValue);
        }

        public static string PerformNullableIndicatorReplacements(string processLine)
        {
            // Every "?" in the line is removed, including any inside literals.
            return processLine.Replace("?", string.Empty);
        }

        public static string PerformOperatorReplacements(string ilOperator)
        {
            // Checks run in order and the first contained word wins; no match yields lowercase
            // "unknown".
            if (ilOperator.Contains("Increased"))
            {
                return "+";
            }
            if (ilOperator.Contains("Decreased"))
            {
                return "-";
            }
            if (ilOperator.Contains("Multiplied"))
            {
                return "*";
            }
            if (ilOperator.Contains("Divided"))
            {
                return "/";
            }

            return "unknown";
        }

        public static string PerformBooleanOperatorReplacement(string ilBooleanOperator)
        {
            switch (ilBooleanOperator)
            {
                case "IsEqualTo":
                    return "==";
                case "IsNotEqualTo":
                    return "!=";
                case "IsGreaterThan":
                    return ">";
                case "IsLessThan":
                    return "<";
                case "IsGreaterThanOrEqualTo":
                    return ">=";
                case "IsLessThanOrEqualTo":
                    return "<=";
                default:
                    // Matching is exact and case-sensitive; anything else yields capitalised
                    // "Unknown".
                    return "Unknown";
            }
        }
    }
}
