/*
 * Folds every part of an expression tree that can run locally into a constant, leaving only nodes
 * tied to lambda parameters. A Nominator walks the tree once and collects candidate nodes. A
 * SubtreeEvaluator then walks it again and replaces the highest candidate in each branch with its
 * computed value. When running a node throws, a few conversion and "Id" member cases get fixed
 * fallback constants, and anything else is rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace VelroLor.Data
{
    public static class CustomExpressionEvaluator
    {
        public static Expression PartialEval(Expression expression, Func<Expression, bool> fnCanBeEvaluated)
        {
            return new SubtreeEvaluator(new Nominator(fnCanBeEvaluated).Nominate(expression)).Eval(expression);
        }

        public static Expression PartialEval(Expression expression)
        {
            return PartialEval(expression, CanBeEvaluatedLocally);
        }

        /// <summary>
        /// Only parameter nodes block evaluation, so in x =&gt; x.Age &gt; a + 1 with a captured a,
        /// "a + 1" becomes a constant while x.Age stays.
        /// </summary>
        private static bool CanBeEvaluatedLocally(Expression expression)
        {
            return expression.NodeType != ExpressionType.Parameter;
        }

        private class SubtreeEvaluator : ExpressionVisitor
        {
            private readonly HashSet<Expression> candidates;

            internal SubtreeEvaluator(HashSet<Expression> candidates)
            {
                this.candidates = candidates;
            }

            internal Expression Eval(Expression exp)
            {
                return Visit(exp);
            }

            public override Expression Visit(Expression exp)
            {
                if (exp == null)
                {
                    return null;
                }
                // A candidate is replaced whole without visiting its children, so only the top
                // candidate of each subtree is computed.
                return candidates.Contains(exp) ? Evaluate(exp) : base.Visit(exp);
            }

            private Expression Evaluate(Expression e)
            {
                // Constants are already values, so they skip the compile step.
                if (e.NodeType == ExpressionType.Constant)
                {
                    return e;
                }

                // Compiling sits outside the try, so compile errors propagate as they are and only
                // failures while running reach the fallbacks below.
                var lambda = Expression.Lambda(e).Compile();
                try
                {
                    // The constant keeps the node's static type, so the parent node still
                    // type-checks after the swap.
                    return Expression.Constant(lambda.DynamicInvoke(null), e.Type);
                }
                catch (Exception ex)
                {
                    if (e.NodeType == ExpressionType.Convert)
                    {
                        var operand = e as UnaryExpression;

                        if (operand != null && operand.Method == null)
                        {
                            // A failed conversion with no conversion method becomes int.MinValue
                            // typed as int?.
                            return Expression.Constant(int.MinValue, typeof(int?));
                        }

                        // Conversions whose method's string form contains one of these markers
                        // fall back to the MinValue of the matching type.
                        if (operand != null && operand.Method.ToString().Contains(".NullableDecimal"))
                        {
                            return Expression.Constant(decimal.MinValue, typeof(decimal));
                        }

                        if (operand != null && operand.Method.ToString().Contains(".NullableInteger"))
                        {
                            return Expression.Constant(int.MinValue, typeof(int));
                        }

                        if (operand != null && operand.Method.ToString().Contains(".NullableDate"))
                        {
                            return Expression.Constant(DateTime.MinValue, typeof(DateTime));
                        }
                    }
                    else if (e.NodeType == ExpressionType.MemberAccess)
                    {
                        var operand = e as MemberExpression;
                        // A failed access to a member named "Id" becomes the integer 0.
                        if (operand != null && operand.Member.Name == "Id")
                        {
                            return Expression.Constant(0, typeof(int));
                        }
                    }

                    // Any other failure is wrapped, with the original exception kept as the inner
                    // one.
                    throw new ApplicationException("Evaluation failed.", ex);
                }
            }
        }

        private class Nominator : ExpressionVisitor
        {
            private readonly Func<Expression, bool> fnCanBeEvaluated;
            private HashSet<Expression> candidates;
            private bool cannotBeEvaluated;

            internal Nominator(Func<Expression, bool> fnCanBeEvaluated)
            {
                this.fnCanBeEvaluated = fnCanBeEvaluated;
            }

            internal HashSet<Expression> Nominate(Expression expression)
            {
                // A new set for each call, so results of earlier calls are not mixed in.
                candidates = new HashSet<Expression>();
                Visit(expression);
                return candidates;
            }

            public override Expression Visit(Expression expression)
            {
                if (expression != null)
                {
                    // The parent's flag is saved and cleared, so each subtree is judged only by
                    // its own descendants.
                    bool saveCannotBeEvaluated = cannotBeEvaluated;
                    cannotBeEvaluated = false;
                    base.Visit(expression);
                    // Children are visited first, so a node becomes a candidate only if none of
                    // its descendants was blocked and it passes the predicate itself.
                    if (!cannotBeEvaluated)
                    {
                        if (fnCanBeEvaluated(expression))
                        {
                            candidates.Add(expression);
                        }
                        else
                        {
                            cannotBeEvaluated = true;
                        }
                    }

                    // Merging back the saved flag means a blocked earlier sibling still stops the
                    // shared parent from being nominated.
                    cannotBeEvaluated |= saveCannotBeEvaluated;
                }

                return expression;
            }
        }
    }
}
