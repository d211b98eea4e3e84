/*
 * Parses .dil files under the build name Display, using the display grammar with HTML
 * nonterminals. Each parse gets a SourceCodeContext built from its settings.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Display.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Html.Parser
{
	public sealed class DisplayParser : ParserBase<SourceCodeContext>
	{
		/// <summary>
		/// This field is static, so the language data is built on the first GetParser call and
		/// shared by every instance.
		/// </summary>
		private static Irony.Parsing.Parser _parser;

		public DisplayParser()
		{
			this.BuildName = "Display";
			this.FileExtension = ".dil";
		}

		protected override Irony.Parsing.Parser GetParser()
		{
			return
				_parser ??
				(_parser =
				 new Irony.Parsing.Parser(
					new LanguageData(
						new DisplayGrammar<Html.Grammar.DisplayNonTerminal, DisplayTerminal>())));
		}

		protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings)
		{
			return new SourceCodeContext(parserSettings);
		}
	}
}
