/*
 * Serializes any object to a JSON string with fastJSON. A failure is logged through
 * ExceptionLogger and then rethrown to the caller with its stack intact.
 */
using System;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility
{
	using Exception = System.Exception;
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

				throw;
			}
		}
	}
}
