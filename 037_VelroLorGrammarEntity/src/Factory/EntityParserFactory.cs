/*
 * Builds the entity parser by reflection: the derived factory supplies a C# parser type name and
 * assembly name, the base casts the created object to EntityParserBase, and the result is cached
 * in a static field for reuse.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Entity.Parser;

namespace VelroLor.Grammar.Entity.Factory
{
    /// <summary>
    /// Entity Parser Factory Class
    /// </summary>
    public class EntityParserFactoryBase : ParserFactoryBase<SourceCodeContext>
    {
        public static EntityParserBase CreateEntityParserBase(string typeName, string assemblyName)
        {
            // An object of any other type makes this cast throw InvalidCastException.
            return (EntityParserBase)CreateObject(typeName, assemblyName);
        }
    }

    /// <summary>
    /// EntityParser object factory
    /// </summary>
    public class ParserFactory : EntityParserFactoryBase
    {
        private static EntityParserBase _cSharpEntityParser;

        /// <summary>
        /// Get EntityParser implementation
        /// </summary>
        /// <returns>EntityParser object</returns>
        public static EntityParserBase GetEntityParser()
        {
           // The first call creates and stores the parser; if creation returns null, the next call
           // tries again.
           return _cSharpEntityParser ??
                  (_cSharpEntityParser = CreateEntityParserBase("VelroLor.Grammar.Entity.CSharp.Parser.EntityParser",
                      "VelroLor.Grammar.Entity.CSharp"));
        }
    }
}
