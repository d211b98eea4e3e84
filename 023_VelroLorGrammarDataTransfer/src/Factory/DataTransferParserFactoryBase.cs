/*
 * Gives data-transfer factories a typed way to build a parser from type and assembly names.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.DataTransfer.Parser;

namespace VelroLor.Grammar.DataTransfer.Factory
{
    public class DataTransferParserFactoryBase : ParserFactoryBase<SourceCodeContext>
    {
        public static DataTransferParserBase CreateDataTransferParserBase(
            string typeName
            , string assemblyName)
        {
            // The cast throws InvalidCastException if the created object is of another type.
            return (DataTransferParserBase)CreateObject(typeName, assemblyName);
        }
    }
}
