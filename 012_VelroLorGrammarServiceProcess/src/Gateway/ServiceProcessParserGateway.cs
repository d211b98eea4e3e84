/*
 * Implements the parser gateway interface by forwarding parsing, logger registration and removal,
 * and base-class writing to the parser that ParserFactory caches, so a logger registered here is
 * attached to the same parser instance that Parse later uses.
 */
using Microsoft.Build.Framework;

using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.ServiceProcess.Factory;

namespace VelroLor.Grammar.ServiceProcess.Gateway
{
	public class ServiceProcessParserGateway : IParserGateway
	{
		#region Public Methods

		public bool Parse(IParserSettings parserSettings)
		{
			// The result is whatever the shared parser reports; this class adds no checks of its
			// own.
			return ParserFactory.GetServiceProcessParser().Parse(parserSettings);
		}

		public void RegisterLogger(ILogger parseLogger)
		{
			ParserFactory.GetServiceProcessParser().RegisterLogger(parseLogger);
		}

		public void UnregisterLogger()
		{
			ParserFactory.GetServiceProcessParser().UnregisterLogger();
		}

		public void WriteBaseClasses(IParserSettings parserSettings)
		{
			ParserFactory.GetServiceProcessParser().WriteBaseClasses(parserSettings);
		}

		#endregion Public Methods
	}
}
