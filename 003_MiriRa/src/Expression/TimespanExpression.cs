/*
 * Node that pairs an expression with a timespan unit and renders as the expression text, a space,
 * then the unit.
 */
namespace MiriRa.Expression
{
    using System;

    using Renravel.Common;

    public class TimespanExpression : Expression, ITimespanExpression
    {
        public TimespanExpression()
        {
        }

        public Expression AstExpression { get; set; }

        public IExpression Expression
        {
            get
            {
                return this.AstExpression;
            }

            set
            {
                // The cast requires the assigned value to derive from Expression; otherwise it
                // throws InvalidCastException.
                this.AstExpression = (Expression)value;
            }
        }

        public TimespanType TimespanType { get; set; }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"processing timespan expression [{this}]");
                throw;
            }
        }

        public override string ToString()
        {
            // Both parts go through Convert.ToString, so a null expression leaves only a leading
            // space before the unit's text.
            return Convert.ToString(this.Expression) + " " + Convert.ToString(this.TimespanType);
        }
    }
}
