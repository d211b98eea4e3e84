using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Renravel.Common.Utility
{
	public static class TextSearchUtil
	{
		/// <summary>
		/// Items whose text holds the search anywhere, ignoring case; "*" in the search stands for
		/// any run of characters, so "main* page" finds "Main Landing Page".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<TSource> FindPartialMatches<TSource>(IEnumerable<TSource> source, Func<TSource, string> textSelector, string partialTextSearch)
		{
			var pattern = new Regex(Regex.Escape(partialTextSearch ?? string.Empty).Replace(@"\*", ".*"), RegexOptions.IgnoreCase | RegexOptions.Singleline);
			return source.Where(item => pattern.IsMatch(textSelector(item) ?? string.Empty)).ToList();
		}

		/// <summary>
		/// Like FindPartialMatches, but the spaces between the words of an item's text are
		/// ignored, so "mainpage" also finds "Main Page".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<TSource> FindMultiWordPartialMatches<TSource>(IEnumerable<TSource> source, Func<TSource, string> textSelector, string partialTextSearch)
		{
			return FindPartialMatches(source, item => Regex.Replace(textSelector(item) ?? string.Empty, @"\s+", string.Empty), partialTextSearch.RemoveAll(" "));
		}
	}
}
