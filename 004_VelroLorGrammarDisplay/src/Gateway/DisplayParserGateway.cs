/*
 * Implements IParserGateway by handing parsing and logger registration to the parser from
 * ParserFactory.GetDisplayParser. That parser sits in a static field, so every gateway instance
 * talks to one shared parser. A logger registered through one gateway is therefore registered on
 * the same object that Parse runs on through any other gateway.
 */
using System;
using Microsoft.Build.Framework;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Display.Factory;

namespace VelroLor.Grammar.Display.Gateway
{
    public class DisplayParserGateway : IParserGateway
    {
        public bool Parse(IParserSettings parserSettings)
        {
            return ParserFactory.GetDisplayParser().Parse(parserSettings);
        }

        public void RegisterLogger(ILogger parseLogger)
        {
            ParserFactory.GetDisplayParser().RegisterLogger(parseLogger);
        }

        public void UnregisterLogger()
        {
            ParserFactory.GetDisplayParser().UnregisterLogger();
        }

        public void WriteBaseClasses(IParserSettings parserSettings)
        {
            throw new NotImplementedException();
        }
    }
}
