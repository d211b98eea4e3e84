/*
 * Guesses the column names a SQL SELECT returns. The text between SELECT and the next FROM is
 * split at top-level commas by SplitNestedStrings. The last word of each piece is taken as the
 * column or alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Renravel.Common.Utility
{
	public static class SqlUtil
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<String> DetermineSelectedColumnNamesFromQuery(String query)
		{
			IList<String> columns = null;
			String pattern = @"\bSELECT\b(.*?)\bFROM\b";
			Match match = Regex.Match(query, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);

			if (match.Success)
			{
				String selectedFields = match.Groups[1].Value;

				if (!String.IsNullOrWhiteSpace(selectedFields))
				{
					IList<String> strings = SplitNestedStrings(selectedFields);
					columns = new List<String>();

					foreach (String field in strings)
					{
						if (!String.IsNullOrWhiteSpace(field))
						{
							// For example 'COUNT(o.Id) AS Total' gives 'Total' and 'c.Name' gives
							// 'Name'.
							Match columnMatch = Regex.Match(field, @"\b\w+\b", RegexOptions.RightToLeft); // capture only the last word since this is where alias is located

							if (columnMatch.Success)
							{
								columns.Add(columnMatch.Value);
							}
						}
					}
				}
			}

			// Null, not an empty list, when nothing matches or the select list is blank.
			return columns;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IList<String> SplitNestedStrings(String s)
		{
			var strings = new List<String>();
			// Parentheses and open quotes are tracked so that commas inside calls or literals stay
			// in their piece: "a, ISNULL(b, 0), 'x,y'" splits into three.
			var stackerino = new Stack<Char>();
			var stringBuilder = new StringBuilder();

			foreach (Char c in s)
			{
				switch (c)
				{
					case ',':
						if (!stackerino.Any())
						{
							strings.Add(Convert.ToString(stringBuilder));
							stringBuilder.Clear();
						}
						else
						{
							stringBuilder.Append(c);
						}
						break;
					case '(':
						stackerino.Push(c);
						stringBuilder.Append(c);
						break;
					case ')':
						// The pop needs '(' on top, so a ')' inside a quoted literal leaves the
						// quote open and is copied as text.
						if (stackerino.Any() && (stackerino.Peek() == '('))
						{
							stackerino.Pop();
						}

						stringBuilder.Append(c);
						break;
					case '\'':
						if (stackerino.Any() && (stackerino.Peek() == '\''))
						{
							stackerino.Pop();
						}
						else
						{
							stackerino.Push(c);
						}

						stringBuilder.Append(c);
						break;
					default:
						stringBuilder.Append(c);
						break;
				}
			}

			// The last piece has no trailing comma, so it is flushed here.
			if (stringBuilder.Length > 0)
			{
				strings.Add(Convert.ToString(stringBuilder));
			}

			return strings;
		}
	}
}
