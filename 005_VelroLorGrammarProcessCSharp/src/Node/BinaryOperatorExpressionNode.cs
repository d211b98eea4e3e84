/*
 * Turns a binary operator node into a C# expression string, choosing the form by
 * BinaryOperatorType. Date operators become a method call on the left operand's source. Decimal
 * and all other operators become infix text built from both operands and a symbol from
 * PerformOperatorReplacements. Each branch renders the left operand first and then the right, both
 * through their own GenerateSource with the same context.
 */
namespace VelroLor.Grammar.Process.CSharp.Node {
    using System;
    using global::VelroLor.Grammar.Process.Node;

    public class BinaryOperatorExpressionNode : Process.Node.BinaryOperatorExpressionNode {

        public override string GenerateSource(SourceCodeContext sourceCodeContext) {

            // Each date operator maps to one Add method. Every Subtract variant reuses the
            // matching Add method and puts a minus sign in front of the right operand's text, so
            // left "d" and right "3" with SubtractDays give "d.AddDays( -3 )".
            if (BinaryOperatorType == "date_binary_operator") {

                switch (BinaryOperator) {
                    case "AddYears":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddYears( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractYears":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddYears( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddMonths":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMonths( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractMonths":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMonths( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddDays":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddDays( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractDays":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddDays( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddHours":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddHours( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractHours":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddHours( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddMinutes":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMinutes( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractMinutes":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMinutes( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddSeconds":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddSeconds( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractSeconds":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddSeconds( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "AddMilliseconds":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMilliseconds( " + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    case "SubtractMilliseconds":
                        return LeftOperand.GenerateSource(sourceCodeContext) + ".AddMilliseconds( -" + RightOperand.GenerateSource(sourceCodeContext) + " )";
                    // An unrecognized date operator name stops generation with an
                    // ApplicationException that names the operator.
                    default:
                        throw new ApplicationException("Unknown Date Operator: " + BinaryOperator);
                }
            } else if (BinaryOperatorType == "decimal_binary_operator") {
                // The left operand is preceded by a multiplication by 1.0M, which makes the
                // expression decimal. For example, a Divided by b is emitted as "1.0M * a / b".
                return "1.0M * " + LeftOperand.GenerateSource(sourceCodeContext) + " " + PerformOperatorReplacements(BinaryOperator) + " " + RightOperand.GenerateSource(sourceCodeContext);
            } else {
                // Plain infix text: left "x", operator "Increased" and right "5" give "x + 5". The
                // decimal branch above differs only by its "1.0M * " prefix.
                return LeftOperand.GenerateSource(sourceCodeContext) + " " + PerformOperatorReplacements(BinaryOperator) + " " + RightOperand.GenerateSource(sourceCodeContext);
            }
        }

        /// <summary>
        /// Maps an operator name to a C# symbol by substring match. Names are tested in the order
        /// Increased, Decreased, Multiplied, Divided, so the first keyword found in the name
        /// decides the symbol.
        /// </summary>
        public string PerformOperatorReplacements(string ilOperator)
        {
            if (ilOperator.Contains("Increased")) { return "+"; }
            else if (ilOperator.Contains("Decreased")) { return "-"; }
            else if (ilOperator.Contains("Multiplied")) { return "*"; }
            else if (ilOperator.Contains("Divided")) { return "/"; }
            else { return "unknown"; }
        }
    }
}
