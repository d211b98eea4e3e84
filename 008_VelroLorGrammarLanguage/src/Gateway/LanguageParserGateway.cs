/*
 * Exposes the parser through IParserGateway by forwarding parse and logger calls to the cached
 * parser from ParserFactory. That parser is static, so every gateway instance shares it, including
 * any registered logger.
 */
using System;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Language.Factory;
using Microsoft.Build.Framework;

namespace VelroLor.Grammar.Language.Gateway
{
    public class LanguageParserGateway : IParserGateway
    {
        public bool Parse(IParserSettings parserSettings)
        {
            return ParserFactory.GetLanguageParser().Parse(parserSettings);
        }

        public void RegisterLogger(ILogger parseLogger)
        {
            // The logger is registered on the shared parser, so it also receives output from
            // parses started through any other gateway instance.
            ParserFactory.GetLanguageParser().RegisterLogger(parseLogger);
        }

        public void UnregisterLogger()
        {
            ParserFactory.GetLanguageParser().UnregisterLogger();
        }

        public void WriteBaseClasses(IParserSettings parserSettings)
        {
            throw new NotImplementedException();
        }
    }
}
