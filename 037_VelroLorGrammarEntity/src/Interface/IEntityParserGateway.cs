/*
 * Declares a parser gateway that parses IL code text, with settings, into an entity definition
 * node.
 */
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Entity.Interface
{
    public interface IEntityParserGateway : IParserGateway
    {
        void Flush();

        Node.EntityDefinitionNode Parse(string ilCode, IParserSettings parserSettings);
    }
}
