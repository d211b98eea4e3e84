/*
 * Lazily creates one C# data-transfer parser from fixed type and assembly names, caches it, and
 * returns that same instance to later callers.
 */
using VelroLor.Grammar.DataTransfer.Parser;

namespace VelroLor.Grammar.DataTransfer.Factory
{
    public class ParserFactory : DataTransferParserFactoryBase
    {
        /// <summary>
        /// Null until the first GetDataTransferParser call, then holds the cached parser.
        /// </summary>
        private static DataTransferParserBase _cSharpDataTransferParser;

        public static DataTransferParserBase GetDataTransferParser()
        {
            return _cSharpDataTransferParser ??
                (_cSharpDataTransferParser =
                CreateDataTransferParserBase(
                    "VelroLor.Grammar.DataTransfer.CSharp.Parser.DataTransferParser",
                    "VelroLor.Grammar.DataTransfer.CSharp"));
        }
    }
}
