using System;

namespace EvneVex.Utility
{
    public static class MathUtilities
    {
        /// <summary>
        /// Compare floats. Useful because == is useless.
        /// </summary>
        public static bool AlmostEquals(this float value1, float value2, int digitsOfPrecision)
        {
            // Widening float to double is exact, so this matches comparing the float values at the
            // same tolerance.
            return AlmostEquals((double)value1, (double)value2, digitsOfPrecision);
        }

        /// <summary>
        /// Compare floats. Useful because == is useless.
        /// </summary>
        public static bool AlmostEquals(this float value1, float value2, float absolutePrecision)
        {
            return AlmostEquals((double)value1, (double)value2, (double)absolutePrecision);
        }

        /// <summary>
        /// Compare doubles. Useful because == is useless.
        /// </summary>
        public static bool AlmostEquals(this double value1, double value2, int digitsOfPrecision)
        {
            // digitsOfPrecision 3 gives a tolerance of 0.001, and the bound is inclusive.
            // Math.Pow(0.1, n) is itself rounded, so a difference right at the tolerance may
            // compare either way.
            double absolutePrecision = Math.Pow(0.1, digitsOfPrecision);

            return (Math.Abs(value1 - value2) <= absolutePrecision);
        }

        /// <summary>
        /// Compare doubles. Useful because == is useless.
        /// </summary>
        public static bool AlmostEquals(this double value1, double value2, double absolutePrecision)
        {
            // A NaN operand always gives false, even when both values are NaN.
            return (Math.Abs(value1 - value2) <= absolutePrecision);
        }
    }
}
