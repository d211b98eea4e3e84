using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft;

namespace EvneVex.Utility
{
	/// <summary>
	/// String utility methods.
	/// </summary>
	public static class StringUtilities
	{
		/// <summary>
		/// Remove the specified list of items from a comma-delimited list of items.
		/// </summary>
		/// <param name="list">The comma-delimited list.</param>
		/// <param name="itemsToRemove">The items to remove.</param>
		/// <returns>The list with the specified items removed.</returns>
		public static string RemoveItemsFromCommaSeparatedList(string list, IEnumerable<string> itemsToRemove)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			if (itemsToRemove == null)
			{
				throw new ArgumentNullException("itemsToRemove");
			}

			StringBuilder sb = new StringBuilder();

			// The items are compared trimmed but appended untrimmed, so the original spacing is
			// kept. An empty list yields a single empty item.
			foreach (string item in list.Split(new char[] { ',' }))
			{
				// Append the item only if it isn't in the list.
				if (!itemsToRemove.Any(i => i == item.Trim()))
				{
					// Commas are emitted only between kept items, so removing the first item
					// leaves no leading comma.
					if (0 < sb.Length)
					{
						sb.Append(',');
					}

					sb.Append(item);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Indent text by the specified number of tabs.
		/// </summary>
		/// <param name="text">The text buffer to indent.</param>
		/// <param name="tabCount">The number of tabs to indent by.</param>
		public static void Indent(StringBuilder text, int tabCount)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			if (tabCount < 0)
			{
				throw new ArgumentOutOfRangeException("tabCount");
			}

			if (0 < tabCount)
			{
				string indentedResult = Indent(text.ToString(), tabCount);

				// Replace the contents of the original buffer.
				text.Remove(0, text.Length);
				// The same StringBuilder instance is refilled, so callers holding a reference see
				// the indented text.
				text.Append(indentedResult);
			}
		}

		/// <summary>
		/// Indents lines of the string segment by the specified number of tabs.
		/// Lines are understood to end only in '\r\n'.
		/// </summary>
		/// <param name="text">The text to indent.</param>
		/// <param name="tabCount">The number of tabs by which to indent each line.</param>
		/// <returns>The string with all lines indented by a number of tabs equal to tabCount.</returns>
		/// <remarks>This function removes empty lines.</remarks>
		public static string Indent(string text, int tabCount)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			if (tabCount < 0)
			{
				throw new ArgumentOutOfRangeException("tabCount");
			}

			// With zero tabs the text comes back unchanged, including any blank lines, unlike the
			// path below.
			if (0 == tabCount)
			{
				return text;
			}

			StringBuilder sb = new StringBuilder();
			// Only CRLF breaks lines; a lone LF stays inside a line and gets no indent.
			int start = 0, end = text.IndexOf("\r\n", start, StringComparison.Ordinal);

			while (start < text.Length)
			{
				if (end < 0)
				{
					// The last line without a CRLF is kept whatever its length.
					if (start < text.Length)
					{
						sb.Append('\t', tabCount);
						sb.Append(text.Substring(start));
					}

					break;
				}
				else if (end != start)
				{
					sb.Append('\t', tabCount);
					sb.Append(text.Substring(start, end - start));
				}

				sb.Append("\r\n");
				// Skips the two characters of CRLF. Input ending in CRLF ends the loop once start
				// equals the length.
				start = end + 2;
				end = text.IndexOf("\r\n", start, StringComparison.Ordinal);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns whether the current string contains only whitespace characters.
		/// </summary>
		/// <param name="text">The string to examine.</param>
		/// <returns> True if the string contains only whitespace characters.</returns>
		public static bool IsWhiteSpace(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// An empty string counts as whitespace and returns true.
			for (int i = 0; i < text.Length; ++i)
			{
				if (!char.IsWhiteSpace(text[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Remove all (whitespace) characters from the text.
		/// </summary>
		/// <param name="text">The text to clean.</param>
		/// <returns>The cleaned up text.</returns>
		public static string RemoveWhiteSpace(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			StringBuilder sb = new StringBuilder();

			foreach (char c in text)
			{
				if (!char.IsWhiteSpace(c))
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Remove all new lines from the specified text.
		/// </summary>
		/// <param name="text">The text to clean.</param>
		/// <returns>The cleaned up text.</returns>
		public static String RemoveNewLines(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Removes CR and LF separately, so both CRLF and bare LF line breaks disappear.
			return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}

		/// <summary>
		/// Guarantee in-place CRLFs.
		/// </summary>
		/// <param name="text">The contents to modify for consistent CRLFs.</param>
		/// <returns>The possibly modified contents.</returns>
		/// <remarks>
		/// Terminates non-blank contents with a newline,
		/// but does not add any amount of new lines to zero-length (blank) contents.
		/// If you are experiencing blank lines at the end of a file, this is the problem!
		/// If you do not want contents with new lines at the end of contents and want to preseve an empty new line at the end of the file,
		/// Then contents should contain: "Line 1<CRLF>Line 2"
		/// If the contents should terminate with a newline as a line terminator, but not end up with a blank line at the end of the file,
		/// Then contents should contain: "Line 1<CRLF>Line 2<CRLF>"
		/// The above contents would be written as two lines.</remarks>
		public static String EnsureEndOfLine(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
			// Environment.NewLine on Windows is CRLF, so text ending in a bare LF still gets CRLF
			// appended after it.
			return text.EndsWith(Environment.NewLine, StringComparison.Ordinal) ? text : text + Environment.NewLine;
		}

		/// <summary>
		/// Generate a unique name.
		/// </summary>
		/// <param name="baseName">The base name to use. If the name ends in a digit, and
		///	the base name (sans digits at end) is not a unique name
		///	we will start appending from the specified digit.</param>
		/// <param name="uniquenessFunction">The function that determines name uniqueness
		/// with the signature:
		///		bool IsUnique(string name);
		/// </param>
		/// <returns>
		///	The baseName if the baseName was unique; otherwise, a base name concatenated
		///	with a number that results in a unique name within the specified scope.
		/// </returns>
		public static string GetUniqueName(string baseName, Func<string, bool> uniquenessFunction)
		{
			if (baseName == null)
				throw new ArgumentNullException("baseName");
			if (uniquenessFunction == null)
				throw new ArgumentNullException("uniquenessFunction");

			string uniqueName = baseName;
			// The base name is returned as is when it is already unique; numbering starts only on
			// a collision.
			if (!uniquenessFunction(baseName))
			{
				// Remember the number so we can start
				// appending from the specified number.
				int number = 2;
				// Only one trailing digit is taken as a counter. For example, "Item3" tries
				// "Item4", "Item5", and so on, while "Item12" keeps its digits and tries
				// "Item122".
				if (baseName.Length > 1
					&& char.IsDigit(baseName[baseName.Length - 1])
					&& !char.IsDigit(baseName[baseName.Length - 2]))
				{
					number = int.Parse(
						baseName[baseName.Length - 1].ToString(CultureInfo.InvariantCulture),
						CultureInfo.InvariantCulture) + 1;
					baseName = baseName.Substring(0, baseName.Length - 1);
				}

				// The loop runs until the function accepts a name, so a function that never
				// returns true loops forever.
				do
				{
					uniqueName = baseName + number.ToString(CultureInfo.InvariantCulture);
					++number;
				}
				while (!uniquenessFunction(uniqueName));
			}

			return uniqueName;
		}

		/// <summary>
		/// Create a blank string with the specified number of tabs in it.
		/// </summary>
		/// <param name="count">The number of tabs to create in the string.</param>
		/// <returns>A blank string with the specified number of tabs.</returns>
		public static string GetTabs(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			StringBuilder sb = new StringBuilder();
			sb.Append('\t', count);
			return sb.ToString();
		}

		/// <summary>
		/// Create a blank string with the specified number of tabs in it.
		/// </summary>
		/// <param name="length">The length of the string to fill with spaces.</param>
		/// <returns>A blank string with the specified number of tabs.</returns>
		public static string GetSpaces(int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}

			StringBuilder spaces = new StringBuilder();
			spaces.Append(' ', length);
			return spaces.ToString();
		}

		/// <summary>
		/// Pad a string with the required number of spaces to ensure the string is
		/// at least a minimum length.
		/// </summary>
		/// <param name="text">The source string to pad.</param>
		/// <param name="minimumLength">The minimum length of the string.</param>
		/// <returns>A string that is at least the specified minimum length.</returns>
		public static string PadWithSpaces(string text, int minimumLength)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			if (minimumLength < 0)
			{
				throw new ArgumentOutOfRangeException("minimumLength");
			}

			if (text.Length >= minimumLength)
			{
				return text;
			}

			// Pads only on the right. For example, "ab" with a minimum of 5 becomes "ab   ".
			return text + StringUtilities.GetSpaces(minimumLength - text.Length);
		}

		/// <summary>
		/// Convert a camel-case name to a Pascal-case name.
		/// </summary>
		/// <param name="name">The name to convert from CamelCase to PascalCase.</param>
		/// <returns>The name converted from CamelCase to PascalCase.</returns>
		public static string CamelCaseToPascalCase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			StringBuilder sb = new StringBuilder();

			if (0 < name.Length)
			{
				// Only the first character changes; the rest are copied as they are.
				sb.Append(char.ToUpper(name[0], CultureInfo.InvariantCulture));

				if (1 < name.Length)
				{
					sb.Append(name.Substring(1));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Convert a Pascal-case name to a camel-case name.
		/// </summary>
		/// <param name="name">The name to convert from PascalCase to CamelCase.</param>
		/// <returns>The name converted from PascalCase to CamelCase.</returns>
		public static string PascalCaseToCamelCase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			StringBuilder sb = new StringBuilder();

			if (0 < name.Length)
			{
				sb.Append(char.ToLower(name[0], CultureInfo.InvariantCulture));

				if (1 < name.Length)
				{
					sb.Append(name.Substring(1));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Convert a Pascal-case name to a sentence-style name.
		/// </summary>
		/// <param name="name">The name to convert from PascalCase to "Sentence Mixed Case".</param>
		/// <returns>The name converted from PascalCase to "Sentence Mixed Case").</returns>
		public static string PascalCaseToSentence(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var result = new StringBuilder();
			for (int i = 0; i < name.Length; ++i)
			{
				// If not the first or last character, and the current character is
				// the last one of a series of uppercase characters, then insert a
				// space to make each word more readable.
				if (i > 0 && i < name.Length - 1 && !char.IsLower(name[i]) && char.IsLower(name[i + 1]))
				{
					result.Append(" ");
				}

				// Append the "normalized" character.
				result.Append(name[i]);
			}

			// Trim the spaces off, in case we had any at the front.
			return result.ToString().Trim();
		}

		/// <summary>
		/// Convert a Pascal-case name to an upper, with second and followers in lower
		/// </summary>
		/// <param name="name">The name to convert from PascalCase to Upper_Lower.</param>
		/// <returns>The name converted from PascalCase to Upper_Lower.</returns>
		/// <remarks>
		/// This is lossy because capitals delimit the words in the name, but we lose the underscores in this name.
		/// </remarks>
		public static string PascalCaseToUppercase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// For example, "FooBar" becomes "Foo Bar", then "FOO_BAR".
			return StringUtilities.SentenceToUppercase(StringUtilities.PascalCaseToSentence(name)).Trim();
		}

		/// <summary>
		/// Convert an uppercase-representing-acronyms-with-possible-leading-underscore to a
		/// Sentence by turning each group of uppercase-and-subsequent-lowercase which is
		/// not the first group into lowercase and a space followed by that letter.
		/// If the first character is underscore, it will become an extra leading space.
		/// </summary>
		/// <param name="name">The name to convert to sentence.</param>
		/// <returns>The converted name.</returns>
		/// <remarks>
		/// This is lossy because
		///	a) the underscores will not be recognizable in the new name,
		/// and uppercase will all become uppercase and lowercaseness will be lost.
		/// </remarks>
		public static string UppercaseToSentence(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var result = new StringBuilder();
			// Consecutive or leading underscores produce empty tokens, which are skipped.
			string[] tokens = name.Split(new char[] { '_' });
			foreach (string token in tokens)
			{
				if (0 < token.Length)
				{
					result.Append(token[0]);
					if (1 < token.Length)
					{
						// Lowercasing uses the current culture, so the output can vary by machine
						// locale.
						result.Append(token.Substring(1).ToLower(CultureInfo.CurrentCulture));
					}

					result.Append(" ");
				}
			}

			// Trim the spaces off, in case we had any at the front.
			return result.ToString().Trim();
		}

		/// <summary>
		/// Convert an Upper_Case_Representing_Acronyms_With_Possible_Leading_Underscore
		/// to a PascalCaseName. using the human readable sentence case
		/// as the join point for upper to camel transition.
		/// </summary>
		/// <param name="name">The name to convert to a Pascal cased name.</param>
		/// <returns>The converted name.</returns>
		/// <remarks>
		/// This is lossy because
		/// a) the underscores will not be recognizable in the new name,
		/// and uppercase will all become uppercase and lowercaseness will be lost.
		/// </remarks>
		public static string UppercaseToPascalCase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var result = new StringBuilder();
			string[] tokens = name.Split(new char[] { '_' });
			foreach (string token in tokens)
			{
				if (0 < token.Length)
				{
					result.Append(token[0]);
					if (1 < token.Length)
					{
						// For example, "MY_NAME" becomes "MyName". Only the first character of
						// each token keeps its case.
						result.Append(token.Substring(1).ToLower(CultureInfo.CurrentCulture));
					}
				}
			}

			// Trim the spaces off, in case we had any at the front.
			return result.ToString().Trim();
		}

		/// <summary>
		/// Convert a human sentence cased string to an Upper_Case_With_Underscores format,
		/// using a capital for all letters or digits, and turning any other
		/// characters into an underscore, with a special case to limit multiple
		/// underscores to one underscore.
		/// </summary>
		/// <param name="name">The name to convert to uppercase underscores.</param>
		/// <returns>The converted name.</returns>
		/// <remarks>
		/// Typically the sentence will have already undergone PascalCaseToSentence so
		/// that acronyms are well represented.
		/// </remarks>
		public static string SentenceToUppercase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var result = new StringBuilder();
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c))
				{
					// Append an underscore if the last character
					// was other than an underscore.
					if ((result.Length == 0) || (result[result.Length - 1] != '_'))
					{
						result.Append("_");
					}
				}
				else
				{
					result.Append(char.ToUpper(c, CultureInfo.CurrentCulture));
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Convert a human sentence cased string to Pascal format, simply
		/// stripping out the spaces (which should not have been munged to
		/// underscores by SentenceToUppercase()).
		/// </summary>
		/// <param name="name">The name to convert from CamelCase to PascalCase.</param>
		/// <returns>The converted name.</returns>
		/// <remarks>
		/// Typically the sentence will have already undergone PascalCaseToSentence so that
		/// acronyms are well represented.
		/// </remarks>
		public static string SentenceToPascalCase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var result = new StringBuilder();
			foreach (char c in name)
			{
				if (char.IsLetterOrDigit(c))
				{
					result.Append(c);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Convert text to a C++ quoted string.
		/// </summary>
		/// <param name="text">The text to quote.</param>
		/// <returns>The quoted text string.</returns>
		public static string TextToCppQuotedString(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Only double quotes are escaped; backslashes and control characters are left as they
			// are.
			text = text.Replace("\"", "\\\"");

			return text;
		}

		/// <summary>
		/// Convert text to an HTML string.
		/// </summary>
		/// <param name="text">The text to convert to HTML.</param>
		/// <returns>The converted text that is compatible with HTML.</returns>
		public static string TextToHtml(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Ampersand must be done first.
			text = text.Replace("&", "&amp;");
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");

			return text;
		}

		/// <summary>
		/// Convert text to an HTML string with non-breaking spaces.
		/// </summary>
		/// <param name="text">The text to convert to HTML.</param>
		/// <returns>The converted text that is compatible with HTML that prevents line wraps.</returns>
		public static string TextToHtmlNonBreakingSpace(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			text = StringUtilities.TextToHtml(text);
			// Runs after HTML escaping, so the "&" inserted by "&nbsp;" is not escaped again.
			text = text.Replace(" ", "&nbsp;");

			return text;
		}

		/// <summary>
		/// Convert text to an HTML attribute string.
		/// </summary>
		/// <param name="text">The text to convert to an HTML attribute.</param>
		/// <returns>The converted text that is compatible with an HTML attribute.</returns>
		public static string TextToHtmlAttribute(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			text = text.Replace("&", "&amp;");
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			text = text.Replace("\"", "&quot;");

			return text;
		}

		/// <summary>
		/// Convert text to an IDL Help String.
		/// </summary>
		/// <param name="text">The text to convert to an IDL help string.</param>
		/// <returns>The converted IDL-compatible help string.</returns>
		public static string TextToIdlHelpString(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// TextToIdlHelpString
			text = text.Replace("\\", "\\\\");
			text = text.Replace("\"", "\\\"");

			// Rudimentary check for length limit.
			// \dub\big\src\heat\heatutil.cpp(56) : warning HEAT1061:
			//	HelpString is longer than the typelib 255-character limit.
			text = text.Substring(0, Math.Min(255, text.Length));

			// \dub\big\src\heat\heatutil.cpp(78) : warning HEAT1062:
			//	HelpString has embedded new lines that won't be properly represented in an IDL file.
			text = text.Replace("\r\n", " ");
			// A bare LF is not replaced; only CRLF and lone CR become spaces.
			text = text.Replace("\r", " ");

			return text;
		}

		/// <summary>
		/// Perform string conversions on a string so that it can be embedded in MATLAB.
		/// </summary>
		/// <param name="text">The text to convert to a MATLAB help string.</param>
		/// <returns>The converted MATLAB help string.</returns>
		public static string TextToMatlabHelpString(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// TextToIdlHelpString
			text = text.Replace("\\", "\\\\");
			text = text.Replace("\"", "\\\"");

			text = text.Replace("\r\n", " ");
			text = text.Replace("\r", " ");

			return text;
		}

		/// <summary>
		/// Perform string conversions on a string so that it can be embedded in LabWindows/CVI.
		/// </summary>
		/// <param name="text">The text to convert to a LabWindows/CVI string.</param>
		/// <returns>The converted LabWindows/CVI string.</returns>
		public static string TextToLabWindowsSub(
			string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			text = text.Replace("\\", "\\\\");
			text = text.Replace("\"", "\\\"");

			return text;
		}

		/// <summary>
		/// Format a GUID into UUID style.
		/// </summary>
		/// <param name="value">The GUID to format.</param>
		/// <returns>The GUID formatted in UUID style.</returns>
		public static string FormatGuid(Guid value)
		{
			// ToByteArray stores the first three fields little-endian, so the bytes are
			// reassembled in reverse to get the printed values.
			var a = value.ToByteArray();
			return string.Format(
				CultureInfo.InvariantCulture,
				" {{ 0x{0}, 0x{1}, 0x{2}, {{ 0x{3}, 0x{4}, 0x{5}, 0x{6}, 0x{7}, 0x{8}, 0x{9}, 0x{10} }} }}",
				(a[3] * 0x1000000 + a[2] * 0x10000 + a[1] * 0x100 + a[0]).ToString("x", CultureInfo.InvariantCulture),
				(a[5] * 0x100 + a[4]).ToString("x", CultureInfo.InvariantCulture),
				(a[7] * 0x100 + a[6]).ToString("x", CultureInfo.InvariantCulture),
				a[8].ToString("x", CultureInfo.InvariantCulture),
				a[9].ToString("x", CultureInfo.InvariantCulture),
				a[10].ToString("x", CultureInfo.InvariantCulture),
				a[11].ToString("x", CultureInfo.InvariantCulture),
				a[12].ToString("x", CultureInfo.InvariantCulture),
				a[13].ToString("x", CultureInfo.InvariantCulture),
				a[14].ToString("x", CultureInfo.InvariantCulture),
				a[15].ToString("x", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Calculates the MD5 cryptographic hash of an ASCII-encoded string.
		/// </summary>
		/// <param name="text">The text to hash.</param>
		/// <returns>The string result of the MD5 hash.</returns>
		public static string CalculateMD5(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			byte[] result;

			using (MD5 md5 = MD5.Create())
			{
				// Characters outside ASCII map to '?', so different non-ASCII strings can give the
				// same hash.
				byte[] data = Encoding.ASCII.GetBytes(text);
				result = md5.ComputeHash(data);
			}

			return FormatByteArrayAsText(result).ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a byte array into a hex string.
		/// </summary>
		/// <param name="data">The data to format.</param>
		/// <returns>The formatted data.</returns>
		public static string FormatByteArrayAsText(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			StringBuilder result = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				// Two lowercase hex digits per byte, so an MD5 result is 32 characters.
				result.AppendFormat("{0:x2}", data[i]);
			}

			return result.ToString();
		}

		/// <summary>
		/// Splits a string with quoted references such as:
		/// "Test",Test,"Test;" into
		/// { "Test", "Test", "Test;" }
		/// The above would split on comma, but the items quoted
		/// also include a comma.
		/// </summary>
		/// <param name="text">The text to split on the specified separators.</param>
		/// <param name="separators">The separators that separate list items.</param>
		/// <returns>The items contained within a quoted string.</returns>
		public static string[] SplitQuotedString(
			string text,
			params char[] separators)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			if (separators == null)
			{
				throw new ArgumentNullException("separators");
			}

			string separatorsString = new StringBuilder().Append(
				separators).ToString();
			// Backslash and quote are rejected as separators because the parser gives them their
			// own meaning.
			if (separatorsString.IndexOf('\\') != -1)
			{
				throw new ArgumentException(
					"The backslash character is an invalid separator.");
			}

			if (separatorsString.IndexOf('\"') != -1)
			{
				throw new ArgumentException(
					"The double-quote character is an invalid separator.");
			}

			List<string> result = new List<string>();
			StringBuilder token = new StringBuilder();
			bool inString = false;
			bool newToken = true;

			for (int i = 0; i < text.Length; ++i)
			{
				if (inString)
				{
					if (text[i] == '\"')
					{
						inString = false;
						result.Add(token.ToString());
						token = new StringBuilder();
					}
					else
					{
						// A character in the last position is checked before the closing quote, so
						// any unterminated string, and even a quote that closes right at the end
						// of the text, throws "missing closing quote".
						if (i + 1 < text.Length)
						{
							if (text[i] == '\\')
							{
								if (text[i + 1] == '\\')
								{
									token.Append('\\');
									++i;
								}
								else if (text[i + 1] == '\"')
								{
									token.Append('\"');
									++i;
								}
								else
								{
									throw new ArgumentException(
										"Syntax error: Unrecognized escape sequence.");
								}
							}
							else
							{
								token.Append(text[i]);
							}
						}
						else
						{
							throw new ArgumentException(
								"Syntax error: Missing closing quote.");
						}
					}
				}
				else
				{
					// Outside quotes only whitespace, separators and opening quotes are allowed,
					// so unquoted items like Test throw, despite the summary's example.
					if (!char.IsWhiteSpace(text[i]))
					{
						if (text[i] == '\"')
						{
							// A second quoted item needs a separator before it; newToken is
							// cleared when a quote opens and set again by a separator.
							if (newToken)
							{
								inString = true;
								newToken = false;
							}
							else
							{
								throw new ArgumentException(
									"Syntax error: Unexpected quoted string.");
							}
						}
						else if (separatorsString.IndexOf(text[i]) != -1)
						{
							newToken = true;
						}
						else
						{
							throw new ArgumentException(
								"Syntax error: Unrecognized separator character.");
						}
					}
				}
			}

			// Separators with nothing between them add no empty entries; only quoted items produce
			// results.
			return result.ToArray();
		}

		/// <summary>
		/// Replaces a pattern in a string with the new value using a regular expression.
		/// </summary>
		/// <param name="content">The content string in which the pattern replacement should occur.</param>
		/// <param name="regularExpression">The pattern to replace using a regular expression.</param>
		/// <param name="newText">The new text to be used as the replacement.</param>
		/// <returns>the content with the pattern replaced if found; otherwise, the same
		/// content as the input.</returns>
		public static string ReplacePattern(string content, string regularExpression, string newText)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}

			if (regularExpression == null)
			{
				throw new ArgumentNullException("regularExpression");
			}

			if (newText == null)
			{
				throw new ArgumentNullException("newText");
			}

			RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
			// IgnorePatternWhitespace makes spaces in the pattern insignificant; a literal space
			// must be escaped.
			Regex regex = new Regex(regularExpression, options);
			Match match = regex.Match(content);

			if (match.Groups[0].Success)
			{
				// The first match's text is replaced as a literal everywhere it occurs, including
				// places the pattern would not match.
				content = content.Replace(match.Groups[0].Value, newText);
			}

			return content;
		}

		/// <summary>
		/// Determines if the given pattern is found in the content using a regular expression.
		/// </summary>
		/// <param name="content">The content string in which to find the pattern.</param>
		/// <param name="regularExpression">The pattern to find using a regular expression.</param>
		/// <returns> the found pattern; otherwise, an empty string if the pattern is not found.</returns>
		public static string FindPattern(string content, string regularExpression)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}

			if (regularExpression == null)
			{
				throw new ArgumentNullException("regularExpression");
			}

			string pattern = string.Empty;

			RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline
				| RegexOptions.IgnorePatternWhitespace;
			Regex regex = new Regex(regularExpression, options);
			Match match = regex.Match(content);

			if (match.Groups[0].Success)
			{
				// Only the first match is returned; a pattern that matches empty text returns an
				// empty string, the same as no match.
				pattern = match.Groups[0].Value;
			}

			return pattern;
		}

		/// <summary>
		/// Ensures the first character is uppercase.
		/// </summary>
		/// <param name="name">The original string.</param>
		/// <returns>The resultant string.</returns>
		public static string EnsureFirstCharacterUppercase(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// Unlike CamelCaseToPascalCase, this uses invariant casing through
			// char.ToUpperInvariant and returns the empty string directly.
			return name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name.Substring(1);
		}
	}
}
