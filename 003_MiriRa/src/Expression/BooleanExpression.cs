using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using PropertyChanged;

namespace MiriRa.Expression
{
	/// <summary>
	/// Provides a boolean expression.
	/// </summary>
	public class BooleanExpression
	{
		/// <summary>
		/// Gets or sets the operator type.
		/// </summary>
		/// <value>The operator type.</value>
		public BooleanOperatorType OperatorType
		{
			get { return _operatorType; }
			set
			{
				// The field is set before the switch so the operand clearing below sees the new
				// operator; operators without a right operand drop it.
				_operatorType = value;
				switch (value)
				{
				case BooleanOperatorType.None:
				case BooleanOperatorType.IsMissing:
				case BooleanOperatorType.IsNotMissing:
					RightHandSideExpression = null;
					break;
				}
			}
		}
		private BooleanOperatorType _operatorType;

		/// <summary>
		/// Gets or sets the left hand side expression.
		/// </summary>
		/// <value>The left hand side expression.</value>
		public IExpression LeftHandSideExpression
		{
			get { return _leftHandSideExpression; }
			set { _leftHandSideExpression = value; }
		}
		private IExpression _leftHandSideExpression;

		/// <summary>
		/// Gets or sets the right hand side expression.
		/// </summary>
		/// <value>The right hand side expression.</value>
		public IExpression RightHandSideExpression
		{
			get { return _rightHandSideExpression; }
			set { _rightHandSideExpression = value; }
		}
		private IExpression _rightHandSideExpression;

		/// <summary>
		/// Gets or sets the type check type definition.
		/// </summary>
		/// <value>The type check type definition.</value>
		public ITypeDefinition TypeCheckTypeDefinition
		{
			get { return _typeCheckTypeDefinition; }
			set { _typeCheckTypeDefinition = value; }
		}
		private ITypeDefinition _typeCheckTypeDefinition;

		/// <summary>
		/// Gets or sets a value indicating whether the boolean condition is validated in an optional manner.
		/// </summary>
		/// <value>Indicates whether the boolean condition is validated in an optional manner..</value>
		public bool IsOptional
		{
			get { return _isOptional; }
			set { _isOptional = value; }
		}
		private bool _isOptional;

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanExpression"/> class.
		/// </summary>
		/// <remarks>
		/// This uses default instances of things and cannot be serialized as is.
		/// </remarks>
		public BooleanExpression()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanExpression"/> class.
		/// </summary>
		/// <param name="operatorType">Type of the operator.</param>
		/// <param name="leftHandSideExpression">The left hand side expression.</param>
		/// <param name="rightHandSideExpression">The right hand side expression.</param>
		/// <param name="typeCheckTypeDefinition">If doing a type check boolean condition, then the type definition to type check against.</param>
		/// <param name="isOptional">Indicates whether the boolean condition should be validated in an optional manner.</param>
		public BooleanExpression(BooleanOperatorType operatorType, IExpression leftHandSideExpression, IExpression rightHandSideExpression, ITypeDefinition typeCheckTypeDefinition, bool isOptional = false)
		{
			LeftHandSideExpression = leftHandSideExpression;
			RightHandSideExpression = rightHandSideExpression;
			TypeCheckTypeDefinition = typeCheckTypeDefinition;
			// Set after the operands so the setter can null out a right side that Unspecified or
			// the missing checks do not use.
			OperatorType = operatorType;
			IsOptional = isOptional;
		}

		/// <summary>
		/// Creates a boolean expression based upon the condition data.
		/// </summary>
		/// <param name="conditionData">The boolean condition data settings.</param>
		/// <param name="context">The context used to create the boolean expression with.</param>
		/// <returns>A new boolean expression based upon the condition data.</returns>
		public static BooleanExpression Create(BooleanConditionData conditionData, IProcessDiagramContext context)
		{
			try
			{
				var leftHandSideExpression = context.ParseExpression(conditionData.LeftHandSideExpression);
				// The right side is parsed even for operators that do not use it; the constructor
				// then discards it where the operator setter clears it.
				var rightHandSideExpression = context.ParseExpression(conditionData.RightHandSideExpression);

				// Any booleanconditions created with conditions set will not be optional at this point.
				return new BooleanExpression(
					conditionData.OperatorType, leftHandSideExpression, rightHandSideExpression, conditionData.TypeCheckTypeDefinition);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating boolean expression from boolean condition [{0}]", conditionData);
				throw;
			}
		}

