/*
 * Parenthesized node that wraps a single inner expression, ChildExpression.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    public interface IParenthesizedExpression : IExpression, IEquatable<IExpression>
    {
        IExpression ChildExpression { get; set; }
    }
}
