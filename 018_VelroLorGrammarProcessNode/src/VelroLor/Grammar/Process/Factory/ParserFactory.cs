/*
 * Hands out two process parsers, each created on the first call through the inherited
 * CreateProcessParserBase and then kept in a static field for every later caller.
 */
using VelroLor.Grammar.Process.Parser;

namespace VelroLor.Grammar.Process.Factory
{
    public class ParserFactory : ProcessParserFactoryBase
    {
        private static ProcessParserBase _cSharpProcessParser;
        private static ProcessParserBase _cSharpViewProcessParser;

        /// <summary>
        /// Caches in _cSharpViewProcessParser, which the view getter below never reads, so the two
        /// getters keep separate instances.
        /// </summary>
        public static ProcessParserBase GetProcessParser()
        {
            return _cSharpViewProcessParser ??
                   (_cSharpViewProcessParser =
                       CreateProcessParserBase("VelroLor.Grammar.Process.CSharp.Parser.ProcessParser",
                           "VelroLor.Grammar.Process.CSharp"));
        }

        public static ProcessParserBase GetViewProcessParser()
        {
            return _cSharpProcessParser ??
                   (_cSharpProcessParser =
                       CreateProcessParserBase("VelroLor.Grammar.Process.CSharp.Parser.ViewProcessParser",
                           "VelroLor.Grammar.Process.CSharp"));
        }
    }
}
