/*
 * Serializable enum of operators: arithmetic, negation, comparisons and the string tests
 * starts-with, ends-with and contains.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    [Serializable]
    public enum OperatorType
    {
        /// <summary>
        /// None is set to zero explicitly, so a default-initialized value reads as no operator. The
        /// other members count up from 1 in declaration order, so reordering them changes their
        /// integer values.
        /// </summary>
        None = 0,
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Negation,
        Equality,
        /// <summary>
        /// Each comparison and string test is followed directly by its Optional variant.
        /// </summary>
        OptionalEquality,
        Inequality,
        OptionalInequality,
        LessThan,
        OptionalLessThan,
        LessThanOrEqualTo,
        OptionalLessThanOrEqualTo,
        GreaterThan,
        OptionalGreaterThan,
        GreaterThanOrEqualTo,
        OptionalGreaterThanOrEqualTo,
        StartsWith,
        OptionalStartsWith,
        EndsWith,
        OptionalEndsWith,
        Contains,
        OptionalContains
    }
}
