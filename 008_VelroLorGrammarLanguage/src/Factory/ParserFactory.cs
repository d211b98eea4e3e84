/*
 * Builds the language parser on first request, caches it in a static field, and returns that same
 * instance on later calls.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Language.Node;

namespace VelroLor.Grammar.Language.Factory
{
    public class ParserFactory : ParserFactoryBase<SourceCodeContext>
    {
        private static ParserBase<SourceCodeContext> _jsonLanguageParser;

        public static ParserBase<SourceCodeContext> GetLanguageParser()
        {
            // When the field is set it is returned; otherwise CreateParserBase builds a parser
            // from the two name strings and the assignment caches it.
            return _jsonLanguageParser ?? (_jsonLanguageParser = CreateParserBase(
                "VelroLor.Grammar.Language.Json.Parser.LanguageParser",
                "VelroLor.Grammar.Language.Json"
            ));
        }
    }
}
