/*
 * Implements the data-transfer gateway by forwarding each call to the parser cached by
 * ParserFactory. Every method fetches that same instance, so state set through one call, such as a
 * registered logger, lives on the object that later Parse, WriteBaseClasses and Flush calls use.
 * The first call of any method causes the parser to be created.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.DataTransfer.Factory;
using VelroLor.Grammar.DataTransfer.Interface;
using Microsoft.Build.Framework;

namespace VelroLor.Grammar.DataTransfer.Gateway
{
    public class DataTransferParserGateway : IDataTransferParserGateway
    {
        #region Public Methods

        public bool Parse(IParserSettings parserSettings)
        {
            // Returns the parser's own result unchanged.
            return ParserFactory.GetDataTransferParser().Parse(parserSettings);
        }

        public void RegisterLogger(ILogger parseLogger)
        {
            ParserFactory.GetDataTransferParser().RegisterLogger(parseLogger);
        }

        public void UnregisterLogger()
        {
            ParserFactory.GetDataTransferParser().UnregisterLogger();
        }

        public void WriteBaseClasses(IParserSettings parserSettings)
        {
            ParserFactory.GetDataTransferParser().WriteBaseClasses(parserSettings);
        }

        public void Flush()
        {
            ParserFactory.GetDataTransferParser().Flush();
        }

        #endregion
    }
}
