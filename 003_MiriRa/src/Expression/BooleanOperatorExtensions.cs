/*
 * Classifies boolean comparison operators: which ones take a left operand, which take a right one,
 * and what text stands for each. The three methods are independent switches over the enum. Each
 * logs a failure through ExceptionLogger and rethrows it unchanged. IsMissing, IsNotMissing and
 * IsEmpty report a left operand but no right one. The instance-of-type pair reports a right
 * operand only when type operands are not excluded.
 */
using System;

namespace MiriRa.Expression
{
    public static class BooleanOperatorExtensions
    {
        /// <summary>
        /// Returns true for the fourteen listed operators and false for any value without a case
        /// here.
        /// </summary>
        public static bool UsesLeftOperand(this BooleanOperatorType operatorType)
        {
            try
            {
                switch (operatorType)
                {
                    case BooleanOperatorType.IsMissing:
                    case BooleanOperatorType.IsNotMissing:
                    case BooleanOperatorType.IsEmpty:
                    case BooleanOperatorType.IsEqualTo:
                    case BooleanOperatorType.IsNotEqualTo:
                    case BooleanOperatorType.IsGreaterThan:
                    case BooleanOperatorType.IsGreaterThanOrEqualTo:
                    case BooleanOperatorType.IsLessThan:
                    case BooleanOperatorType.IsLessThanOrEqualTo:
                    case BooleanOperatorType.StartsWith:
                    case BooleanOperatorType.EndsWith:
                    case BooleanOperatorType.Contains:
                    case BooleanOperatorType.IsInstanceOfType:
                    case BooleanOperatorType.IsNotInstanceOfType:
                        return true;

                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "determining whether {0} uses a left operand.", operatorType);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Only the six relational operators get punctuation symbols; every other value falls
        /// through to a text form built from its enum name.
        /// </summary>
        public static string GetSymbol(this BooleanOperatorType operatorType)
        {
            try
            {
                switch (operatorType)
                {
                    case BooleanOperatorType.IsEqualTo:
                        return "=";

                    case BooleanOperatorType.IsNotEqualTo:
                        return "!=";

                    case BooleanOperatorType.IsGreaterThan:
                        return ">";

                    case BooleanOperatorType.IsGreaterThanOrEqualTo:
                        return ">=";

                    case BooleanOperatorType.IsLessThan:
                        return "<";

                    case BooleanOperatorType.IsLessThanOrEqualTo:
                        return "<=";

                    default:
                        // Convert.ToString yields the enum member name, or the number for a value
                        // with no named member; that text goes through SplitCamelCase and is
                        // lower-cased with the current culture.
                        return Convert.ToString(operatorType).SplitCamelCase().ToLower();
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting symbol for operator {0}.", operatorType);
                throw;
            }
        }

        /// <summary>
        /// Passing excludeTypeOperands as true makes IsInstanceOfType and IsNotInstanceOfType
        /// report no right operand; with the default false they report one.
        /// </summary>
        public static bool UsesRightOperand(this BooleanOperatorType operatorType, bool excludeTypeOperands = false)
        {
            try
            {
                switch (operatorType)
                {
                    case BooleanOperatorType.IsEqualTo:
                    case BooleanOperatorType.IsNotEqualTo:
                    case BooleanOperatorType.IsGreaterThan:
                    case BooleanOperatorType.IsGreaterThanOrEqualTo:
                    case BooleanOperatorType.IsLessThan:
                    case BooleanOperatorType.IsLessThanOrEqualTo:
                    case BooleanOperatorType.StartsWith:
                    case BooleanOperatorType.EndsWith:
                    case BooleanOperatorType.Contains:
                        return true;      

                    case BooleanOperatorType.IsInstanceOfType:
                    case BooleanOperatorType.IsNotInstanceOfType:
                        return !excludeTypeOperands;

                    // IsMissing, IsNotMissing and IsEmpty land here, since they use only the left
                    // operand.
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "determining whether {0} uses a right operand.", operatorType);
                throw;
            }
        }
    }
}
