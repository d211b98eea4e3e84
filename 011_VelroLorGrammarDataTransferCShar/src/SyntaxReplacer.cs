using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VelroLor.Grammar.DataTransfer.CSharp
{          
    public class SyntaxReplacer
    {
        /// <summary>
        /// This method utilizes a method to convert whole word matching.
        /// </summary>
        public static string PerformKeywordReplacements(string processLine)
        {
            // Nullable forms are renamed before every remaining "?" is stripped and before plain
            // Integer and Date are swapped; otherwise "Integer?" would end up as "int". Whole-word
            // matching stops "NullableDate" from becoming "NullableDateTime". Generic arguments
            // such as "<Text>" are not whitespace-bounded, so literal replaces handle them.
            return ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(ReplaceKeyword(
                   ReplaceKeyword(ReplaceKeyword(processLine, "Empty", "null"), "VAR", "var"), "Decimal\\?", "NullableDecimal"),
                   "Integer\\?", "NullableInteger"), "Date\\?", "NullableDate"),
                   "Currency\\?", "NullableCurrency").Replace("?", string.Empty), "Text", "string"),
                   "Integer", "int"), "Date", "DateTime")
                   .Replace("<Text>", "<string>").Replace("<Integer>", "<int>").Replace("<Date>", "<DateTime>")
                   .Replace("List<Text>", "List<string>").Replace("List<Integer>", "List<int>").Replace("List<Date>", "List<DateTime>");
        }

        /// <summary>
        /// This method replaces whole words that are defined between the lookahead and lookbehind words.
        /// </summary>
        public static string ReplaceKeyword(string processLine, string keyword, string replaceValue)
        {
            // The keyword is inserted as a regex pattern, so callers escape "?". A match must be
            // bounded by whitespace or line ends, so "Text," or "(Text" stays unchanged.
            return Regex.Replace(processLine, $"(?<=^|\\s){keyword}(?=\\s|$)", replaceValue);
        }
    }
}
