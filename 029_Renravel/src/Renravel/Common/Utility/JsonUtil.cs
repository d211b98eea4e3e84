using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility.Logging;

namespace Renravel.Common.Utility
{
	public static class JsonUtil
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String SerializeToJson(Object content)
		{
			try
			{
				return fastJSON.JSON.ToJSON(content);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "converting object to JSON string");

				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}
	}
}
