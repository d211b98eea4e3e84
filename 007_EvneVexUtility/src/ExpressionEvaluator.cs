/*
 * Checks a space- or comma-separated list of symbols against a set of true symbols. It succeeds
 * only if every listed symbol is present, comparing ordinally and ignoring case.
 */
using System;

namespace EvneVex.Utility
{
    public static class ExpressionEvaluator
    {
        public static bool Evaluate(string expression, string[] trueSymbols)
        {
            if (string.IsNullOrEmpty(expression))
            {
                // A null or empty expression has no conditions, so it holds.
                return true;
            }

            if (trueSymbols == null || trueSymbols.Length == 0)
            {
                // This is checked before splitting, so even an expression made only of separators
                // returns false when there are no true symbols.
                return false;
            }

            // For example, "A, b" splits into A and b; with true symbols {"a", "B"} both match and
            // the result is true.
            string[] tokens = expression.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string token in tokens)
            {
                // If we failed a single conditional, just bail out.
                if (!EvaluateValue(token, trueSymbols))
                {
                    return false;
                }
            }

            // We made it through all the conditionals without a failure!
            return true;
        }

        private static bool EvaluateValue(string value, string[] trueSymbols)
        {
            foreach (var trueSymbol in trueSymbols)
            {
                if (string.Compare(trueSymbol, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
