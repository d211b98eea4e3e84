using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Renravel.Common.Utility
{
	public static class StringUtil
	{
		/// <summary>
		/// Replace '$$$' placeholder with corresponding parameter value given inside a dictionary.
		/// </summary>
		/// <param name="template">The $$$template$$$ string with placeholders.</param>
		/// <param name="parameters">The dictionary of parameter names and corresponding values</param>
		/// <returns>The processed string with '$$$placeholders$$$' replaced by corresponding parameter</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String ReplaceTemplatePlaceholders(String template, IDictionary<String, String> parameters)
		{
			// Non-greedy, so neighbouring placeholders match separately. A name missing from
			// parameters is written out bare, so "$$$Id$$$" becomes "Id".
			return Regex.Replace(template, @"\$\$\$(.+?)\$\$\$", match =>
			{
				if (!parameters.TryGetValue(match.Groups[1].Value, out String value))
				{
					value = match.Groups[1].Value;
				}

				return value;
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean TryConvertFromBase64String(this String sourceString, out Byte[] convertedBytes)
		{
			try
			{
				convertedBytes = Convert.FromBase64String(sourceString);

				return true;
			}
			catch (FormatException)
			{
				// Failure yields an empty array, never null. Only FormatException is caught, so a
				// null source still throws.
				convertedBytes = new Byte[0];

				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String Md5Hash(this String text)
		{
			Guard.EmptyArgument(text, nameof(text));

			// ASCII encoding turns every non-ASCII character into '?', so such texts can hash
			// alike. The output is 32 uppercase hex digits.
			var encoder = new ASCIIEncoding();
			Byte[] thebyte = encoder.GetBytes(text);
			MD5 md5 = MD5.Create();
			Byte[] hash = md5.ComputeHash(thebyte);

			var stringBuilder = new StringBuilder();

			foreach (Byte b in hash)
			{
				stringBuilder.Append(b.ToString("X2"));
			}

			return Convert.ToString(stringBuilder);
		}

		/// <summary>
		/// Replace 'leftDelimiter template rightDelimiter' placeholders with corresponding parameter value given inside a dictionary.
		/// </summary>
		/// <param name="template">The template string with placeholders.</param>
		/// <param name="parameters">The dictionary of parameter names and corresponding values</param>
		/// <param name="leftDelimiter">Left Delimiter</param>
		/// <param name="rightDelimiter">Right Delimiter</param>
		/// <returns>The processed string with 'leftDelimiter template rightDelimiter' replaced by corresponding parameter</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String ReplaceTemplatePlaceholders(String template, IDictionary<String, Object> parameters, Char leftDelimiter, Char rightDelimiter)
		{
			return Regex.Replace(template, BuildTemplatePattern(leftDelimiter, rightDelimiter), match =>
			{
				// Unlike the $$$ overload, a missing key gives null, which Convert.ToString turns
				// into an empty string, so the placeholder disappears.
				parameters.TryGetValue(match.Groups[1].Value, out Object value);

				return Convert.ToString(value);
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IList<String> RetrieveTemplateKeys(String template, Char leftDelimiter, Char rightDelimiter)
		{
			var matchList = new List<String>();
			// Keys come in order of appearance, and repeats are kept.
			foreach (Match element in Regex.Matches(template, BuildTemplatePattern(leftDelimiter, rightDelimiter)))
			{
				matchList.Add(element.Groups[1].Value);
			}

			return matchList;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String AddSpaceBeforeUppercase(this String rawText)
		{
			// Spaces an uppercase letter that follows a lowercase one, or one that starts a
			// capitalised word other than at the start. "CustomerID" gives "Customer ID" and
			// "XMLParser" gives "XML Parser".
			return Regex.Replace(rawText, @"((?<=\p{Ll})\p{Lu})|((?!\A)\p{Lu}(?>\p{Ll}))", " $0");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static String BuildTemplatePattern(Char leftDelimiter, Char rightDelimiter)
		{
			// Delimiters are escaped so characters such as [ or { match literally. The lazy group
			// stops at the first right delimiter.
			return String.Concat(Regex.Escape(leftDelimiter.ToString()), "(.+?)", Regex.Escape(rightDelimiter.ToString()));
		}
	}
}
