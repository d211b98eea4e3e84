/*
 * Emits C# that builds a DateDifference from two parameter values and reads its Days, Months or
 * Years, chosen by MathOperation.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class CalendarMathMethodCallNode : global::VelroLor.Grammar.Process.Node.CalendarMathMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {

            // Both parameters are cast to AstNodeBase<SourceCodeContext> to reach GenerateSource.
            var FirstParameterValueNode = base.FirstParameterValueNode as Common.Node.AstNodeBase<SourceCodeContext>;
            var SecondParameterValueNode = base.SecondParameterValueNode as Common.Node.AstNodeBase<SourceCodeContext>;

            // Parameters are generated only inside the matching case. DifferenceInMonths with
            // start and end gives "new DateDifference( start, end ).Months", and any other
            // operation returns an empty string.
            switch (this.MathOperation)
            {
                case "DifferenceInDays":
                    return "new DateDifference( " + FirstParameterValueNode.GenerateSource(sourceCodeContext) + ", " + SecondParameterValueNode.GenerateSource(sourceCodeContext) + " ).Days";
                case "DifferenceInMonths":
                    return "new DateDifference( " + FirstParameterValueNode.GenerateSource(sourceCodeContext) + ", " + SecondParameterValueNode.GenerateSource(sourceCodeContext) + " ).Months";
                case "DifferenceInYears":
                    return "new DateDifference( " + FirstParameterValueNode.GenerateSource(sourceCodeContext) + ", " + SecondParameterValueNode.GenerateSource(sourceCodeContext) + " ).Years";
            }

            return string.Empty;
        }
    }
}
