/*
 * String helpers for null handling, Deflate plus Base64 compression, delimiter splitting and
 * joining, identifier sanitising and case conversion. Most null and empty checks go through
 * IsEmpty and IsNotEmpty, which wrap string.IsNullOrEmpty. The case helpers build on each other.
 * ToSnakeCase runs the acronym-aware SplitCamelCase and then splits on separators, and
 * ToStandardVariableName runs SanitizeIdentifier and then FirstCharToLower. CompressToBase64 and
 * DecompressFromBase64 invert each other over UTF-8 bytes.
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Attribute;

using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System
{
	/// <summary>
	/// Contains extensions for string types, obviously :O
	/// </summary>
	public static class StringExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[ContractAnnotation("null => notnull")]
		public static string AsNullSafe(this string source)
		{
			return source ?? string.Empty;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string CompressToBase64(this string source)
		{
			// A null source throws from Encoding.GetBytes. The DeflateStream must be disposed
			// before outputStream is read, because disposal writes the final compressed block.
			// Reading inside the inner using block would return truncated data.
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
			using (var outputStream = new MemoryStream())
			{
				using (var compressionStream = new DeflateStream(outputStream, CompressionMode.Compress))
				{
					stream.CopyTo(compressionStream);
				}
				return Convert.ToBase64String(outputStream.ToArray());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DecompressFromBase64(this string source)
		{
			// Input must be Base64 of raw Deflate data, as CompressToBase64 produces. Text that is
			// not Base64 makes Convert.FromBase64String throw FormatException.
			using (var stream = new MemoryStream(Convert.FromBase64String(source)))
			using (var outputStream = new MemoryStream())
			{
				using (var decompressionStream = new DeflateStream(stream, CompressionMode.Decompress))
				{
					decompressionStream.CopyTo(outputStream);
				}
				return Encoding.UTF8.GetString(outputStream.ToArray());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<string> SplitString(this string source, char delimiter)
		{
			// Null or empty input yields an empty array. Empty entries are removed before
			// trimming, so whitespace-only pieces survive as empty strings: "a, ,b" split on ','
			// gives "a", "", "b". The Select runs lazily on each enumeration.
			if (source.IsEmpty()) { return new string[0]; }
			return source.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries).Select(group => group.Trim());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string JoinString(this IEnumerable<string> source, char delimiter)
		{
			return source.JoinString(new string(delimiter, 1));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string JoinString(this IEnumerable<string> source, string delimiter)
		{
			// A null or empty sequence gives an empty string. Null elements inside the sequence
			// are joined as empty text by string.Join.
			if (source.IsNullOrEmpty()) { return string.Empty; }
			return string.Join(delimiter, source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string SanitizeIdentifier(this string input)
		{
			if (input.IsEmpty()) { return input; }
			var firstPart = string.Empty;
			// The underscore prefix depends on the original first character, checked before any
			// stripping. For example, "9lives" becomes "_9lives" and "-x" becomes "_x".
			// char.IsLetter accepts non-ASCII letters, which the pattern then removes, so "éa"
			// becomes "a" with no prefix.
			if (!char.IsLetter(input[0]) && input[0] != '_') { firstPart = "_"; }
			return firstPart + Regex.Replace(input, "[^a-zA-Z0-9_]", string.Empty);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[ContractAnnotation("null => null")]
		public static string CoerceEmptyStringToNull(this string input)
		{
			return input.IsEmpty() ? null : input;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Repeat(this string input, int count)
		{
			// Null or empty input, or a count of zero or less, returns the input unchanged. So
			// Repeat("ab", 0) is "ab", and Repeat("ab", 3) is "ababab".
			return input.IsNotEmpty() && count > 0
				? String.Concat(Enumerable.Repeat(input, count))
				: input;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string RemoveAll(this string input, string substringToRemove)
		{
			// string.Replace throws for a null or empty substringToRemove, and a null input throws
			// as well.
			return input.Replace(substringToRemove, string.Empty);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string RemoveLastOccurrence(this string input, string substringToRemove)
		{
			string outputString = input;
			if (input.IsNotEmpty() && substringToRemove.IsNotEmpty())
			{
				// Only the last match is cut out. For example, "a-b-c" with "-" gives "a-bc".
				// Empty or null arguments return the input as given.
				var index = input.LastIndexOf(substringToRemove);
				if (index >= 0)
				{
					outputString = input.Remove(index, substringToRemove.Length);
				}
			}
			return outputString;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Identifier ToIdentifier(this string input)
		{
			return Identifier.Parse(input);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[ContractAnnotation("null => false;")]
		public static bool IsNotEmpty(this string source)
		{
			return !string.IsNullOrEmpty(source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[ContractAnnotation("notnull => false;")]
		public static bool IsEmpty(this string inputString)
		{
			return string.IsNullOrEmpty(inputString);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string SplitCamelCase(this string input)
		{
			// Every capital gets a leading space, including capitals inside runs, so "HTTPServer"
			// becomes "H T T P Server". Trim removes the space added before a leading capital.
			// Null input throws.
			return input.ToCharArray().Aggregate(new StringBuilder(),
				(builder, character) => builder.Append(char.IsUpper(character) ? " " + character : Convert.ToString(character))).ToString().Trim();
		}

		/// <summary>
		/// Splits based on camel case onto the string in the format of "CamelCase" -> "Camel Case"
		/// </summary>
		/// <param name="text">camel case spliting data</param>
		/// <param name="preserveAcronyms">true to preserve acronyms (ie "FOOBar" -> "FOO Bar" vs "FOOBar")</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string SplitCamelCase(this string text, bool preserveAcronyms)
		{
			// A space is added before a capital that follows a non-capital, unless that character
			// is a space or '('. Inside a run of capitals, a space is added only when
			// preserveAcronyms is set and the capital starts a lowercase word. So "HTTPServer"
			// gives "HTTP Server" with the flag set and stays "HTTPServer" without it. "Item2Name"
			// gives "Item2 Name".
			if (string.IsNullOrWhiteSpace(text))
				return string.Empty;
			var newText = new StringBuilder(text.Length * 2);
			newText.Append(text[0]);
			for (var i = 1; i < text.Length; i++)
			{
				if (char.IsUpper(text[i]))
				{
					if (char.IsUpper(text[i - 1]))
					{
						if (preserveAcronyms && i < text.Length - 1 && char.IsLower(text[i + 1]))
							newText.Append(' ');
					}
					else if (text[i - 1] != ' ' && text[i - 1] != '(')
						newText.Append(' ');
				}
				newText.Append(text[i]);
			}
			return Convert.ToString(newText);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ContainsIgnoreCase(this string source, string subStringToCompare)
		{
			// The comparison is ordinal and ignores case, with no culture rules. A null argument
			// on either side throws.
			return source.IndexOf(subStringToCompare, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TEnum ToEnum<TEnum>(this string source)
		{
			// Parsing ignores case, so "red" matches a member named Red. Enum.Parse also accepts
			// numeric text and comma-separated flag names, and throws for names it cannot match.
			return (TEnum)Enum.Parse(typeof(TEnum), source, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToCamelCase(this string value)
		{
			// Only the first character is lowered, the same as FirstCharToLower, so "URLPath"
			// gives "uRLPath".
			return value.IsEmpty() ? string.Empty : string.Format("{0}{1}", char.ToLower(value[0]), value.Substring(1));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToPascalCase(this string value)
		{
			// Only the first character changes, so "my_var" gives "My_var".
			return value.IsEmpty() ? string.Empty : string.Format("{0}{1}", char.ToUpper(value[0]), value.Substring(1));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string FirstCharToLower(this string value)
		{
			return value.IsEmpty() ? string.Empty : string.Format("{0}{1}", char.ToLower(value[0]), value.Substring(1));
		}

		/// <summary>
		/// "GetPetById" -> "get_pet_by_id"; a run of capitals stays one word ("HTTPServer" -> "http_server").
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToSnakeCase(this string value)
		{
			if (value.IsEmpty()) { return string.Empty; }
			// For example, "HTTPServer.Name" becomes "HTTP Server. Name", because '.' before a
			// capital also gets a space. Splitting on the separators then yields HTTP, Server and
			// Name, which are joined and lowered invariantly to "http_server_name".
			var words = value.SplitCamelCase(true).Split(new[] { ' ', '_', '-', '.', '/' }, StringSplitOptions.RemoveEmptyEntries);
			return string.Join("_", words).ToLowerInvariant();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToStandardVariableName(this string value)
		{
			// For example, "My Var" becomes "MyVar" and then "myVar". "1st-place" becomes
			// "_1stplace", and the leading underscore is unaffected by lowering.
			return value.SanitizeIdentifier().FirstCharToLower();
		}
	}
}
