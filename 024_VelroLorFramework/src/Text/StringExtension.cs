namespace VelroLor.Framework.Text
{
	public static class StringExtension
	{
		/// <summary>
		/// Removes the first occurrence of the text, e.g. "SP_Save".RemoveFirst("SP_") gives "Save".
		/// </summary>
		public static string RemoveFirst(this string source, string text)
		{
			var index = source.IndexOf(text, System.StringComparison.Ordinal);
			return index < 0 ? source : source.Remove(index, text.Length);
		}

		/// <summary>
		/// Removes the last occurrence of the text, e.g. "CustomerId".RemoveLast("Id") gives "Customer".
		/// </summary>
		public static string RemoveLast(this string source, string text)
		{
			var index = source.LastIndexOf(text, System.StringComparison.Ordinal);
			return index < 0 ? source : source.Remove(index, text.Length);
		}

		/// <summary>
		/// Removes the text from the end as often as it is there, e.g. "a, b, ".TrimEnd(", ") gives "a, b".
		/// </summary>
		public static string TrimEnd(this string source, string text)
		{
			while (text.Length > 0 && source.EndsWith(text, System.StringComparison.Ordinal))
			{
				source = source.Substring(0, source.Length - text.Length);
			}
			return source;
		}

		/// <summary>
		/// Removes every occurrence of each of the texts, e.g. "[dbo].[User]" without "[" and "]" gives "dbo.User".
		/// </summary>
		public static string RemoveAll(this string source, string[] texts)
		{
			foreach (var text in texts)
			{
				source = source.Replace(text, string.Empty);
			}
			return source;
		}
	}
}
