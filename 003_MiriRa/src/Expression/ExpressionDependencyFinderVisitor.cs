/*
 * Collects, for each node of an already typed expression tree, the type definitions it depends on
 * in ReferencePaths. Leaf identifiers and enumerations add their own DataType when it lies outside
 * the global namespace and is not a list; composite nodes visit their children first and then
 * append the children's paths to their own, so the root ends up with the paths of the whole tree.
 * It reads DataType on every leaf it reaches, so ExpressionDataTypeVisitor has to run first. Paths
 * are only appended, never cleared or deduplicated, so a type used twice appears twice and
 * visiting a tree again adds its paths again.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System.Runtime.CompilerServices;

namespace MiriRa.Expression
{
	public class ExpressionDependencyFinderVisitor : IExpressionVisitor
	{
		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IBinaryOperatorExpression expression)
		{
			try
			{
				// Each operand's list is filled before it is copied, so the result holds the left
				// operand's paths followed by the right operand's.
				expression.LeftExpression.Accept(this);
				expression.RightExpression.Accept(this);

				expression.ReferencePaths.AddRange(expression.LeftExpression.ReferencePaths);
				expression.ReferencePaths.AddRange(expression.RightExpression.ReferencePaths);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of literal expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IEnumerationExpression expression)
		{
			try
			{
				// The enumeration's children are not visited; only its own type can become a
				// dependency.
				if (DetermineIfIsPathRequired(expression.DataType))
				{
					expression.ReferencePaths.Add(expression.DataType);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of enumeration expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IFunctionCallExpression expression)
		{
			try
			{
				// Each argument is visited and its paths copied right away, so the call's list
				// follows argument order; the function itself adds no path.
				foreach (IExpression argumentExpression in expression.Arguments)
				{
					argumentExpression.Accept(this);
					expression.ReferencePaths.AddRange(argumentExpression.ReferencePaths);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of function call expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IIdentifierExpression expression)
		{
			try
			{
				// A variable whose type lies in its own non-global namespace and is not a list
				// adds that type; a type in NamespaceInfo.Global or a list type adds nothing.
				if (DetermineIfIsPathRequired(expression.DataType))
				{
					expression.ReferencePaths.Add(expression.DataType);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of identifier expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(ILiteralExpression expression)
		{
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IParenthesizedExpression expression)
		{
			try
			{
				// Parentheses pass the child's paths through unchanged.
				expression.ChildExpression.Accept(this);
				expression.ReferencePaths.AddRange(expression.ChildExpression.ReferencePaths);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of parenthesized expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IUnaryOperatorExpression expression)
		{
			try
			{
				// The operator adds no type of its own; only the operand's paths count.
				expression.Expression.Accept(this);
				expression.ReferencePaths.AddRange(expression.Expression.ReferencePaths);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of unary operator expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(ITimespanExpression expression)
		{
			try
			{
				// The timespan wrapper adds no type of its own; only the inner expression's paths
				// count.
				expression.Expression.Accept(this);
				expression.ReferencePaths.AddRange(expression.Expression.ReferencePaths);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of timespan expression [{0}]", new Object[] { expression });
				throw;
			}
		}


		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IMemberAccessExpression expression)
		{
			try
			{
				// The owner contributes only when this access has no parent, its type needs a path
				// and it is an enumeration expression; an identifier owner, or any owner of a
				// nested access, adds nothing. The member is visited in every case.
				if (expression.ParentExpression == null)
				{
					if (DetermineIfIsPathRequired(expression.Owner.DataType))
					{
						if (expression.Owner is IEnumerationExpression)
						{
							expression.Owner.Accept(this);
							expression.ReferencePaths.AddRange(expression.Owner.ReferencePaths);
						}
					}
				}

				expression.Member.Accept(this);
				expression.ReferencePaths.AddRange(expression.Member.ReferencePaths);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing dependencies of member access expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(ISystemEnumerationExpression expression)
		{
		}

        /// <summary>
        /// Needs a non-null type with a non-null Namespace; on an untyped node this throws, and the
        /// calling Visit logs and rethrows.
        /// </summary>
        private static bool DetermineIfIsPathRequired(ITypeDefinition o)
        {
            return !o.Namespace.Equals(NamespaceInfo.Global) && !o.IsList();
        }
	}
}
