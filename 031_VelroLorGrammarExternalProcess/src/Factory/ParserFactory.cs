/*
 * Lazily builds one parser for the external process grammar by passing a type name and a
 * namespace-style name string to the inherited CreateParserBase, then caches it.
 */
using VelroLor.Grammar.Common.Factory;

namespace VelroLor.Grammar.ExternalProcess.Factory
{
	public class ParserFactory : ParserFactoryBase<SourceCodeContext>
	{
		public static Common.Parser.ParserBase<SourceCodeContext> GetExternalProcessParser()
		{
			// The parser is only built while the cached field is null, so every later caller gets
			// and shares the same instance.
			return _cSharpExternalProcessParser ?? 
				(_cSharpExternalProcessParser = CreateParserBase("VelroLor.Grammar.ExternalProcess.CSharp.Parser.ExternalProcessParser", "VelroLor.Grammar.ExternalProcess.CSharp"));
		}
		private static Common.Parser.ParserBase<SourceCodeContext> _cSharpExternalProcessParser;
	}
}
