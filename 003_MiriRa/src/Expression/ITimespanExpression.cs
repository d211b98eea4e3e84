/*
 * Time span node that pairs an inner expression with a TimespanType unit, such as Days or Hours.
 */
#region

using System;
using ActiproSoftware.Text.Parsing;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Expression
{
    public interface ITimespanExpression : IExpression, IEquatable<IExpression>
    {
        IExpression Expression { get; set; }

        TimespanType TimespanType { get; set; }
    }
}
