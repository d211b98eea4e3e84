using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Renravel.Common;
using MiriRa.TypeDefinition;
using PropertyChanged;

namespace MiriRa.Expression
{
	/// <summary>
	/// Provides a boolean condition to control process flow based upon an expression.
	/// </summary>
	public class BooleanConditionData : INotifyPropertyChanged, ICloneable
	{
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is a place holder entry in a collection.
		/// </summary>
		/// <remarks>
		/// This can be useful for editors to have an entry to add new data to, such as when dragging and dropping or adding manually.
		/// </remarks>
		/// <value>Indicates whether this is a place holder entry.</value>
		public bool IsPlaceHolderEntry
		{
			get { return _isPlaceHolderEntry; }
			set {
				if (_isPlaceHolderEntry == value) { return; }
				_isPlaceHolderEntry = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPlaceHolderEntry)));
			}
		}
		private bool _isPlaceHolderEntry;

		/// <summary>
		/// Gets or sets the operator type.
		/// </summary>
		/// <value>The operator type indicated in the boolean condition.</value>
		public BooleanOperatorType OperatorType
		{
			get { return _operatorType; }
			set {
				if (_operatorType == value) { return; }
				_operatorType = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBinaryOperatorSelected)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoopOperatorSelected)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsErrorOperatorSelected)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(OperatorType)));

				// Clearing the right side only after the change notifications means listeners
				// first see the new operator, then a separate change for the cleared operand; only
				// non-binary operators drop it, and an empty value is left alone to avoid a
				// needless notification.
				if (!IsBinaryOperatorSelected && RightHandSideExpression.IsNotEmpty())
				{
					RightHandSideExpression = null;
				}

				// Loop and error operators take no operands at all, so the left side is cleared as
				// well; other unary operators such as the missing checks keep it.
				if (IsLoopOperatorSelected || IsErrorOperatorSelected)
				{
					if (LeftHandSideExpression.IsNotEmpty())
					{
						LeftHandSideExpression = null;
					}
				}
			}
		}
		private BooleanOperatorType _operatorType;

		/// <summary>
		/// Gets a value indicating whether the selected operator is having a left and right hand side expression.
		/// </summary>
		/// <value>The operator has left and right expression.</value>
		public bool IsBinaryOperatorSelected { get { return OperatorType.UsesRightOperand(false); } }

		/// <summary>
		/// Gets a value indicating whether the selected operator is a loop operator.
		/// </summary>
		/// <value>The operator is a loop operator.</value>
		public bool IsLoopOperatorSelected
		{
			get
			{
				switch (OperatorType)
				{
				case BooleanOperatorType.IsOnLastItem:
				case BooleanOperatorType.IsNotOnLastItem:
					return true;

				default:
					return false;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the selected operator is a error operator.
		/// </summary>
		/// <value>The operator is a error operator.</value>
		public bool IsErrorOperatorSelected
		{
			get
			{
				switch (OperatorType)
				{
				case BooleanOperatorType.ErrorsExist:
				case BooleanOperatorType.ErrorsDoNotExist:
					return true;

				default:
					return false;
				}
			}
		}

		/// <summary>
		/// Gets or sets the left hand side expression content.
		/// </summary>
		/// <value>The expression content for the left part of the boolean expression.</value>
		public string LeftHandSideExpression
		{
			get { return _leftHandSideExpression; }
			set {
				if (string.Equals(_leftHandSideExpression, value, StringComparison.Ordinal)) { return; }
				_leftHandSideExpression = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(LeftHandSideExpression)));
			}
		}
		private string _leftHandSideExpression;

		/// <summary>
		/// Gets or sets the right hand side expression content.
		/// </summary>
		/// <value>The expression content for the right part of boolean expression.</value>
		public string RightHandSideExpression
		{
			get { return _rightHandSideExpression; }
			set {
				if (string.Equals(_rightHandSideExpression, value, StringComparison.Ordinal)) { return; }
				_rightHandSideExpression = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(RightHandSideExpression)));
			}
		}
		private string _rightHandSideExpression;

		/// <summary>
		/// Gets or sets the type check type definition.
		/// </summary>
		/// <value>If the boolean condition has a type check, then the type definition to perform the type check against.</value>
		public ITypeDefinition TypeCheckTypeDefinition
		{
			get { return _typeCheckTypeDefinition; }
			set {
				if (Equals(_typeCheckTypeDefinition, value)) { return; }
				_typeCheckTypeDefinition = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TypeCheckTypeDefinition)));
			}
		}
		private ITypeDefinition _typeCheckTypeDefinition;

		/// <summary>
		/// Gets or sets a value indicating whether the boolean condition is validated in an optional manner.
		/// </summary>
		/// <value>Indicates whether the boolean condition is validated in an optional manner..</value>
		public bool IsOptional
		{
			get { return _isOptional; }
			set {
				if (_isOptional == value) { return; }
				_isOptional = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOptional)));
			}
		}
		private bool _isOptional;

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanConditionData"/> class.
		/// </summary>
		public BooleanConditionData()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanConditionData"/> class from a boolean expression.
		/// </summary>
		/// <param name="fromBooleanExpression">A boolean expression to create the boolean condition data from.</param>
		public BooleanConditionData(BooleanExpression fromBooleanExpression)
		{
			// Convert.ToString yields an empty string for a null expression, so a missing operand
			// becomes empty text rather than null.
			LeftHandSideExpression = Convert.ToString(fromBooleanExpression.LeftHandSideExpression);
			RightHandSideExpression = Convert.ToString(fromBooleanExpression.RightHandSideExpression);
			TypeCheckTypeDefinition = fromBooleanExpression.TypeCheckTypeDefinition;
			// OperatorType is assigned after both expressions because its setter may clear them;
			// assigning it first would let the later expression assignments bring back operands
			// the operator does not use.
			OperatorType = fromBooleanExpression.OperatorType;
			IsOptional = fromBooleanExpression.IsOptional;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanConditionData"/> class.
		/// </summary>
		/// <param name="operatorType">The boolean operator operation type to apply to the left and right hand side expressions.</param>
		/// <param name="leftHandSideExpressionText">The text expression of the left hand side operand.</param>
		/// <param name="rightHandExpressionText">The text expression of the right hand side operand.</param>
		/// <param name="typeCheckTypeDefinition">If doing a type check boolean condition, then the type definition to type check against.</param>
		/// <param name="isOptional">Indicates whether the boolean condition should be validated in an optional manner.</param>
		public BooleanConditionData(BooleanOperatorType operatorType, string leftHandSideExpressionText, string rightHandExpressionText, ITypeDefinition typeCheckTypeDefinition, bool isOptional = false)
		{
			LeftHandSideExpression = leftHandSideExpressionText;
			RightHandSideExpression = rightHandExpressionText;
			TypeCheckTypeDefinition = typeCheckTypeDefinition;
			// Same ordering as the other constructor: the operator goes last so its setter can
			// clear operands that do not apply to it.
			OperatorType = operatorType;
			IsOptional = isOptional;
		}

		/// <summary>
		/// Creates a clone of this instance.
		/// </summary>
		/// <returns>The clone of this instance.</returns>
		public object Clone()
		{
			try
			{
				// The constructor reapplies the operator rules, so the clone carries the same
				// values only when they already agree with the operator.
				return new BooleanConditionData(OperatorType, LeftHandSideExpression, RightHandSideExpression, TypeCheckTypeDefinition, IsOptional);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating a clone of boolean condition [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Updates the this instance from a different instance.
		/// </summary>
		/// <param name="other">The other instance to update from.</param>
		public void UpdateFrom(BooleanConditionData other)
		{
			try
			{
				LeftHandSideExpression = other.LeftHandSideExpression;
				RightHandSideExpression = other.RightHandSideExpression;
				// Here the operator is copied after the expressions, so a non-binary operator in
				// other clears the right side just copied; the result can therefore differ from
				// other when other holds an operand its operator does not use.
				OperatorType = other.OperatorType;
				TypeCheckTypeDefinition = other.TypeCheckTypeDefinition;
				IsOptional = other.IsOptional;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "updating boolean condition [{0}] from boolean condition [{1}]", this, other);
				throw;
			}
		}

		/// <summary>
		/// Determines whether this instance is a valid expression.
		/// </summary>
		/// <remarks>
		/// This will determine that expression has at least left hand portion unless it is a loop operator
		/// and that right hand portion is available depending upon the selected boolean operator.
		/// </remarks>
		/// <returns><c>true</c> if this instance is valid expression; otherwise, <c>false</c>.</returns>
		public bool IsValidExpression()
		{
			try
			{
				// Loop and error operators take no operands, so they are valid without any
				// expression text.
				if (IsLoopOperatorSelected || IsErrorOperatorSelected) { return true; }

				// Type checks need only a target type; the left text is not examined here, so a
				// type check with an empty left side still counts as valid.
				if (OperatorType.HasAnyFlag(BooleanOperatorType.IsInstanceOfType, BooleanOperatorType.IsNotInstanceOfType))
				{
					return TypeCheckTypeDefinition != null;
				}

				if (string.IsNullOrWhiteSpace(LeftHandSideExpression)) { return false; }
				// An Unspecified operator is invalid even when the left side has text.
				if (OperatorType == BooleanOperatorType.None) { return false; }
				// The missing checks are unary, so a left side is enough and the right side is
				// ignored.
				if (OperatorType.HasAnyFlag(BooleanOperatorType.IsMissing, BooleanOperatorType.IsNotMissing)) { return true; }

				// Every remaining operator is binary and needs right side text that is not just
				// whitespace.
				return !string.IsNullOrWhiteSpace(RightHandSideExpression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining whether boolean condition [{0}] is valid", this);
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
				"LeftHandSideExpression: {0}, OperatorType: {1}, RightHandSideExpression: {2}, TypeCheckTypeDefinition: {3}, IsOptional: {4}",
				LeftHandSideExpression, OperatorType, RightHandSideExpression, TypeCheckTypeDefinition, IsOptional);
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="eventArgs">The event arguments naming the changed property.</param>
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
