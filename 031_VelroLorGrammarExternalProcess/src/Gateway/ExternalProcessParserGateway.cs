/*
 * Exposes the external process parser through IParserGateway, where each method forwards to the
 * single parser from ParserFactory, which is created on the first call of any method.
 */
using Microsoft.Build.Framework;

using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.ExternalProcess.Factory;
using VelroLor.Grammar.ExternalProcess.Grammar;

namespace VelroLor.Grammar.ExternalProcess.Gateway
{
	public class ExternalProcessParserGateway : IParserGateway
	{
		public bool Parse(IParserSettings parserSettings)
		{
			return ParserFactory.GetExternalProcessParser().Parse(parserSettings);
		}
		/// <summary>
		/// The logger is attached to the shared parser, so it serves every gateway instance until
		/// UnregisterLogger is called.
		/// </summary>
		public void RegisterLogger(ILogger parseLogger)
		{
			ParserFactory.GetExternalProcessParser().RegisterLogger(parseLogger);
		}
		public void UnregisterLogger()
		{
			ParserFactory.GetExternalProcessParser().UnregisterLogger();
		}
		public void WriteBaseClasses(IParserSettings parserSettings)
		{
			ParserFactory.GetExternalProcessParser().WriteBaseClasses(parserSettings);
		}
	}
}
