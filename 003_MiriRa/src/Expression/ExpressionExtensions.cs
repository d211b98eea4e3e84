/*
 * Treats an expression as empty when it is null or its string conversion is null, empty or
 * whitespace, logging and rethrowing any failure.
 */
namespace MiriRa.Expression
{
	using System;
	using Renravel.Common;

	public static class ExpressionExtensions
	{
		public static bool IsNullOrEmpty(this IExpression sourceExpression)
		{
			try
			{
				return (sourceExpression == null
						|| String.IsNullOrWhiteSpace(Convert.ToString(sourceExpression)));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "checking if [{0}] is null or empty", sourceExpression);
				throw;
			}
		}
	}
}
