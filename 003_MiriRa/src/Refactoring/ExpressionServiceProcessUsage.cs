namespace MiriRa.Refactoring 
{
	using System;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using MiriRa.Expression;

	/// <summary>
	/// A class that represents a use of a service process definition in an <see cref="IExpression" />.
	/// </summary>
	public class ExpressionServiceProcessUsage : IFoundUsage<IServiceProcessUsageVisitor>
	{
		#region Private Members...

		private readonly IExpression expression;
		private readonly IUsageLocation usageLocation;
		private readonly UsageType usageType;
		/// <summary>
		/// The only mutable state; it can change after construction and is not part of equality.
		/// </summary>
		private bool isPassive;

		#endregion

		/// <summary>
		/// Gets a value indicating whether this instance is passive.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is passive; otherwise, <c>false</c>.
		/// </value>
		public bool IsPassive
		{
			get
			{
				return this.isPassive;
			}

			set
			{
				this.isPassive = value;
			}
		}

		#region Public Properties...

		/// <summary>
		/// Gets the type of the usage.
		/// </summary>
		/// <value>
		/// The type of the usage.
		/// </value>
		public UsageType UsageType
		{
			get
			{
				return this.usageType;
			}
		}

		/// <summary>
		/// Gets the usage expression.
		/// </summary>
		/// <value>
		/// The expression.
		/// </value>
		public IExpression Expression
		{
			get
			{
				return this.expression;
			}
		}

		/// <summary>
		/// Gets the location of the usage.
		/// </summary>
		/// <value>
		/// The location of the usage.
		/// </value>
		public IUsageLocation UsageLocation
		{
			get
			{
				return this.usageLocation;
			}
		}

		#endregion

		#region IUsagePath Members...

		/// <summary>
		/// Gets the display name of the usage.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName
		{
			get
			{
				// Convert.ToString gives an empty string for a null expression, though the
				// constructor already rejects null.
				return Convert.ToString(this.Expression);
			}
		}

		#endregion

		#region Public Methods...

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionServiceProcessUsage"/> class.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="usageLocation">The usage location.</param>
		/// <param name="usageType">Type of the usage.</param>
		public ExpressionServiceProcessUsage([NotNull] IExpression expression, [NotNull] IUsageLocation usageLocation, UsageType usageType)
		{
			Guard.NullArgument(expression, nameof(expression));
			Guard.NullArgument(usageLocation, nameof(usageLocation));
			this.expression = expression;
			this.usageLocation = usageLocation;
			this.usageType = usageType;
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		void IFoundUsage.Accept(IUsageVisitor visitor)
		{
			try
			{
				// The cast throws if the visitor is not an IServiceProcessUsageVisitor; the
				// exception is logged and rethrown.
				this.Accept((IServiceProcessUsageVisitor) visitor);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "accepting visitor [{0}]", visitor);
				throw;
			}
		}

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public void Accept(IServiceProcessUsageVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
				throw;
			}
		}

		#endregion

		#region Object Overrides...

		/// <summary>
		/// Converts this instance to a <see cref="System.String" />.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("Expression: {0}, UsageLocation: {1}", this.Expression, this.UsageLocation);
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Exact type comparison, so an instance of a derived class never equals an instance of
			// this class.
			if (other.GetType() != this.GetType())
			{
				return false;
			}

			// Equality rests on the expression alone; location, usage type and passive flag are
			// ignored.
			return this.Equals((ExpressionServiceProcessUsage) other);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
			// Hashes only the expression, matching Equals, so two usages of one expression at
			// different locations collapse into one entry in a set.
			return (this.expression != null ? this.expression.GetHashCode() : 0) * 397;
		}

		/// <summary>
		/// Equalses the specified other.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>
		/// Returns <c>true</c> if equal to the specified <c>other</c>; otherwise <c>false</c>.
		/// </returns>
		protected bool Equals(ExpressionServiceProcessUsage other)
		{
			return Equals(this.expression, other.expression);
		}

		#endregion
	}
}
