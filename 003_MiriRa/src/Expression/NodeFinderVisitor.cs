/*
 * Walks an expression tree to find the innermost node whose text range contains Offset, leaving it
 * in CurrentExpression. CurrentExpression must be null when the walk starts, because composite
 * nodes visit their children first and test their own range only while nothing has been found. As
 * a result, a matching child wins over its parent. Identifier, timespan, literal and enumeration
 * nodes test their own range without visiting anything beneath them. Every visit logs a failure
 * through ExceptionLogger and rethrows it.
 */
using ActiproSoftware.Text;
using System;

namespace MiriRa.Expression
{
    public class NodeFinderVisitor : IExpressionVisitor
    {
        public IExpression CurrentExpression
        {
            get => this.currentExpression;
            set => this.currentExpression = value;
        }

        public int Offset
        {
            get => this.offset;
            set => this.offset = value;
        }

        public void Visit(IIdentifierExpression expression)
        {
            try
            {
                this.checkNode(expression);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting identifier expression [{0}]", expression);
                throw;
            }
        }


        public void Visit(ITimespanExpression expression)
        {
            try
            {
                this.checkNode(expression);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting timespan expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // Owner is visited before Member; leaf checks overwrite CurrentExpression, so a
                // later matching leaf replaces an earlier one.
                expression.Owner.Accept(this);
                expression.Member.Accept(this);

                // The member access itself is chosen only for offsets inside its range but outside
                // every child range.
                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting member access expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                // Root goes first, then PropertyChain, with the same child-first rule as member
                // access.
                expression.Root.Accept(this);
                expression.PropertyChain.Accept(this);

                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting system enumeration expression [{0}]", expression);
                throw;
            }
        }


        public void Visit(ILiteralExpression expression)
        {
            try
            {
                this.checkNode(expression);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting literal expression [{0}]", expression);
                throw;
            }
        }


        public void Visit(IParenthesizedExpression expression)
        {
            try
            {
                // For "(a)", with a at 1–2 and the parentheses at 0–3, offset 1 selects a while
                // offset 0 selects the parenthesized expression.
                expression.ChildExpression.Accept(this);

                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting parenthesized expression [{0}]", expression);
                throw;
            }
        }


        public void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);

                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting unary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IBinaryOperatorExpression expression)
        {
            try
            {
                // Left is visited before right, and a match on either side wins over this node.
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);

                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
             catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting binary operator expression [{0}]", expression);
                throw;
            }
       }

        /// <summary>
        /// Enumeration nodes are tested as a whole; nothing beneath them is visited.
        /// </summary>
        public void Visit(IEnumerationExpression expression)
        {
            try
            {
                this.checkNode(expression);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting enumeration expression [{0}]", expression);
                throw;
            }
        }


        public void Visit(IFunctionCallExpression expression)
        {
            try
            {
                // Only the arguments are searched; an offset inside the call but outside every
                // argument selects the call itself.
                foreach (var arg in expression.Arguments)
                {
                    arg.Accept(this);
                }

                if (this.CurrentExpression == null)
                {
                    this.checkNode(expression);
                }
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "visiting function call expression [{0}]", expression);
                throw;
            }
        }

        private void checkNode(IExpression node)
        {
            // Nodes lacking either offset are skipped here, but the visits above still search
            // their children.
            if ((node.StartOffset != null) && (node.EndOffset != null))
            {
                var nodeRange = new TextRange((int)node.StartOffset, (int)node.EndOffset);

                if (nodeRange.Contains(this.Offset))
                {
                    // The assignment does not compare against an earlier match, which is why visit
                    // order decides between two matching leaves.
                    CurrentExpression = node;
                }
            }
        }

        /// <summary>
        /// Result of the search; it stays null when no node's range contains Offset.
        /// </summary>
        private IExpression currentExpression;
        private int offset;
    }
}
