/*
 * Stateless string helpers for editing comma lists, CRLF-aware indenting, stripping whitespace and
 * line breaks, and converting names between PascalCase, spaced sentences and underscore-separated
 * uppercase. They also escape text for HTML and for quoted literals, format GUIDs and MD5 digests
 * as hex, parse quoted lists and do regex find and replace. Every method is static and keeps no
 * state, so calls can come in any order. Most methods throw ArgumentNullException on null input
 * and ArgumentOutOfRangeException on negative counts. Some helpers build on others: the
 * StringBuilder Indent wraps the string Indent, PascalCaseToUppercase chains PascalCaseToSentence
 * into SentenceToUppercase, and CalculateMD5 relies on FormatByteArrayAsText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace EvneVex.Utility
{
    public static class TextUtility
    {
        /// <summary>
        /// Drops entries that equal any item in itemsToRemove after trimming, using ordinal
        /// equality, while kept entries keep their own spacing. Example: removing "b" from "a, b
        /// ,c" gives "a,c", because " b " trims to "b".
        /// </summary>
        public static string RemoveItemsFromCommaSeparatedList(string list, IEnumerable<string> itemsToRemove)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (itemsToRemove == null)
            {
                throw new ArgumentNullException(nameof(itemsToRemove));
            }

            StringBuilder revisedList = new StringBuilder();
            foreach (string item in list.Split(','))
            {
                // itemsToRemove is enumerated again for every entry, so a lazy sequence is re-run
                // each time.
                if (!itemsToRemove.Any(i => i == item.Trim()))
                {
                    // A comma is written only once the builder holds something, so a kept empty
                    // first entry adds nothing: ",a" comes back as "a", while "a,,b" stays "a,,b".
                    if (revisedList.Length > 0)
                    {
                        revisedList.Append(',');
                    }
                    revisedList.Append(item);
                }
            }
            return revisedList.ToString();
        }

        /// <summary>
        /// Replaces the builder's contents in place with the result of the string overload; a count
        /// of zero leaves the builder untouched.
        /// </summary>
        public static void Indent(StringBuilder text, int tabCount)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (tabCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(tabCount));
            }

            if (tabCount > 0)
            {
                string indentedText = Indent(text.ToString(), tabCount);
                // Clearing and re-appending keeps the caller's StringBuilder instance, so other
                // references to it see the indented text.
                text.Remove(0, text.Length);
                text.Append(indentedText);
            }
        }

        /// <summary>
        /// Puts tabCount tabs before each non-empty line, splitting only on CRLF; a lone LF is not
        /// a break, so "a\nb" counts as one line. Example with one tab: "a\r\n\r\nb" becomes
        /// "\ta\r\n\r\n\tb".
        /// </summary>
        public static string Indent(string text, int tabCount)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (tabCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(tabCount));
            }

            if (tabCount == 0)
            {
                return text;
            }

            // Assumes lines are separated by CRLF.
            StringBuilder indentedText = new StringBuilder();
            // nextLine is where the current line starts; crlfIndex is the CRLF that ends it, or -1
            // when none is left.
            int nextLine = 0;
            int crlfIndex = text.IndexOf("\r\n", nextLine, StringComparison.Ordinal);
            // Text ending in CRLF stops here once nextLine reaches the length, so "a\r\n" yields
            // "\ta\r\n" with no tabs after the last break, and empty text returns empty.
            while (nextLine < text.Length)
            {
                if (crlfIndex < 0)
                {
                    // Final line does not end in CRLF. Add it (if not empty) and quit looping.
                    if (nextLine < text.Length)
                    {
                        indentedText.Append('\t', tabCount);
                        indentedText.Append(text.Substring(nextLine));
                    }
                    break;
                }
                else if (crlfIndex != nextLine)
                {
                    // Add indented line. (We don't add tabs to empty lines.)
                    indentedText.Append('\t', tabCount);
                    // Copies only the line's own characters, crlfIndex - nextLine of them; the
                    // CRLF follows in both branches, so blank lines are kept.
                    indentedText.Append(text.Substring(nextLine, crlfIndex - nextLine));
                }
                // Add CRLF at end of line.
                indentedText.Append("\r\n");

                // Next line begins after this CRLF.
                nextLine = crlfIndex + 2;
                // Searching from just past the previous CRLF means a line that starts with CRLF
                // gives crlfIndex equal to nextLine, which is the blank-line case.
                crlfIndex = text.IndexOf("\r\n", nextLine, StringComparison.Ordinal);
            }
            return indentedText.ToString();
        }

        /// <summary>
        /// True when every character passes char.IsWhiteSpace, so an empty string also returns
        /// true.
        /// </summary>
        public static bool IsWhiteSpace(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every char.IsWhiteSpace character is dropped, wherever it sits, including tabs and line
        /// breaks: " a b\t" becomes "ab".
        /// </summary>
        public static string RemoveWhiteSpace(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            StringBuilder returnedText = new StringBuilder();
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    returnedText.Append(c);
                }
            }
            return returnedText.ToString();
        }

        public static string RemoveNewLines(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // CR and LF are removed with nothing put in their place, so "a\r\nb" becomes "ab" and
            // the words on the two lines join.
            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        public static string EnsureEndOfLine(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Compares against Environment.NewLine, which depends on the platform; an empty string
            // comes back as just the newline.
            if (!text.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            {
                return text + Environment.NewLine;
            }
            return text;
        }

        /// <summary>
        /// Returns baseName when uniquenessFunction accepts it, otherwise appends rising numbers
        /// until the function returns true; the loop ends only when it does.
        /// </summary>
        public static string GetUniqueName(string baseName, Func<string, bool> uniquenessFunction)
        {
            if (baseName == null)
            {
                throw new ArgumentNullException(nameof(baseName));
            }
            if (uniquenessFunction == null)
            {
                throw new ArgumentNullException(nameof(uniquenessFunction));
            }

            string uniqueName = baseName;
            if (!uniquenessFunction(baseName))
            {
                int candidateDigits = 2;
                // A single trailing digit after a non-digit is treated as a counter: "Item3" tries
                // "Item4", then "Item5", and "Item9" moves on to "Item10". Two trailing digits do
                // not count, so "Item12" tries "Item122", and a name with no trailing digit starts
                // at "Item2".
                if ((baseName.Length > 1) && char.IsDigit(baseName[baseName.Length - 1]) && !char.IsDigit(baseName[baseName.Length - 2]))
                {
                    candidateDigits = int.Parse(baseName[baseName.Length - 1].ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) + 1;
                    // Strips the counter digit so the new number replaces it rather than being
                    // appended after it.
                    baseName = baseName.Substring(0, baseName.Length - 1);
                }
                do
                {
                    uniqueName = baseName + candidateDigits.ToString(CultureInfo.InvariantCulture);
                    ++candidateDigits;
                } while (!uniquenessFunction(uniqueName));
            }
            return uniqueName;
        }

        public static string GetTabs(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            StringBuilder tabs = new StringBuilder();
            tabs.Append('\t', count);
            return tabs.ToString();
        }

        /// <summary>
        /// Builds length spaces; zero gives an empty string. PadWithSpaces uses it to pad on the
        /// right.
        /// </summary>
        public static string GetSpaces(int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            StringBuilder spaces = new StringBuilder();
            spaces.Append(' ', length);
            return spaces.ToString();
        }

        public static string PadWithSpaces(string text, int minimumLength)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (minimumLength < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minimumLength));
            }

            // Text already at or past minimumLength is returned unchanged, never truncated;
            // otherwise spaces are added on the right, so ("ab", 5) gives "ab   ".
            if (text.Length >= minimumLength)
            {
                return text;
            }
            return text + GetSpaces(minimumLength - text.Length);
        }

        /// <summary>
        /// Lowercases only the first character, using the invariant culture, and copies the rest
        /// unchanged: "URLPath" becomes "uRLPath", and "" stays empty.
        /// </summary>
        public static string PascalCaseToCamelCase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // lower-case the first character
            StringBuilder camelCaseName = new StringBuilder();
            if (name.Length > 0)
            {
                camelCaseName.Append(char.ToLower(name[0], CultureInfo.InvariantCulture));
                if (name.Length > 1)
                {
                    camelCaseName.Append(name.Substring(1));
                }
            }
            return camelCaseName.ToString();
        }

        public static string PascalCaseToSentence(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // insert spaces
            StringBuilder sentence = new StringBuilder();
            for (int i = 0; i < name.Length; ++i)
            {
                if ((i > 0) && (i < name.Length - 1) && !char.IsLower(name[i]) && char.IsLower(name[i + 1]))
                {
                    sentence.Append(" ");
                }
                sentence.Append(name[i]);
            }
            return sentence.ToString().Trim();
        }

        public static string PascalCaseToUppercase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Chains the two conversions: "XMLFileName" becomes "XML File Name", then
            // "XML_FILE_NAME".
            return SentenceToUppercase(PascalCaseToSentence(name)).Trim();
        }

        public static string UppercaseToSentence(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // insert spaces, capitalize letters not capitalized
            StringBuilder sentence = new StringBuilder();
            // Splitting on underscores and skipping empty pieces drops doubled and edge
            // underscores. Each word keeps its first character and has the rest lowercased with
            // the current culture, then words are joined with spaces: "XML_FILE_NAME" gives "Xml
            // File Name".
            foreach (string word in name.Split('_'))
            {
                if (word.Length > 0)
                {
                    sentence.Append(word[0]);
                    if (word.Length > 1)
                    {
                        sentence.Append(word.Substring(1).ToLower(CultureInfo.CurrentCulture));
                    }
                    sentence.Append(" ");
                }
            }
            return sentence.ToString().Trim();
        }

        public static string UppercaseToPascalCase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // capitalize first letters, remove spaces, lower case all other letters
            StringBuilder camelCaseName = new StringBuilder();
            // Splits like UppercaseToSentence but adds no spaces: "XML_FILE_NAME" gives
            // "XmlFileName", and "__A_B" gives "AB".
            foreach (string word in name.Split('_'))
            {
                if (word.Length > 0)
                {
                    camelCaseName.Append(word[0]);
                    if (word.Length > 1)
                    {
                        camelCaseName.Append(word.Substring(1).ToLower(CultureInfo.CurrentCulture));
                    }
                }
            }
            return camelCaseName.ToString().Trim();
        }

        public static string SentenceToUppercase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // remove non-alphanumeric characters
            StringBuilder uppercase = new StringBuilder();
            // Each run of characters that are not letters or digits, spaces included, becomes one
            // underscore, and letters are uppercased with the current culture. Runs at either end
            // keep their underscore: "my file-name" gives "MY_FILE_NAME", and " a " gives "_A_".
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c))
                {
                    // Checking the last character written is what collapses a run: "a, b" gives
                    // "A_B", not "A__B".
                    if (uppercase.Length == 0 || uppercase[uppercase.Length - 1] != '_')
                    {
                        uppercase.Append("_");
                    }
                }
                else
                {
                    uppercase.Append(char.ToUpper(c, CultureInfo.CurrentCulture));
                }
            }
            return uppercase.ToString();
        }

        public static string SentenceToPascalCase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // remove non-alphanumeric characters
            StringBuilder pascalCaseName = new StringBuilder();
            foreach (char c in name)
            {
                // Keeps only letters and digits and leaves their case alone, so "my file-2" gives
                // "myfile2".
                if (char.IsLetterOrDigit(c))
                {
                    pascalCaseName.Append(c);
                }
            }
            return pascalCaseName.ToString();
        }

        public static string TextToCppQuotedString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Only double quotes are escaped: a"b becomes a\"b, while backslashes and line breaks
            // pass through as they are.
            text = text.Replace("\"", "\\\"");

            return text;
        }

        public static string TextToHtml(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Ampersands go first so those added by "&lt;" and "&gt;" are not escaped again; in
            // the other order "<" would end up as "&amp;lt;".
            text = text.Replace("&", "&amp;");
            text = text.Replace("<", "&lt;");
            text = text.Replace(">", "&gt;");
            return text;
        }

        /// <summary>
        /// Example: "a &lt;b" becomes "a&amp;nbsp;&amp;lt;b".
        /// </summary>
        public static string TextToHtmlNonBreakingSpace(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            text = TextToHtml(text);
            // Spaces are replaced after TextToHtml so that the ampersand in "&nbsp;" is not
            // escaped.
            text = text.Replace(" ", "&nbsp;");
            return text;
        }

        public static string TextToHtmlAttribute(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Same order as TextToHtml, with the ampersand first, and double quotes also become
            // &quot;.
            text = text.Replace("&", "&amp;");
            text = text.Replace("<", "&lt;");
            text = text.Replace(">", "&gt;");
            text = text.Replace("\"", "&quot;");
            return text;
        }

        public static string TextToIdlHelpString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Backslashes are doubled before quotes are escaped. In the other order, the backslash
            // added in front of each quote would be doubled too, so a quote would end as \\"
            // instead of \".
            text = text.Replace("\\", "\\\\");
            text = text.Replace("\"", "\\\"");
            // The cut to 255 characters comes after escaping, so the added backslashes count
            // toward the limit. The replacements after it never lengthen the text: CRLF becomes
            // one space, a lone CR one space, and a lone LF is left in place.
            text = text.Substring(0, Math.Min(255, text.Length));
            text = text.Replace("\r\n", " ");
            text = text.Replace("\r", " ");

            return text;
        }

        public static string TextToMatlabHelpString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            text = text.Replace("\\", "\\\\");
            text = text.Replace("\"", "\\\"");
            // Same escaping order as the IDL variant, with no length limit. CRLF is replaced
            // before a lone CR so that a CRLF yields one space, not a space followed by an LF.
            text = text.Replace("\r\n", " ");
            text = text.Replace("\r", " ");

            return text;
        }

        public static string TextToLabWindowsSub(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Backslashes are doubled before quotes are escaped, for the same reason as in the
            // help-string methods; line breaks are left as they are.
            text = text.Replace("\\", "\\\\");
            text = text.Replace("\"", "\\\"");

            return text;
        }

        public static string FormatGuid(Guid value)
        {
            // Guid.ToByteArray stores its first three fields little-endian. Bytes 0 to 3 are
            // therefore rebuilt with g[3] as the most significant, then 4 to 5 and 6 to 7 the same
            // way, while bytes 8 to 15 are printed one by one in order.
            byte[] g = value.ToByteArray();
            // Hex digits are lowercase and not zero-padded, so byte 0x0A prints as 0xa. Doubled
            // braces are literal braces, and the result starts with a space. The first field is
            // computed as an int, so when g[3] is 128 or more it wraps to a negative value whose
            // hex text is still the same 32-bit pattern.
            return string.Format(CultureInfo.InvariantCulture, " {{ 0x{0}, 0x{1}, 0x{2}, {{ 0x{3}, 0x{4}, 0x{5}, 0x{6}, 0x{7}, 0x{8}, 0x{9}, 0x{10} }} }}", (g[3] * 256 * 256 * 256 + g[2] * 256 * 256 + g[1] * 256 + g[0]).ToString("x", CultureInfo.InvariantCulture), (g[5] * 256 + g[4]).ToString("x", CultureInfo.InvariantCulture), (g[7] * 256 + g[6]).ToString("x", CultureInfo.InvariantCulture), g[8].ToString("x", CultureInfo.InvariantCulture), g[9].ToString("x", CultureInfo.InvariantCulture), g[10].ToString("x", CultureInfo.InvariantCulture), g[11].ToString("x", CultureInfo.InvariantCulture), g[12].ToString("x", CultureInfo.InvariantCulture), g[13].ToString("x", CultureInfo.InvariantCulture), g[14].ToString("x", CultureInfo.InvariantCulture), g[15].ToString("x", CultureInfo.InvariantCulture));
        }

        public static string CalculateMD5(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                // Encoding.ASCII turns every non-ASCII character into "?" before hashing, so text
                // that differs only in such characters gives the same digest. The 16-byte digest
                // comes back as 32 uppercase hex characters.
                byte[] inputAs8BitBytes = Encoding.ASCII.GetBytes(text);
                hash = md5.ComputeHash(inputAs8BitBytes);
            }

            return FormatByteArrayAsText(hash).ToUpper(CultureInfo.InvariantCulture);
        }

        public static string FormatByteArrayAsText(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            StringBuilder builder = new StringBuilder();
            // Two lowercase hex digits per byte with no separators: {0x0A, 0xFF} gives "0aff", and
            // an empty array gives an empty string.
            for (int i = 0; i < data.Length; i++)
            {
                builder.AppendFormat("{0:x2}", data[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses double-quoted strings separated by any of the given characters and returns each
        /// quote's unescaped contents. Outside quotes only whitespace and separators are allowed,
        /// and inside them \\ and \" are the only escapes. Example with ',': "a", "b\"c" gives two
        /// items, a and b"c.
        /// </summary>
        public static string[] SplitQuotedString(string text, params char[] separators)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            if (separators == null)
            {
                throw new ArgumentNullException(nameof(separators));
            }

            // Make sure forbidden characters are not in the separator collection.
            string separatorString = new StringBuilder().Append(separators).ToString();
            // Backslash and double quote are refused as separators because the parser treats them
            // as the escape and quote characters.
            if (separatorString.IndexOf('\\') >= 0)
            {
                throw new ArgumentException("The backslash character is an invalid separator.");
            }
            if (separatorString.IndexOf('"') >= 0)
            {
                throw new ArgumentException("The double-quote character is an invalid separator.");
            }

            List<string> splitText = new List<string>();
            StringBuilder currentString = new StringBuilder();
            // inQuote is set while a quoted string's contents are being read; startedQuote marks
            // that a new quoted string may begin, which holds at the start and after each
            // separator.
            bool inQuote = false;
            bool startedQuote = true; // start out with quote flag set to allow quotes at the beginning of the text
            for (int i = 0; i < text.Length; ++i)
            {
                if (inQuote)
                {
                    // The closing quote ends the item, so a pair "" adds an empty string.
                    if (text[i] == '"')
                    {
                        inQuote = false;
                        splitText.Add(currentString.ToString());
                        currentString = new StringBuilder();
                    }
                    else if (i + 1 < text.Length)
                    {
                        // A backslash must be followed by another backslash or a quote, and ++i
                        // skips that second character.
                        if (text[i] == '\\')
                        {
                            if (text[i + 1] == '\\')
                            {
                                currentString.Append('\\');
                                ++i;
                            }
                            else if (text[i + 1] == '"')
                            {
                                currentString.Append('"');
                                ++i;
                            }
                            else
                            {
                                throw new ArgumentException("Syntax error: Unrecognized escape sequence.");
                            }
                        }
                        else
                        {
                            currentString.Append(text[i]);
                        }
                    }
                    else
                    {
                        // Reaching the last character of the text while still inside a quote,
                        // without that character being a quote, means the closing quote is
                        // missing.
                        throw new ArgumentException("Syntax error: Missing closing quote.");
                    }
                }
                else
                {
                    if (!char.IsWhiteSpace(text[i]))
                    {
                        if (text[i] == '"')
                        {
                            // A second quoted string needs a separator before it, so "a" "b" fails
                            // here. "a",,"b" and a trailing separator are accepted, because
                            // separators only set this flag.
                            if (startedQuote)
                            {
                                inQuote = true;
                                startedQuote = false;
                            }
                            else
                            {
                                throw new ArgumentException("Syntax error: Unexpected quoted string.");
                            }
                        }
                        else if (separatorString.IndexOf(text[i]) >= 0)
                        {
                            startedQuote = true;
                        }
                        else
                        {
                            // Any other non-whitespace character outside quotes, such as unquoted
                            // text, is rejected.
                            throw new ArgumentException("Syntax error: Unrecognized separator character.");
                        }
                    }
                    // else whitespace
                }
            }
            return splitText.ToArray();
        }

        public static string ReplacePattern(string content, string regularExpression, string newText)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            if (regularExpression == null)
            {
                throw new ArgumentNullException(nameof(regularExpression));
            }
            if (newText == null)
            {
                throw new ArgumentNullException(nameof(newText));
            }

            // A new Regex is built on every call with IgnoreCase, Multiline and
            // IgnorePatternWhitespace, so literal spaces in the pattern are ignored and an
            // unescaped # starts a comment.
            Regex find = new Regex(regularExpression, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            Match match = find.Match(content);
            if (match.Groups[0].Success)
            {
                // The first match's text is then replaced everywhere it occurs by an ordinal
                // string.Replace, not only where it matched. Pattern "b+" on "abba bb" matches
                // "bb", so newText "X" gives "aXa X". newText is inserted literally, with no $
                // substitutions.
                content = content.Replace(match.Groups[0].Value, newText);
            }
            return content;
        }

        public static string FindPattern(string content, string regularExpression)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            if (regularExpression == null)
            {
                throw new ArgumentNullException(nameof(regularExpression));
            }

            string text = string.Empty;
            Regex find = new Regex(regularExpression, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            Match match = find.Match(content);
            // Returns the first match's text, or an empty string when nothing matches, so an empty
            // match and no match look the same.
            if (match.Groups[0].Success)
            {
                text = match.Groups[0].Value;
            }
            return text;
        }

        public static string EnsureFirstCharacterUppercase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (name.Length == 0)
            {
                return name;
            }
            // Uppercases only the first character, using the invariant culture; an empty string is
            // returned as it is.
            return char.ToUpperInvariant(name[0]).ToString() + name.Substring(1);
        }
    }
}
