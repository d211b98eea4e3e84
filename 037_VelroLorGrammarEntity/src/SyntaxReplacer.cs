/*
 * Maps one grammar type keyword to its C# equivalent, such as "Date?" to "DateTime?". Any other
 * input comes back unchanged.
 */
using System;

namespace VelroLor.Grammar.Entity
{
    public class SyntaxReplacer
    {
        public static String PerformKeywordReplacements(String processLine)
        {
            // Matching is exact and case-sensitive, so "Integer" becomes "int", but "integer" or
            // "Integer " passes through as is.
            switch(processLine)
            {
                case "Empty":
                    return "null";
                case "Text":
                    return "string";
                case "VAR":
                    return "var";
                case "Integer":
                    return "int";
                case "Integer?":
                    return "int?";
                case "Date":
                    return "DateTime";
                case "Date?":
                    return "DateTime?";
            }
            return processLine;
        }
    }
}
