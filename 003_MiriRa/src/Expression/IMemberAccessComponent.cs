#region

using System;
using ActiproSoftware.Text.Parsing;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Expression
{
    public interface IMemberAccessComponent : IExpression, IEquatable<IExpression>, IAstNode
    {
        /// <summary>
        ///     Denotes whether this expression has a parent component.
        /// </summary>
        bool IsChild { get; }

        /// <summary>
        ///     Denotes whether this expression is the root component of a chained member access expression. For example a variable or an entity.
        /// </summary>
        bool IsRoot { get; set; }

        /// <summary>
        ///     References the expression whose value is accessed by this member.
        /// </summary>
        IExpression ParentExpression { get; set; }

        /// <summary>
        ///     Gets the root component of the member access expression chain. For example:
        ///     {a.b.c.d} => "a"
        /// </summary>
        IExpression RootExpression { get; }
    }
}
