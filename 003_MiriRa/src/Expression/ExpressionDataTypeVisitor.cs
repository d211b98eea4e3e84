/*
 * Infers a data type for every node of a parsed expression tree and records type errors. Composite
 * nodes first send the visitor into their children and then derive their own DataType from the
 * children's, either directly or through ExpressionDataTypeAggregator, so types flow bottom-up.
 * Identifiers resolve against the variable collection given to SetContextData, which has to be
 * called before any tree with an identifier is visited, or ForceContextData throws. Problems do
 * not stop the walk: the node gets an InvalidTypeDefinition (or keeps a missing type) and a
 * message goes into the shared ErrorMessages list, which the caller reads after the whole tree has
 * been visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Expression
{
	public class ExpressionDataTypeVisitor : IExpressionVisitor, IVariableContextDataConsumer
	{
		/// <summary>
		/// Passed unchanged to every aggregator call; the visitor itself never reads it.
		/// </summary>
		private readonly MiriRa.BoundedContext.IOperatingContext _operatingContext;

		/// <summary>
		/// Filled across the whole visit, so messages from all nodes accumulate here in visiting
		/// order.
		/// </summary>
		private readonly List<string> _errorMessages;

		/// <summary>
		/// Stays null until SetContextData receives a non-null collection.
		/// </summary>
		private IVariableDefinitionCollection _contextData;

		public List<string> ErrorMessages
		{
			// Returns the live list, not a copy, so messages added after a caller takes it still
			// show up there.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this._errorMessages; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MiriRa.Expression.ExpressionDataTypeVisitor" /> class.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExpressionDataTypeVisitor(MiriRa.BoundedContext.IOperatingContext operatingContext)
		{
			this._operatingContext = operatingContext;
			this._errorMessages = new List<string>();
		}

		/// <summary>
		/// Sets the context data.
		/// </summary>
		/// <param name="contextData">The context data.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetContextData(IVariableDefinitionCollection contextData)
		{
			try
			{
				// A null argument is ignored and keeps whatever collection was set before, which
				// may still be none.
				if (null != contextData)
				{
					this._contextData = contextData;
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "setting context data");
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
			try
			{
				// Classification is by the first character only: "42" starts with a digit and has
				// no dot, so it is integer; "4.2" is decimal; "abc" or "-3" does not start with a
				// digit and is typed as text.
				if (Regex.Matches(expression.StringValue, "^\\d").Count > 0)
				{
					if (!expression.StringValue.Contains("."))
					{
						expression.DataType = new IntegerTypeDefinition();
					}
					else
					{
						expression.DataType = new DecimalTypeDefinition();
					}
				}
				else
				{
					expression.DataType = new TextTypeDefinition();
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of literal expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IBinaryOperatorExpression expression)
		{
			try
			{
				// Both operands are typed first because the aggregator decides the operator's
				// result from their DataType values.
				expression.LeftExpression.Accept(this);
				expression.RightExpression.Accept(this);

				ExpressionDataTypeAggregator aggregator = new ExpressionDataTypeAggregator(TypeDefinitionService.Current);
				expression.DataType = aggregator.DetermineDataTypeForOperator(expression.OperatorType, new List<IExpression>() { expression.LeftExpression, expression.RightExpression }, this._operatingContext);

				// For an invalid result only the aggregator's first message is kept, even if it
				// reported several.
				if (expression.DataType is InvalidTypeDefinition)
				{
					this._errorMessages.Add(aggregator.ErrorMessages.FirstOrDefault());
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of binary operator expression [{0}]", new Object[] { expression });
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
				// Child expressions are not visited here; the aggregator works out the type from
				// the enumeration expression as a whole.
				expression.DataType = new ExpressionDataTypeAggregator(TypeDefinitionService.Current).DetermineDataTypeForEnumeration(expression, this._operatingContext);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of enumeration expression [{0}]", new Object[] { expression });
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
				// The operand must be typed before the aggregator can check the operator against
				// it.
				expression.Expression.Accept(this);
				expression.DataType = expression.Expression.DataType;

				ExpressionDataTypeAggregator aggregator = new ExpressionDataTypeAggregator(TypeDefinitionService.Current);
				expression.DataType = aggregator.DetermineDataTypeForOperator(expression.OperatorType, new List<IExpression>() { expression.Expression }, this._operatingContext);

				if (expression.DataType is InvalidTypeDefinition)
				{
					this._errorMessages.Add(aggregator.ErrorMessages.FirstOrDefault());
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of unary operator expression [{0}]", new Object[] { expression });
				throw;
			}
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
				// Parentheses do not change the type; the child's type is passed through.
				expression.ChildExpression.Accept(this);
				expression.DataType = expression.ChildExpression.DataType;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of parenthesized expression [{0}]", new Object[] { expression });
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
				// Throws if SetContextData never received a collection, even when the identifier
				// turns out to be a member lookup that does not use it.
				this.ForceContextData();

				// A parent whose type exposes members switches to member lookup, e.g. "Name" under
				// an entity-typed parent is searched in that type's Members rather than among the
				// variables.
				if (expression.ParentExpression != null && expression.ParentExpression.DataType is ITypeMemberContainer)
				{
					// "Id" on an entity adapter type is always integer and skips the member list,
					// so it resolves even if no member of that name is declared.
					if (expression.StringValue == "Id" && expression.ParentExpression.DataType is EntityTypeDefinitionAdapter)
					{
						expression.DataType = new IntegerTypeDefinition();
					}
					else
					{
						IBasicVariableDefinition member = (expression.ParentExpression.DataType as ITypeMemberContainer).Members.FirstOrDefault(method => method.MemberName == expression.StringValue);

						// An unknown member gets the invalid type and, like an unknown variable,
						// adds an error message.
						expression.DataType = member != null ? member.DataType : new InvalidTypeDefinition();
						expression.VariableDefinition = member as IVariableDefinition;

						if (null == member)
						{
							this._errorMessages.Add(String.Format("member '{0}' is not defined on type '{1}'", expression.StringValue, Convert.ToString(expression.ParentExpression.DataType)));
						}
					}
				}
				else
				{
					// A root identifier matches any variable in the collection by name; a non-root
					// one goes through GetNonStaticVariable instead.
					IVariableDefinition member = expression.IsRoot ? this._contextData.FirstOrDefault(variable => variable.MemberName == expression.StringValue) : this._contextData.GetNonStaticVariable(expression.StringValue);

					if (null != member)
					{
						expression.VariableDefinition = member;
						expression.DataType = member.DataType;
					}
					else
					{
						// Unlike an unknown member, an unknown variable also records the message
						// on the node itself.
						expression.ErrorMessage = "'" + expression.StringValue + "' is not defined";
						this.ErrorMessages.Add(expression.ErrorMessage);

						expression.DataType = new InvalidTypeDefinition();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of identifier expression [{0}]", new Object[] { expression });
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
				// Starts invalid; a call whose Arguments is null keeps this type and adds no
				// message.
				expression.DataType = new InvalidTypeDefinition();

				if (null != expression.Arguments)
				{
					foreach(IExpression argumentExpression in expression.Arguments)
                    {
						// Arguments are typed before the method is resolved, since a dynamic-type
						// method builds its concrete method from these argument expressions.
						argumentExpression.Accept(this);
                    }

					if (expression.ParentExpression != null && expression.ParentExpression.DataType is ITypeMemberContainer)
					{
						ITypeMemberContainer typeContainer = expression.ParentExpression.DataType as ITypeMemberContainer;

						// Methods are matched by name only and the first match wins; argument
						// count and types are not compared here.
						IMethodDefinition globalFunction = typeContainer.Methods.FirstOrDefault(method => method.MemberName == expression.Name);
						expression.MethodDefinition = typeContainer.Methods.FirstOrDefault(method => method.MemberName == expression.Name);

						if (null != globalFunction)
						{
							// A dynamic-type method is replaced by a concrete method built from
							// the arguments, and the call takes that method's type.
							if (expression.MethodDefinition is DynamicTypeMethodDefinition)
							{
								DynamicTypeMethodDefinition typeDynamicFunction = expression.MethodDefinition as DynamicTypeMethodDefinition;
								expression.MethodDefinition = typeDynamicFunction.CreateTypedMethod(expression.Arguments);
								expression.DataType = expression.MethodDefinition.DataType;
							}
							else if (expression.MethodDefinition is DynamicArgumentsMethodDefinition)
							{
								// A dynamic-arguments method is replaced by the typed method it
								// creates without being given the arguments.
								DynamicArgumentsMethodDefinition dynamicFunctionDefinition = expression.MethodDefinition as DynamicArgumentsMethodDefinition;
								expression.MethodDefinition = dynamicFunctionDefinition.CreateDynamicArgumentTypedMethod();
								expression.DataType = expression.MethodDefinition.DataType;
							}
							else if (null != expression.MethodDefinition)
							{
								expression.DataType = expression.MethodDefinition.DataType;
							}							
						}
						else
						{
							// The call keeps the invalid type set at the start.
							this._errorMessages.Add(String.Format("function '{0}' is not defined on type '{1}'", expression.Name, Convert.ToString(typeContainer)));
						}
					}
					else
					{
                        // A call without a member-container parent is treated as a global function
                        // looked up by name.
                        expression.DataType = new ExpressionDataTypeAggregator(TypeDefinitionService.Current).DetermineDataTypeForFunction(expression.Name);

                        // Only a null result counts as undefined here; any type the aggregator
                        // returns, including an invalid one, is kept without a message.
                        if (null == expression.DataType)
						{
							this._errorMessages.Add(String.Format("function '{0}' is not defined", expression.Name));
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of function call expression [{0}]", new Object[] { expression });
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
				expression.Expression.Accept(this);
				// The result is a timespan whatever the inner expression's type; the inner
				// expression is visited only so that it gets its own type and errors.
				expression.DataType = new TimespanTypeDefinition();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of timespan expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Visit(IMemberAccessExpression expression)
		{
			try
			{
				// The owner is typed before the member; identifier and function-call members read
				// their ParentExpression's DataType, which has to be set already when that parent
				// is the owner.
				expression.Owner.Accept(this);
				expression.Member.Accept(this);
				// The whole access takes the member's type, e.g. a text member of an entity yields
				// text.
				expression.DataType = expression.Member.DataType;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of member access expression [{0}]", new Object[] { expression });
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
			try
			{
				// Root is typed before the property chain, and the expression takes the chain's
				// type.
				expression.Root.Accept(this);
				expression.PropertyChain.Accept(this);

				expression.DataType = expression.PropertyChain.DataType;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining data type of system enumeration expression [{0}]", new Object[] { expression });
				throw;
			}
		}

		/// <summary>
		/// Forces the context data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ForceContextData()
		{
			// Guards identifier resolution, which dereferences the collection.
			if (null == this._contextData)
			{
				throw new InvalidOperationException("Variable definition collection cannot be null.");
			}
		}
	}
}
