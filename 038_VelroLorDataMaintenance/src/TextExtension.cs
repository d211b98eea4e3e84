using System.Collections.Generic;

namespace VelroLor.DataMaintenance
{
    /// <summary>
    /// String helpers the script generators use.
    /// </summary>
    internal static class TextExtension
    {
        /// <summary>
        /// Removes every trailing occurrence of <paramref name="trailingText"/>, e.g. the last ", " of a column list.
        /// </summary>
        internal static string TrimEnd(this string text, string trailingText)
        {
            while (trailingText.Length > 0 && text.EndsWith(trailingText))
            {
                text = text.Substring(0, text.Length - trailingText.Length);
            }

            return text;
        }

        /// <summary>
        /// Removes every occurrence of each of the given texts.
        /// </summary>
        internal static string RemoveAll(this string text, IEnumerable<string> textsToRemove)
        {
            foreach (var textToRemove in textsToRemove)
            {
                text = text.Replace(textToRemove, string.Empty);
            }

            return text;
        }
    }
}
