/*
 * Converts a line that uses its own type keywords into C# syntax through a fixed chain of
 * whole-word regex replacements, and tells the listed simple type names apart from all others.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VelroLor.Grammar.ExternalProcess.CSharp
{
    public class SyntaxReplacer
    {
        public static string PerformKeywordReplacements(string processLine)
        {
            // Calls run innermost first, so "Date? d" becomes "NullableDate d" before the bare
            // "Date" rule runs, and that rule then skips it because it is not a whole word. The
            // "?" removal applies to every question mark, so "Text? t" becomes "Text t", then
            // "string t".
            return ReplaceKeyword(
               ReplaceKeyword(
                  ReplaceKeyword(
                     ReplaceKeyword(
                        ReplaceKeyword(
                           ReplaceKeyword(
                              ReplaceKeyword(
                                 ReplaceKeyword(
                                    ReplaceKeyword(processLine, "Empty", "null")
                                 , "VAR", "var")
                              , "Decimal\\?", "NullableDecimal")
                           , "Integer\\?", "NullableInteger")
                        , "Date\\?", "NullableDate")
                     , "Currency\\?", "NullableCurrency")
                     .Replace("?", string.Empty)
                  , "Text", "string")
               , "Integer", "int")
            , "Date", "DateTime")
            .Replace("<Text>", "<string>")
            .Replace("<Integer>", "<int>")
            .Replace("<Date>", "<DateTime>")
            .Replace("List<Text>", "List<string>")
            .Replace("List<Integer>", "List<int>")
            .Replace("List<Date>", "List<DateTime>");
        }

        public static string ReplaceKeyword(string processLine, string keyword, string replaceValue)
        {
            // Only keywords bounded by whitespace or line ends match, so "List<Text>" is left for
            // the plain replacements. The keyword is used as a regex pattern, which is why callers
            // escape "?" as "\\?".
            return Regex.Replace(processLine, $"(?<=^|\\s){keyword}(?=\\s|$)",replaceValue);
        }

        /// <summary>
        /// True for any name outside the listed base types and their nullable forms, e.g.
        /// "Decimal?" gives false and "Address" gives true.
        /// </summary>
        public static bool IsAComplexRenravelType(string variableType)
        {
            return
                variableType != "Integer" &&
                variableType != "Integer?" &&
                variableType != "Date" &&
                variableType != "Date?" &&
                variableType != "Decimal" &&
                variableType != "Decimal?" &&
                variableType != "Text" &&
                variableType != "Text?" &&
                variableType != "YesNoQuestion" &&
                variableType != "YesNoQuestion?" &&
                variableType != "Currency" &&
                variableType != "Currency?";
        }
    }
}
