/*
 * Abstract parser contract that declares Flush and a Parse method turning code text and settings
 * into an EntityDefinitionNode.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.Parser
{
    public abstract class EntityParserBase : ParserBase<SourceCodeContext>
	{
        public abstract void Flush();
        public abstract EntityDefinitionNode Parse(string ilCode, IParserSettings parserSettings);
    }
}
