/*
 * Builds the service-process parser once, by its type name and assembly name through the base
 * factory's CreateParserBase, and keeps it in a static field so later calls reuse that instance
 * while it is non-null.
 */
using VelroLor.Grammar.Common.Factory;
using VelroLor.Grammar.Common.Parser;

namespace VelroLor.Grammar.ServiceProcess.Factory
{
    public class ParserFactory : ParserFactoryBase<SourceCodeContext>
    {
        private static ParserBase<SourceCodeContext> _cSharpServiceProcessParser;

        #region Public Static Methods

        public static ParserBase<SourceCodeContext> GetServiceProcessParser()
        {
            // The ?? check means a null result from CreateParserBase is not cached, so the next
            // call tries to create the parser again.
            return _cSharpServiceProcessParser ??
                   (_cSharpServiceProcessParser = ParserFactoryBase<SourceCodeContext>.
                       CreateParserBase("VelroLor.Grammar.ServiceProcess.CSharp.Parser.ServiceProcessParser",
                           "VelroLor.Grammar.ServiceProcess.CSharp"));
        }

        #endregion
    }
}
