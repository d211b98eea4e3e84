/*
 * Turns a type name and an assembly name into a ProcessParserBase through the inherited
 * CreateObject; an object of another type makes the cast throw InvalidCastException.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Process.Parser;

namespace VelroLor.Grammar.Process.Factory
{
    public class ProcessParserFactoryBase : ParserFactoryBase<SourceCodeContext>
    {
        public static ProcessParserBase CreateProcessParserBase(string typeName, string assemblyName)
        {
            return (ProcessParserBase) CreateObject(typeName, assemblyName);
        }
    }
}
