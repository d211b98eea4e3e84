/*
 * Forwards every entity-parsing call to the parser returned by ParserFactory.GetEntityParser(),
 * passing arguments and results through unchanged.
 */
using Microsoft.Build.Framework;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Entity.Factory;
using VelroLor.Grammar.Entity.Interface;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.Gateway
{
	/// <summary>
	/// Each member asks the factory for the parser again on every call. Whether RegisterLogger,
	/// Parse and Flush reach the same parser instance depends on what GetEntityParser returns.
	/// </summary>
	public class EntityParserGateway : IEntityParserGateway
	{
		public bool Parse(IParserSettings parserSettings)
		{
			return ParserFactory.GetEntityParser().Parse(parserSettings);
		}

		public void UnregisterLogger()
		{
			ParserFactory.GetEntityParser().UnregisterLogger();
		}

		public void WriteBaseClasses(IParserSettings parserSettings)
		{
			ParserFactory.GetEntityParser().WriteBaseClasses(parserSettings);
		}

		public void RegisterLogger(ILogger parseLogger)
		{
			ParserFactory.GetEntityParser().RegisterLogger(parseLogger);
		}

		public void Flush()
		{
			ParserFactory.GetEntityParser().Flush();
		}

		public EntityDefinitionNode Parse(string ilCode, IParserSettings parserSettings)
		{
			return ParserFactory.GetEntityParser().Parse(ilCode, parserSettings);
		}
	}
}
