/*
 * Maps a date method name to a C# expression, using the first and second parameter sources where
 * needed. An unknown name yields the text "Date.UnknownMethod" rather than throwing.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DateMethodCallNode : Process.Node.DateMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			switch ( MethodName )
			{
				case "Today":
					// Taking the date part drops the time part, independent of the current culture.
					return $"DateTime.Now.Date";

				case "Now":
					return $"DateTime.Now";

				case "SystemDate":
					return "SystemDate.DateWithoutTime";

				// Day, Month and Year are emitted as a call named after the method on the
				// parameter, for example "d.Month()".
				case "Day":
				case "Month":
				case "Year":
					return $"{FirstParameterValueNode.GenerateSource( sourceCodeContext )}.{MethodName}()";

				// The day count is Jan 1 of the next year minus Jan 1 of the given year: 2024
				// gives 366. The parameter source is inserted twice.
				case "NumberOfDaysInYear":
					var parameterName = FirstParameterValueNode.GenerateSource( sourceCodeContext );

					return $"(  new DateTime( {parameterName} + 1, 1, 1 ) - new DateTime( {parameterName}, 1, 1 ) ).Days";

				case "NumberOfDaysInMonth":
					return $"DateTime.DaysInMonth( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";

				// "dddd" formats the full weekday name in the culture of the running code.
				case "DayOfWeek":
					return $"{FirstParameterValueNode.GenerateSource( sourceCodeContext )}.ToString( \"dddd\" )";

				default:
					return "Date.UnknownMethod";
			}
		}
	}
}
