/*
 * Literal node that keeps the literal's value as text in StringValue.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    public interface ILiteralExpression : IExpression, IEquatable<IExpression>
    {
        string StringValue { get; set; }
    }
}
