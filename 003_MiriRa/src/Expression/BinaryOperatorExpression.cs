using System;
using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
	/// <summary>
	/// Represents a binary operator expression.
	/// </summary>
	public class BinaryOperatorExpression : Expression, IBinaryOperatorExpression
	{
		private Expression _astLeftExpression;
		private Expression _astRightExpression;
		private OperatorType _operatorType;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id
		{
			get
			{
				return AstNodeId.BINARY_OPERATOR_EXPRESSION;
			}
		}

		/// <summary>
		/// Gets and sets the left IExpression.
		/// </summary>
		public Expression AstLeftExpression
		{
			get 
			{
				return _astLeftExpression;
			}

			set 
			{
				_astLeftExpression = value;
			}
		}

		/// <summary>
		/// Gets and sets the right IExpression.
		/// </summary>
		public Expression AstRightExpression
		{
			get 
			{
				return _astRightExpression;
			}

			set 
			{
				_astRightExpression = value;
			}
		}

		/// <summary>
		/// Gets and sets the left IExpression.
		/// </summary>
		public IExpression LeftExpression
		{
			get 
			{
				return AstLeftExpression;
			}

			set 
			{
				// The cast throws for IExpression implementations that do not derive from
				// Expression.
				AstLeftExpression = (Expression)value;
			}
		}

		/// <summary>
		/// Gets and sets the operator type.
		/// </summary>
		public OperatorType OperatorType
		{
			get
			{
				return _operatorType;
			}
			set 
			{
				_operatorType = value;
			}
		}

		/// <summary>
		/// Gets and sets the right IExpression.
		/// </summary>
		public IExpression RightExpression
		{
			get 
			{
				return AstRightExpression;
			}

			set 
			{
				AstRightExpression = (Expression)value;
			}
		}

		/// <summary>
		/// Determines whether or not the binary operator expression is case insensitive.
		/// </summary>
		public bool IsCaseInsensitive
		{
			get
			{
				// The comparison depends on TextTypeDefinition equality matching a freshly created
				// instance.
				TextTypeDefinition textTypeDefinition = new TextTypeDefinition();
				// LeftExpression or its DataType being null throws here; only the left operand's
				// type decides the result.
				if ((LeftExpression.DataType.Equals(textTypeDefinition) || LeftExpression.DataType is EnumerationIndicatorTypeDefinition)
					&& (OperatorType == OperatorType.Equality || OperatorType == OperatorType.OptionalEquality
						|| OperatorType == OperatorType.Inequality || OperatorType == OperatorType.OptionalInequality
						|| OperatorType == OperatorType.StartsWith || OperatorType == OperatorType.OptionalStartsWith
						|| OperatorType == OperatorType.EndsWith || OperatorType == OperatorType.OptionalEndsWith
						|| OperatorType == OperatorType.Contains || OperatorType == OperatorType.OptionalContains))
				{
					// For text or enumeration-indicator operands, equality, inequality,
					// starts-with, ends-with and contains (plain or optional) ignore case, while
					// ordering comparisons never do.
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// The to-string method.
		/// </summary>
		public override string ToString()
		{
			// This is also what Expression.Equals compares, so a change here changes expression
			// equality.
			return Convert.ToString(LeftExpression) + " " + GetOperatorTypeString() + " " + Convert.ToString(RightExpression);
		}

		private string GetOperatorTypeString()
		{
			switch (OperatorType)
			{
				case OperatorType.Addition:
					return "+";
				case OperatorType.Subtraction:
				// Negation shares "-" with Subtraction, so the two cannot be told apart from this
				// text.
				case OperatorType.Negation:
					return "-";
				case OperatorType.Multiplication:
					return "*";
				case OperatorType.Division:
					return "/";
				case OperatorType.Equality:
					return "IsEqualTo";
				case OperatorType.OptionalEquality:
					return "IsEqualToOptional";
				case OperatorType.Inequality:
					return "IsNotEqualTo";
				case OperatorType.OptionalInequality:
					return "IsNotEqualToOptional";
				case OperatorType.LessThan:
					return "IsLessThan";
				case OperatorType.OptionalLessThan:
					return "IsLessThanOptional";
				case OperatorType.LessThanOrEqualTo:
					return "IsLessThanOrEqualTo";
				case OperatorType.OptionalLessThanOrEqualTo:
					return "IsLessThanOrEqualToOptional";
				case OperatorType.GreaterThan:
					return "IsGreaterThan";
				case OperatorType.OptionalGreaterThan:
					return "IsGreaterThanOptional";
				case OperatorType.GreaterThanOrEqualTo:
					return "IsGreaterThanOrEqualTo";
				case OperatorType.OptionalGreaterThanOrEqualTo:
					return "IsGreaterThanOrEqualToOptional";
				case OperatorType.OptionalStartsWith:
					return "StartsWithOptional";
				case OperatorType.OptionalEndsWith:
					return "EndsWithOptional";
				case OperatorType.OptionalContains:
					return "ContainsOptional";
				default:
					// Operators with no explicit text, such as the plain StartsWith, EndsWith and
					// Contains, fall back to the enum member name.
					return Convert.ToString(OperatorType);
			}
		}

		/// <summary>
		/// Accepts an instance of IExpressionVisitor for processing.
		/// </summary>
		/// <param name="visitor">The processing visitor.</param>
		public override void Accept(IExpressionVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (System.Exception exception)
			{
				// The message calls ToString, which can throw itself if an operand is null and so
				// hide the original exception.
				ExceptionLogger.LogException(exception, $"processing binary operator expression [{this}]");
				throw;
			}
		}
	}
}
