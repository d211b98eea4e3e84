/*
 * Parses .spil files under the build name "Service Behavior". It plugs the C# service-process
 * grammar into the shared parser base, delegates base-class output to BaseClassWriter, and builds
 * a SourceCodeContext from the parser settings.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.ServiceProcess.CSharp.Grammar;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass;
using VelroLor.Grammar.ServiceProcess.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Parser
{
  public sealed class ServiceProcessParser : ParserBase<SourceCodeContext>
  {
    /// <summary>
    /// Static, so a single Irony parser is shared by all instances once built.
    /// </summary>
    static Irony.Parsing.Parser _parser;

    public ServiceProcessParser()
    {
      BuildName = "Service Behavior";
      FileExtension = ".spil";
    }

    public override void WriteBaseClasses( IParserSettings parserSettings )
    {
      BaseClassWriter.WriteBaseClasses( parserSettings );
    }

		protected override Irony.Parsing.Parser GetParser()
		{
			// The null-coalescing assignment builds the grammar's LanguageData on the first call
			// and returns the stored parser on later calls.
			return _parser ?? (_parser = new Irony.Parsing.Parser(new LanguageData(new ServiceProcessGrammar<CSharp.Grammar.ServiceProcessNonTerminal, ServiceProcessTerminal>())));
		}

		protected override SourceCodeContext CreateSourceCodeContext( IParserSettings parserSettings )
    {
      return new SourceCodeContext( parserSettings );
    }
  }
}
