/*
 * Walks a parsed expression tree and collects its errors as RenravelParseError entries with text
 * ranges. Each Visit records a message already set on the node, then recurses into the node's
 * child expressions through Accept. Two checks also write new messages onto nodes: a time span
 * whose inner expression is not an integer, and a function call whose arguments disagree in type
 * or count with its bound method definition. Every Visit logs and rethrows any exception, so one
 * failure aborts the whole walk while ParseErrors keeps what was gathered before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
    public class ParseErrorVisitor : IExpressionVisitor
    {
        /// <summary>
        /// Accumulates across every Visit call on this instance and is not cleared here, so reusing
        /// one visitor on a second tree mixes both trees' errors.
        /// </summary>
        public List<RenravelParseError> ParseErrors { get; set; }

        public ParseErrorVisitor()
        {
            ParseErrors = new List<RenravelParseError>();
        }

        public void Visit(IBinaryOperatorExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // The left operand is visited before the right, so its errors are listed first.
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting binary operator expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Enumeration, literal and identifier nodes are leaves here: only their own message is
        /// checked and nothing is recursed into.
        /// </summary>
        public void Visit(IEnumerationExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting enumeration expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ITimespanExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // A new IntegerTypeDefinition is built only to compare against. This check
                // overwrites any message the node already had, and that older message was reported
                // just above, so such a node yields two errors.
                if (!expression.Expression.DataType.Equals(new IntegerTypeDefinition()))
                {
                    expression.ErrorMessage = "Time spans may only use whole numbers";
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // The inner expression is still visited after a type error, so its own problems
                // are also reported.
                expression.Expression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting timespan expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IMemberAccessExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // Owner is visited before Member, so owner errors come first.
                expression.Owner.Accept(this);
                expression.Member.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting member access expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // Root is visited before PropertyChain.
                expression.Root.Accept(this);
                expression.PropertyChain.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting system enumeration expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                expression.Expression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting unary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ILiteralExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting literal expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IIdentifierExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting identifier expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IParenthesizedExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                expression.ChildExpression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting parenthesized expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IFunctionCallExpression expression)
        {
            try
            {
                if (!string.IsNullOrEmpty(expression.ErrorMessage))
                {
                    ParseErrors.Add(GetFormattedError(expression));
                }

                // Arguments are visited first, so their existing messages are reported before the
                // type checks below, which then skip those arguments.
                foreach (IExpression expressionArgument in expression.Arguments)
                {
                    expressionArgument.Accept(this);
                }

                // Without a bound method definition, no type or count checks run; only messages
                // already on the node and its arguments are reported.
                if (expression.MethodDefinition != null)
                {
                    bool typeMismatch = false;

                    if (expression.MethodDefinition.Arguments.Any())
                    {
                        // Compares pairwise only up to the shorter list. For example, 3 arguments
                        // against a 2-argument definition checks indices 0 and 1, and the count
                        // check below catches the surplus.
                        for (int i = 0; i < expression.Arguments.Count && i < expression.MethodDefinition.Arguments.Count; i++)
                        {
                            IExpression argument = expression.Arguments[i];
                            
                            // An argument that already carries a message is skipped, so it is not
                            // given a second type error on top of the first.
                            if (!argument.ErrorMessage.IsNullOrEmpty()) continue;

                            IArgumentDefinition definition = expression.MethodDefinition.Arguments[i];

                            // Equals decides the match; on a mismatch the argument's message
                            // becomes the expected type's FriendlyName followed by "expected.".
                            if (!definition.DataType.Equals(argument.DataType))
                            {
                                argument.ErrorMessage = definition.DataType.FriendlyName + " expected.";
                                ParseErrors.Add(GetFormattedError(argument));
                                typeMismatch = true;
                            }
                        }
                    }


                    // The count error is raised only when the call has no message and every
                    // compared argument matched. For example, f(1) against a 2-argument definition
                    // whose first argument type matches reports the count error, while any type
                    // mismatch suppresses it.
                    if (expression.ErrorMessage.IsNullOrEmpty() && 
                        !typeMismatch && 
                        expression.Arguments.Count != expression.MethodDefinition.Arguments.Count)
                    {

                        expression.ErrorMessage = "Incorrect number of arguments provided.";
                        ParseErrors.Add(GetFormattedError(expression));
                    }


                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting function call expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Builds the error from the node's current ErrorMessage, so a caller must set the message
        /// before calling. A range is attached only when both offsets exist, with both positions on
        /// row 0 and the offsets used as character indexes.
        /// </summary>
        private RenravelParseError GetFormattedError(IExpression o)
        {
            RenravelParseError error = new RenravelParseError{Description = o.ErrorMessage};

            if (o.StartOffset != null)
            {
                if (o.EndOffset != null)
                {
                    TextPositionRange range = new TextPositionRange(new TextPosition(0, o.StartOffset.Value), new TextPosition(0, o.EndOffset.Value));

                    error.PositionRange = range;
                }
            }

            return error;
        }
    }
}
