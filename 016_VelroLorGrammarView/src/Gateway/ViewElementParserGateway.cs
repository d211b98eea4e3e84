/*
 * Exposes the view element parser through IParserGateway by forwarding each call to the instance
 * cached in ParserFactory. Every method fetches that same shared object, so a logger passed to
 * RegisterLogger goes to the parser that later Parse and WriteBaseClasses calls use.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.View.Factory;

namespace VelroLor.Grammar.View.Gateway
{
  public class ViewElementParserGateway : IParserGateway
  {
    public bool Parse(IParserSettings parserSettings)
    {
      return ParserFactory
        .GetViewElementParser()
        .Parse(parserSettings);
    }

    public void RegisterLogger(Microsoft.Build.Framework.ILogger parseLogger)
    {
      ParserFactory
        .GetViewElementParser()
        .RegisterLogger(parseLogger);
    }

    public void UnregisterLogger()
    {
      ParserFactory
        .GetViewElementParser()
        .UnregisterLogger();
    }

    public void WriteBaseClasses(IParserSettings parserSettings)
    {
      ParserFactory
        .GetViewElementParser()
        .WriteBaseClasses(parserSettings);
    }
  }
}
