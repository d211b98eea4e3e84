/*
 * Forwards each IParserGateway call to the view parser cached by ParserFactory and returns Parse's
 * result unchanged. The gateway holds no state of its own, so separate gateway instances all reach
 * the one shared parser and a logger registered through one reaches the others too.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.View.Factory;

namespace VelroLor.Grammar.View.Gateway
{
  public class ViewParserGateway : IParserGateway
  {
    public bool Parse(IParserSettings parserSettings)
    {
      return ParserFactory
        .GetViewParser()
        .Parse(parserSettings);
    }

    public void RegisterLogger(Microsoft.Build.Framework.ILogger parseLogger)
    {
      ParserFactory
        .GetViewParser()
        .RegisterLogger(parseLogger);
    }

    public void UnregisterLogger()
    {
      ParserFactory
        .GetViewParser()
        .UnregisterLogger();
    }

    public void WriteBaseClasses(IParserSettings parserSettings)
    {
      ParserFactory
        .GetViewParser()
        .WriteBaseClasses(parserSettings);
    }
  }
}
