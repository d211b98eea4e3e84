using System;
using System.Collections.Generic;
using Renravel.Common;

namespace MiriRa.Expression
{
	/// <summary>
	/// Provides a mechanism to decompose an expression into it's inner expressions.
	/// </summary>
	/// <seealso cref="MiriRa.Expression.IExpression" />
	/// <seealso cref="MiriRa.Expression.IExpressionVisitor" />
	public class ExpressionDecompositionVisitor : IExpressionVisitor
	{
		/// <summary>
		/// Gets the expressions.
		/// </summary>
		/// <value>A collection of expressions that are contained within the visited expression.</value>
		public IList<IExpression> Expressions { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionDecompositionVisitor" /> class.
		/// </summary>
		public ExpressionDecompositionVisitor()
		{
			// One list collects results across visits; a reused instance keeps adding to it, so
			// use a new visitor for each decomposition.
			Expressions = new List<IExpression>();
		}

		/// <summary>
		/// Visits the specified Binary Operator expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IBinaryOperatorExpression expression)
		{
			try
			{
				// Children are added before the node itself (post-order), so the visited root is
				// always the last entry. For example, a + b yields a, b, then a + b.
				expression.LeftExpression.Accept(this);
				expression.RightExpression.Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting binary operator expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified enumeration expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IEnumerationExpression expression)
		{
			try
			{
				// Leaf nodes have no children to visit and are recorded as they are.
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting enumeration expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified function call expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IFunctionCallExpression expression)
		{
			try
			{
				// Only this visitor checks for null; a call without arguments is still recorded.
				if ((expression != null) && (expression.Arguments != null))
				{
					foreach (var argument in expression.Arguments)
					{
						argument.Accept(this);
					}
				}
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting function call expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified identifier expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IIdentifierExpression expression)
		{
			try
			{
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting identifier expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified literal expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(ILiteralExpression expression)
		{
			try
			{
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting literal expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified parenthesized expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IParenthesizedExpression expression)
		{
			try
			{
				expression.ChildExpression.Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting parenthesized expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified unary operator expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IUnaryOperatorExpression expression)
		{
			try
			{
				expression.Expression.Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting unary operator expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified timespan expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(ITimespanExpression expression)
		{
			try
			{
				expression.Expression.Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting timespan expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified member access expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(IMemberAccessExpression expression)
		{
			try
			{
				((IExpression)expression.Owner).Accept(this);
				((IExpression)expression.Member).Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting member access expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified system enumeration expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void Visit(ISystemEnumerationExpression expression)
		{
			try
			{
				((IExpression)expression.Root).Accept(this);
				((IExpression)expression.PropertyChain).Accept(this);
				Expressions.Add(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting system enumeration expression [{0}]", expression);
				throw;
			}
		}
	}
}
