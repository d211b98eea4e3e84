/*
 * Left and right expressions joined by an operator, equatable to any IExpression, with a read-only
 * case-insensitivity flag.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    public interface IBinaryOperatorExpression : IExpression, IEquatable<IExpression>
    {
        bool IsCaseInsensitive { get; }

        IExpression LeftExpression { get; set; }

        OperatorType OperatorType { get; set; }

        IExpression RightExpression { get; set; }
    }
}
