using System;
using System.Text;
using Microsoft;

namespace EvneVex.Utility
{
	/// <summary>
	/// String extension methods.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Returns a value indicating whether a specified substring occurs within this string with a specific comparison heuristic.
		/// </summary>
		/// <param name="source">The string to search in.</param>
		/// <param name="toCheck">The text to search for.</param>
		/// <param name="comparison">The comparison heuristic to use.</param>
		/// <returns><see langword="true" /> if the value of the 'toCheck' parameter occurs within this string; otherwise, <see langword="false" />.</returns>
		public static bool Contains(this string source, string toCheck, StringComparison comparison)
		{
			// A null source gives null >= 0, which is false, so no exception is thrown. A null
			// toCheck still throws.
			return source?.IndexOf(toCheck, comparison) >= 0;
		}

		/// <summary>
		/// Returns a value indicating whether a specified substring occurs within this string ignoring case.
		/// </summary>
		/// <param name="source">The string to search in.</param>
		/// <param name="toCheck">The text to search for.</param>
		/// <returns><see langword="true" /> if the value of the 'toCheck' parameter occurs within this string; otherwise, <see langword="false" />.</returns>
		public static bool ContainsIgnoreCase(this string source, string toCheck)
		{
			// Ordinal ignore-case comparison, so culture-specific case mappings are not applied.
			return source.Contains(toCheck, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Remove all (whitespace) characters from the text.
		/// </summary>
		/// <param name="text">The text to clean.</param>
		/// <returns>The cleaned up text.</returns>
		public static string RemoveWhiteSpace(this string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			StringBuilder sb = new StringBuilder();

			// char.IsWhiteSpace also matches Unicode spaces and line breaks, not only ASCII
			// blanks.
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
		/// Removes the prefix from this string.
		/// </summary>
		/// <param name="text">The string on which to operate.</param>
		/// <param name="prefix">The prefix to strip.</param>
		/// <param name="comparison">The comparison mode with which to search.</param>
		/// <returns>The string with the prefix removed.</returns>
		public static string TrimFromStart(this string text, string prefix, StringComparison comparison = StringComparison.Ordinal)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			// Only one occurrence is removed. A null prefix throws ArgumentNullException from
			// StartsWith.
			if (text.StartsWith(prefix, comparison))
			{
				// This assumes the matched prefix has the same length in text as the argument,
				// which holds for ordinal comparisons.
				text = text.Substring(prefix.Length);
			}

			return text;
		}

		/// <summary>
		/// Removes the suffix from this string.
		/// </summary>
		/// <param name="text">The string on which to operate.</param>
		/// <param name="suffix">The suffix to strip.</param>
		/// <param name="comparison">The comparison mode with which to search.</param>
		/// <returns>The string with the suffix removed.</returns>
		public static string TrimFromEnd(this string text, string suffix, StringComparison comparison = StringComparison.Ordinal)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			// An empty suffix always matches and leaves the text unchanged.
			if (text.EndsWith(suffix, comparison))
			{
				// The length arithmetic assumes the match length equals suffix.Length, as with the
				// ordinal default.
				text = text.Substring(0, text.Length - suffix.Length);
			}

			return text;
		}
	}
}
