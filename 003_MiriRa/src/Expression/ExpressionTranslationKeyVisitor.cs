/*
 * Walks an expression tree and collects the property-chain text of every system enumeration
 * expression whose type is TranslationKeys into a set. Composite nodes (binary, function call,
 * parenthesized, unary, timespan) recurse into their children through Accept, while identifier,
 * literal, enumeration and member access nodes add nothing. Each Visit that can fail logs the node
 * and rethrows, so one fault deep in the tree is logged again at every enclosing level on the way
 * up.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;

namespace MiriRa.Expression
{
    /// <summary>
    /// A visitor which collects the translation keys used in an expression.
    /// </summary>
    public class ExpressionTranslationKeyVisitor : IExpressionVisitor
    {
        /// <summary>
        /// A set, so a key used several times in one expression is stored once; it is never
        /// cleared, so a reused visitor keeps keys from earlier trees.
        /// </summary>
        private readonly HashSet<string> translationKeys;

        /// <summary>
        /// Gets a list of all the translation keys found during parsing.
        /// </summary>
        public HashSet<string> TranslationKeys => translationKeys;

        /// <summary>
        /// Instantiates a new instance of the MiriRa.Expression.ExpressionTranslationKeyVisitor.
        /// </summary>
        public ExpressionTranslationKeyVisitor() { translationKeys = new HashSet<string>(); }

        public void Visit(IBinaryOperatorExpression expression)
        {
            try
            {
                // Neither operand is null-checked, so a missing side throws and is logged here.
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting binary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IEnumerationExpression expression) { }

        public void Visit(IFunctionCallExpression expression)
        {
            try
            {
                // A null call or a null argument list counts as having no arguments, but a null
                // entry inside the list still throws.
                if (expression?.Arguments != null)
                    foreach (IExpression argument in expression.Arguments)
                        argument.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting function call expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IIdentifierExpression expression) { }

        public void Visit(ILiteralExpression expression) { }

        public void Visit(IParenthesizedExpression expression)
        {
            try
            {
                expression.ChildExpression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting parenthesized expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting unary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ITimespanExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting timespan expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Member access chains are not walked here, so keys are read only from a system
        /// enumeration's own chain.
        /// </summary>
        public void Visit(IMemberAccessExpression expression) { }

        public void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                // For a chain that is an EnumerationExpression with name "A" and value "B",
                // ToString yields the key "A:B".
                if (expression.EnumerationType == SystemEnumerationType.TranslationKeys)
                    TranslationKeys.Add(Convert.ToString(expression.PropertyChain));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting system enumeration expression [{0}]", expression);
                throw;
            }
        }
    }
}
