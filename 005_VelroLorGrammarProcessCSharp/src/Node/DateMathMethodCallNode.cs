/*
 * Maps a date math operation name to a C# expression over the two generated parameters. An unknown
 * operation yields an empty string.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DateMathMethodCallNode : Process.Node.DateMathMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			switch ( MathOperation )
			{
				case "MinutesBetween":
					// Minutes and hours are whole totals, not TimeSpan components: 90 minutes
					// apart gives 90 minutes and 1 hour. TimeSpan.Days is already the whole days.
					return $"(int)( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} - {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).TotalMinutes";

				case "HoursBetween":
					return $"(int)( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} - {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).TotalHours";

				// Days is signed, first minus second, so an earlier first date gives a negative
				// count.
				case "DaysBetween":
					return $"( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} - {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).Days";

				// Integer division happens before Math.Abs, so a difference of -20 days gives -2
				// and then 2; unlike DaysBetween, weeks are never negative.
				case "WeeksBetween":
					return $"Math.Abs( ( {FirstParameterValueNode.GenerateSource( sourceCodeContext )} - {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).Days / 7 )";

				// Months and years are taken from a DateDifference built from both dates.
				case "MonthsBetween":
					return $"new DateDifference( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).Months";

				case "YearsBetween":
					return $"new DateDifference( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} ).Years";

				// The maximum and minimum of two dates are delegated to DateMath.
				case "MaximumOf":
					return $"DateMath.Maximum( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";

				case "MinimumOf":
					return $"DateMath.Minimum( {FirstParameterValueNode.GenerateSource( sourceCodeContext )}, {SecondParameterValueNode.GenerateSource( sourceCodeContext )} )";
			}

			return string.Empty;
		}
	}
}
