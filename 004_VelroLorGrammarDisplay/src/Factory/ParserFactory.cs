/*
 * Lazily creates the display parser by passing its type name and assembly name to the base
 * factory's CreateParserBase, then keeps it in a static field so later calls reuse it.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Common.Parser;

namespace VelroLor.Grammar.Display.Factory
{
    public class ParserFactory : ParserFactoryBase<SourceCodeContext>
    {
        // Cache parser so its only created once per assembly load
        private static ParserBase<SourceCodeContext> _htmlDisplayParser;

        public static ParserBase<SourceCodeContext> GetDisplayParser()
        {
            // A null result is not stored as a value, so the next call tries to create the parser
            // again.
            return _htmlDisplayParser ?? (_htmlDisplayParser = CreateParserBase("VelroLor.Grammar.Display.Html.Parser.DisplayParser", "VelroLor.Grammar.Display.Html"));
        }
    }
}
