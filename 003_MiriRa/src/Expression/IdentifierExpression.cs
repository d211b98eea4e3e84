/*
 * Leaf node for a name in an expression; it holds the raw text and, once set, the variable
 * definition the name refers to, and its text form is the name alone.
 */
namespace MiriRa.Expression
{
    using System;

    using Renravel.Common;
    using MiriRa.TypeDefinition;

    public class IdentifierExpression : MemberAccessComponent, IIdentifierExpression
    {
        public string StringValue { get; set; }

        public IVariableDefinition VariableDefinition { get; set; }

        public IdentifierExpression(string value)
            : this()
        {
            this.StringValue = value;
        }

        public IdentifierExpression()
        {
        }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The message embeds this node's text, so the log shows which name failed before
                // the exception is rethrown unchanged.
                ExceptionLogger.LogException(exception, $"processing identifier expression [{this}]");
                throw;
            }
        }

        public override string ToString()
        {
            return this.StringValue;
        }
    }
}