		/// <summary>
		/// Creates a boolean expression based upon the condition data and provided source type definition for performing a lookup.
		/// </summary>
		/// <param name="conditionData">The boolean condition data settings.</param>
		/// <param name="context">The context used to create the boolean expression with.</param>
		/// <param name="sourceTypeDefinition">The source type definition to use as the owner of the left hand side expression.</param>
		/// <returns>A new boolean expression based upon the condition data.</returns>
		public static BooleanExpression CreateForLookup(
			BooleanConditionData conditionData, IProcessDiagramContext context, ITypeDefinition sourceTypeDefinition)
		{
			try
			{
				// Unlike Create, the left text is read as a member of sourceTypeDefinition rather
				// than parsed, and IsOptional is carried over.
				var leftHandSideExpression = MemberAccessExpression.CreateFromTypeMember(sourceTypeDefinition, conditionData.LeftHandSideExpression);
				var rightHandSideExpression = context.ParseExpression(conditionData.RightHandSideExpression);

				return new BooleanExpression(
					conditionData.OperatorType, leftHandSideExpression, rightHandSideExpression, conditionData.TypeCheckTypeDefinition, conditionData.IsOptional);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating boolean expression from boolean condition [{0}]", conditionData);
				throw;
			}
		}

		/// <summary>
		/// Converts the boolean expression into a usable IExpression instance.
		/// </summary>
		/// <param name="variableDefinitions">The variable definitions available to the expression.</param>
		/// <param name="operatingContext">The operating context to acquire functions against.</param>
		/// <returns>A new expression based upon the boolean expression.</returns>
		public IExpression ToExpression(IVariableDefinitionCollection variableDefinitions, IOperatingContext operatingContext)
		{
			try
			{
				switch (OperatorType)
				{
				case BooleanOperatorType.IsMissing:
				case BooleanOperatorType.IsNotMissing:
					// The operator's enum name serves as the function name, so renaming IsMissing
					// or IsNotMissing changes the parsed text.
					return ExpressionParser.Current.Parse(
						$"{OperatorType}({LeftHandSideExpression})", variableDefinitions, operatingContext);

				case BooleanOperatorType.IsInstanceOfType:
					// The type is compared by its qualified name as a quoted string;
					// TypeCheckTypeDefinition must be set for this branch.
					return ExpressionParser.Current.Parse(
						$"TypeOf( {LeftHandSideExpression} ) {ProcessIlKeywordProviderService.IsEqualTo} \"{TypeCheckTypeDefinition.FinalQualifiedNameForILOutput(operatingContext)}\"",
						variableDefinitions, operatingContext);

				case BooleanOperatorType.IsNotInstanceOfType:
					return ExpressionParser.Current.Parse(
						$"TypeOf( {LeftHandSideExpression} ) {ProcessIlKeywordProviderService.IsNotEqualTo} \"{TypeCheckTypeDefinition.FinalQualifiedNameForILOutput(operatingContext)}\"",
						variableDefinitions, operatingContext);

				case BooleanOperatorType.IsOnLastItem:
					return ExpressionParser.Current.Parse("Loop.IsOnLastItem", variableDefinitions, operatingContext);

				case BooleanOperatorType.IsNotOnLastItem:
					return ExpressionParser.Current.Parse("Loop.IsNotOnLastItem", variableDefinitions, operatingContext);

				case BooleanOperatorType.ErrorsExist:
					return ExpressionParser.Current.Parse("ValidationResult:ErrorsExist", variableDefinitions, operatingContext);

				case BooleanOperatorType.ErrorsDoNotExist:
					return ExpressionParser.Current.Parse("ValidationResult:ErrorsDoNotExist", variableDefinitions, operatingContext);

				default:
					// Operands are interpolated through their ToString, so the parsed text depends
					// on each expression rendering itself as parseable source.
					return ExpressionParser.Current.Parse(
						$"{LeftHandSideExpression} {GetOperatorText(OperatorType, IsOptional)} {RightHandSideExpression}", variableDefinitions, operatingContext);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating expression from boolean condition [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format(
				"Left Expression: {0}, OperatorType: {1}, Right Expression: {2}, IsOptional: {3}",
				LeftHandSideExpression, OperatorType, RightHandSideExpression, IsOptional);
		}

		/// <summary>
		/// Gets the operator text, using the optional form of comparison operators when requested.
		/// </summary>
		/// <param name="operatorType">The operator type.</param>
		/// <param name="isOptional">Indicates whether the optional form of the operator is wanted.</param>
		/// <returns>The operator text for the expression.</returns>
		private string GetOperatorText(BooleanOperatorType operatorType, bool isOptional)
		{
			// Only operators whose enum values lie strictly between IsNotMissing and IsOnLastItem
			// have an optional form, so this relies on the enum's declaration order. For example,
			// an operator named Equals with isOptional true would give "EqualsOptional"; IsMissing
			// is never suffixed.
			if (isOptional && operatorType > BooleanOperatorType.IsNotMissing && operatorType < BooleanOperatorType.IsOnLastItem)
			{
				return string.Format("{0}{1}", operatorType, "Optional");
			}

			// The operator's enum name is the operator text, so enum names must match the parser's
			// operator keywords.
			return Convert.ToString(operatorType);
		}
	}
}
