/*
 * Unary operator node that holds one operand Expression and the OperatorType applied to it, for
 * example Negation.
 */
#region

using System;
using ActiproSoftware.Text.Parsing;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Expression
{
    public interface IUnaryOperatorExpression : IExpression, IEquatable<IExpression>
    {
        IExpression Expression { get; set; }

        OperatorType OperatorType { get; set; }
    }
}
