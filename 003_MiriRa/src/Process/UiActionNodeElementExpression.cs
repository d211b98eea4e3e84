/*
 * Holds a target element identifier together with an expression; both are plain settable
 * properties with no logic.
 */
using System.Diagnostics.CodeAnalysis;
using Renravel.Common.Identifiers;

namespace MiriRa.Process
{
    [SuppressMessage("Style","CA1812")]
    public class UiActionNodeElementExpression
    {
        public Identifier TargetElementId { get; set; }
        public Expression.IExpression ValueExpression { get; set; }
    }
}
