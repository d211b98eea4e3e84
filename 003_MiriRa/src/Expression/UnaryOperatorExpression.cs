/*
 * Node that applies a prefix operator to a single operand, which is kept as a concrete Expression.
 * Its text form is the operator directly followed by the operand, with no space between them.
 */
namespace MiriRa.Expression
{
    using System;

    using Renravel.Common;

    public class UnaryOperatorExpression : Expression, IUnaryOperatorExpression
    {
        public Expression AstExpression { get; set; }

        public IExpression Expression
        {
            get
            {
                return this.AstExpression;
            }

            set
            {
                // The cast requires the operand to derive from Expression; otherwise it throws
                // InvalidCastException.
                this.AstExpression = (Expression)value;
            }
        }

        public OperatorType OperatorType { get; set; }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"processing unary operator expression [{this}]");
                throw;
            }
        }

        public override string ToString()
        {
            return this.RetrieveNodeOperatorType() + Convert.ToString(this.Expression);
        }

        /// <summary>
        /// Only Negation maps to a symbol, so negating x prints "-x"; any other operator prints its
        /// Convert.ToString text in front of the operand.
        /// </summary>
        private string RetrieveNodeOperatorType()
        {
            if (this.OperatorType == OperatorType.Negation)
            {
                return "-";
            }

            return Convert.ToString(this.OperatorType);
        }
    }
}
