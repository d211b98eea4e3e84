/*
 * Configures the data transfer parser for C# output: files with the .dtil extension, base classes
 * written by BaseClassWriter, and a source code context built directly from the parser settings.
 */
using Irony.Parsing;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.DataTransfer.CSharp.Grammar;
using VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;
using VelroLor.Grammar.DataTransfer.Grammar;
using VelroLor.Grammar.DataTransfer.Parser;

namespace VelroLor.Grammar.DataTransfer.CSharp.Parser
{
	public sealed class DataTransferParser : DataTransferParserBase
	{
		#region Fields

		/// <summary>
		/// Static, so the Irony parser built from the grammar is shared by every instance of this
		/// class.
		/// </summary>
		private static Irony.Parsing.Parser _parser;

		#endregion

		#region Constructor

		public DataTransferParser()
		{
			BuildName = "Data Transfer";
			FileExtension = ".dtil";
		}

		#endregion

		public override void WriteBaseClasses(IParserSettings parserSettings)
		{
			BaseClassWriter.WriteBaseClasses(parserSettings);
		}

		public override void Flush()
		{
		}

		#region GetParser Overrides

		protected override Irony.Parsing.Parser GetParser()
		{
			// Built on the first call and then reused, so later calls skip constructing the
			// grammar and language data.
			return _parser ?? 
				(_parser = new Irony.Parsing.Parser(new LanguageData(new DataTransferGrammar<CSharp.Grammar.DataTransferNonTerminal, DataTransferTerminal>())));
		}

		#endregion

		#region CreateSourceCodeContext Overrides

		protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings)
		{
			return new SourceCodeContext(parserSettings);
		}

		#endregion
	}
}
