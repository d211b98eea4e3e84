/*
 * Node for a parenthesized sub-expression with the fixed Id 5008; it holds one child as a concrete
 * Expression and renders it as "( child )" with inner spaces.
 */
namespace MiriRa.Expression
{
    using System;

    using Renravel.Common;

    public class ParenthesizedExpression : Expression, IParenthesizedExpression
    {
        public override int Id => 5008;

        public Expression AstChildExpression { get; set; }

        public IExpression ChildExpression
        {
            get
            {
                return this.AstChildExpression;
            }

            set
            {
                // The cast means any assigned child must derive from Expression; other IExpression
                // implementations throw InvalidCastException.
                this.AstChildExpression = (Expression)value;
            }
        }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"processing parenthesized expression [{this}]");
                throw;
            }
        }

        public override string ToString()
        {
            // A null child renders as "(  )" because Convert.ToString returns an empty string for
            // null.
            return "( " + Convert.ToString(this.ChildExpression) + " )";
        }
    }
}
