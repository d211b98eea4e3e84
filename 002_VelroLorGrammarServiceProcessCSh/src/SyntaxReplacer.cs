/*
 * Translates a line of source text into C#, swapping whitespace-delimited keywords for C#
 * equivalents, then fixing generic type arguments with plain string replaces.
 */
namespace VelroLor.Grammar.ServiceProcess.CSharp
{
	using System.Text.RegularExpressions;

	public class SyntaxReplacer
	{
		public static string PerformKeywordReplacements(string processLine)
		{
			// The innermost calls run first, so nullable types are renamed before every "?" is
			// removed: "Integer? x" becomes "NullableInteger x", not "int x".
			return 
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
			SyntaxReplacer.ReplaceKeyword(
				processLine, "Empty", "null"), "VAR", "var"), @"Decimal\?", "NullableDecimal"), @"Integer\?", "NullableInteger"), @"Date\?", "NullableDate"), @"Currency\?", "NullableCurrency").Replace("?", string.Empty), "Text", "string"), "Integer", "int"), "Date", "DateTime").Replace("<Text>", "<string>").Replace("<Integer>", "<int>").Replace("<Date>", "<DateTime>").Replace("List<Text>", "List<string>").Replace("List<Integer>", "List<int>").Replace("List<Date>", "List<DateTime>");
		}

		private static string ReplaceKeyword(string processLine, string keyword, string replaceValue)
		{
			// The keyword is used as a regex pattern, so callers escape "?" as "\?". Lookarounds
			// require whitespace or a line edge on both sides, so "Integer;" stays unchanged.
			return Regex.Replace(processLine, string.Format(@"(?<=^|\s){0}(?=\s|$)", keyword), replaceValue);
		}
	}
}
