/*
 * Represents a named call in the expression tree. It stores the arguments as concrete Expression
 * nodes and exposes them through the interface as a new list built on each read. ToString renders
 * the name, a spaced open parenthesis, the arguments separated by commas, and a spaced close
 * parenthesis. Accept hands the node to a visitor, and logs and rethrows any failure.
 */
namespace MiriRa.Expression
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Renravel.Common;
    using MiriRa.TypeDefinition;

    public class FunctionCallExpression : MemberAccessComponent, IFunctionCallExpression
    {
        /// <summary>
        /// Backing store for both argument properties; it stays null until AstArguments is first
        /// read or assigned.
        /// </summary>
        private IList<Expression> astArguments;

        public IList<IExpression> Arguments
        {
            get
            {
                // Each read copies the backing store into a new list, so changes to the returned
                // list do not reach this node; a null store gives an empty list.
                var clonedArguments = new List<IExpression>();

                if (this.astArguments != null)
                {
                    clonedArguments.AddRange(this.astArguments);
                }

                return clonedArguments;
            }

            set
            {
                var assignedArguments = new List<IExpression>(value);
            }
        }

        public IList<Expression> AstArguments
        {
            get
            {
                // Created on first read so callers can add arguments straight to the returned
                // list.
                if (this.astArguments == null)
                {
                    this.astArguments = new List<Expression>();
                }

                return this.astArguments;
            }

            set
            {
                this.astArguments = value;
            }
        }

        public bool HasArguments
        {
            get
            {
                // Checks the field instead of AstArguments, so asking does not create the list.
                if (this.astArguments != null && this.astArguments.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public IMethodDefinition MethodDefinition { get; set; }

        public string Name { get; set; }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"processing function call expression [{this}]");
                throw;
            }
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(this.Name + "( ");

            var processingFirstArgument = true;
            // Example: Name "max" with arguments a and b gives "max( a, b )"; with no arguments it
            // gives "max(  )".
            foreach (var argument in this.Arguments)
            {
                if (processingFirstArgument)
                {
                    processingFirstArgument = false;
                    result.Append(Convert.ToString(argument));
                }
                else
                {
                    result.AppendFormat(", {0}", Convert.ToString(argument));
                }
            }

            result.Append(" )");

            return Convert.ToString(result);
        }
    }
}
