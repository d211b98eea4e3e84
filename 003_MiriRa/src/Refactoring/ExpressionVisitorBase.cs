/*
 * Walks an expression tree depth-first: each Visit overload for a composite node passes its child
 * expressions back to this same visitor through Accept. The enumeration, identifier and literal
 * overloads end the descent there. Subclasses override the overloads for the nodes they care
 * about, and call the base method when the walk should still reach that node's children. Every
 * recursing overload logs any exception with the node it was visiting and rethrows it. So one
 * failure deep in the tree is logged once at each enclosing level on its way out.
 */
using System;
using Renravel.Common;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    public abstract class ExpressionVisitorBase : IExpressionVisitor
    {
        public virtual void Visit(IBinaryOperatorExpression expression)
        {
            try
            {
                // The left operand is visited before the right one, so a subclass that records
                // what it meets sees them in that order.
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                // The bare throw keeps the original stack trace. Parent nodes wrap their own visit
                // the same way, so the caller still receives the first exception unchanged.
                throw;
            }
        }

        public virtual void Visit(IEnumerationExpression expression)
        {
            //no occurrences to analyze;
        }

        public virtual void Visit(IFunctionCallExpression expression)
        {
            try
            {
                // Arguments are visited in list order. A call with no arguments visits nothing
                // below itself.
                foreach (var argument in expression.Arguments)
                {
                    argument.Accept(this);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public virtual void Visit(IIdentifierExpression expression)
        {
            //no occurrences to analyze;
        }

        public virtual void Visit(ILiteralExpression expression)
        {
            //no occurrences to analyze;
        }

        public virtual void Visit(IParenthesizedExpression expression)
        {
            try
            {
                expression.ChildExpression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public virtual void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public virtual void Visit(ITimespanExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public virtual void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // For an access such as a.b, the owner a is visited before the member b. The
                // member goes through Accept like any other child, so a subclass sees it too.
                expression.Owner.Accept(this);
                expression.Member.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public virtual void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                expression.Root.Accept(this);
                expression.PropertyChain.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }
    }
}
