/*
 * Provides static string rewrites that turn process-language lines into C#-style text. They cover
 * case-sensitive replacement of IF and ELSE, whole-word keyword and type mapping, nullable marker
 * removal, process name substitution and the mapping of named boolean operators to symbols.
 */
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

namespace VelroLor.Grammar.Process
{
    public class SyntaxReplacer
    {
        public static string PerformElseReplacements(string processLine)
        {
            // Plain Replace changes every occurrence, even inside longer words. ELSE is lowered
            // before IF, so "ELSE IF" becomes "else if".
            return PerformIfReplacements(processLine.Replace("ELSE", "else"));
        }

        public static string PerformIfReplacements(string processLine)
        {
            return processLine.Replace("IF", "if");
        }

        public static string PerformKeywordReplacements(string processLine)
        {
            // The nested calls run innermost first, from Empty to Currency?. Each keyword must
            // stand alone between whitespace or line ends, so "Integer?" escapes the Integer rule
            // and is caught by the Integer\? rule, giving "NullableInteger".
            return ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(processLine, "Empty", "null"), "VAR", "var"), "Text", "string"), "Integer", "int"), "Date", "DateTime"), "Decimal\\?", "NullableDecimal"), "int\\?", "NullableInteger"), "Integer\\?", "NullableInteger"), "Date\\?", "NullableDate"), "Currency\\?", "NullableCurrency")
                .Replace("<Text>", "<string>")
                .Replace("<Integer>", "<int>")
                .Replace("<Date>", "<DateTime>");
        }

        public static string ReplaceKeyword(string processLine, string keyword, string replaceValue)
        {
            RegexOptions options = RegexOptions.None;
            // The keyword goes into the pattern unescaped, so callers pass regex text, which is
            // why question marks arrive as \?.
            var keywordRegEx = string.Format("(?<=^|\\s){0}(?=\\s|$)", keyword);
            processLine = Regex.Replace(processLine, keywordRegEx, replaceValue, options);
            return processLine;
        }

        public static string PerformNullableIndicatorReplacements(string processLine)
        {
            RegexOptions options = RegexOptions.None;
            var nullableIndicatorRegEx = "(?<=^|[^\\s-?])\\?";
            processLine = Regex.Replace(processLine, nullableIndicatorRegEx, string.Empty, options);
            return processLine;
        }

        public static string PerformProcessNameReplacement(string processLine, Dictionary<string, string> processNameReplacementList)
        {
            foreach (KeyValuePair<string, string> processNameReplacementPair in processNameReplacementList)
            {
                // A name matches only after a line start or whitespace and before a non-word
                // character or line end. With {"Calc": "CalcA"}, the line "x = Calc(1)" becomes "x
                // = CalcA(1)", but "Calculate" is left alone. Each pair works on the output of the
                // one before it.
                var regexPattern = string.Format("(?<=^|\\s){0}(?=\\W|$)", processNameReplacementPair.Key);
                processLine = Regex.Replace(processLine, regexPattern, processNameReplacementPair.Value);
            }
            return processLine;
        }

        public static string PerformBooleanOperatorReplacement(string ilBooleanOperator)
        {
            // Matching is exact and case-sensitive. Each comparison name and its Text variant map
            // to the same symbol, the four string-method names pass through unchanged, and any
            // other input throws an ApplicationException that quotes it.
            switch (ilBooleanOperator)
            {
                case "IsEqualTo":
                case "TextIsEqualTo":
                    return "==";
                case "IsNotEqualTo":
                case "TextIsNotEqualTo":
                    return "!=";
                case "IsGreaterThan":
                case "TextIsGreaterThan":
                    return ">";
                case "IsLessThan":
                case "TextIsLessThan":
                    return "<";
                case "IsGreaterThanOrEqualTo":
                case "TextIsGreaterThanOrEqualTo":
                    return ">=";
                case "IsLessThanOrEqualTo":
                case "TextIsLessThanOrEqualTo":
                    return "<=";
                case "Contains":
                case "EndsWith":
                case "NullSafeContains":
                case "StartsWith":
                    return ilBooleanOperator;
                default:
                    throw new ApplicationException("Unknown Boolean Operator (\"" + ilBooleanOperator + "\")");
            }
        }
    }
}
