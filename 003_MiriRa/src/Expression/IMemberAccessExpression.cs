#region

using System;

#endregion

namespace MiriRa.Expression
{
    /// <summary>
    /// Pairs the root owner of a chain such as a.b.c with the members reached from it.
    /// </summary>
    public interface IMemberAccessExpression : IExpression, IEquatable<IExpression>
    {
        /// <summary>
        ///     An expression hierarchy which describes the sub-members (or invocations) and such on the root owner component.
        /// </summary>
        IMemberAccessComponent Member { get; set; }

        /// <summary>
        ///     The owner component of the multi-level member access expression. The root component.
        /// </summary>
        IMemberAccessComponent Owner { get; set; }

        /// <summary>
        ///     The containing expression that gives context to this member access expression. For example the "{X = a.b.c}" XML attribute expression.
        /// </summary>
        IExpression ParentExpression { get; set; }
    }
}
