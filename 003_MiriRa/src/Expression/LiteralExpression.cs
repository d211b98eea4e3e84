/*
 * Leaf node for a literal written in an expression, stored as text, with the fixed node Id 5007.
 */
namespace MiriRa.Expression
{
    using System;

    using Renravel.Common;

    public class LiteralExpression : Expression, ILiteralExpression
    {
        private string stringValue;

        public override int Id => 5007;

        public string StringValue
        {
            get
            {
                return this.stringValue;
            }

            set
            {
                this.stringValue = value;

                // A value that begins with a decimal point gets a leading zero, so ".5" is stored
                // and printed as "0.5"; any other value is kept as given.
                if (this.stringValue.StartsWith("."))
                {
                    this.stringValue = "0" + this.stringValue;
                }
            }
        }

        public LiteralExpression()
        {
        }

        public LiteralExpression(string value)
            : this()
        {
            // Assigns through the property so constructed literals get the same leading-zero
            // handling.
            this.StringValue = value;
        }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "processing literal expression [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            return this.StringValue;
        }
    }
}
