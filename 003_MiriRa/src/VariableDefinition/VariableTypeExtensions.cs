using System;

using Renravel.Common;

namespace MiriRa.VariableDefinition
{
	public static class VariableTypeExtensions
	{
		/// <summary>
		/// Gets a flag determining if the VariableType specified is an input scope variable.
		/// </summary>
		/// <param name="variableType">The VariableType to be tested.</param>
		/// <returns></returns>
		public static bool IsInputVariable( this VariableType variableType )
		{
			try
			{
				// Both Input and InputOutput count as input. All other values give false.
				return variableType == VariableType.Input ||
					variableType == VariableType.InputOutput;
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "determining if [{0}] is an input variable", variableType );
				throw;
			}
		}
	}
}
