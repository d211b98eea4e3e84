namespace MiriRa.Refactoring
{
    using System;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.Expression;
    using MiriRa.WebService;

    /// <summary>
    /// A found usage of a service reference definition (<see cref="IServiceReferenceDefinition"/>) within an expression (<see cref="IExpression"/>)
    /// based on a <see cref="ServiceReferenceUsageSearchCriterion"/>.
    /// </summary>
    public class ExpressionServiceReferenceUsage : IFoundUsage<IServiceReferenceUsageVisitor>
    {
        /// <summary>
        /// The expression is the only field used by Equals and GetHashCode.
        /// </summary>
        private readonly IExpression m_Expression;
        private readonly IServiceReferenceDefinition m_ServiceReferenceDefinition;
        private readonly IUsageLocation m_UsageLocation;
        private readonly UsageType m_UsageType;

        /// <summary>
        /// The only mutable state; it is changed from outside and takes no part in equality.
        /// </summary>
        private bool m_IsPassive;

        /// <summary>
        /// Gets a value indicating whether this instance is passive.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is passive; otherwise, <c>false</c>.
        /// </value>
        public bool IsPassive
        {
            get { return m_IsPassive; }
            set { m_IsPassive = value; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            // Convert.ToString gives an empty string for a null expression, though the constructor
            // rejects null.
            get { return Convert.ToString(Expression); }
        }

        /// <summary>
        /// Gets the usage location of the found usage.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return m_UsageLocation; }
        }

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        /// <value>
        /// The type of the usage.
        /// </value>
        public UsageType UsageType
        {
            get { return m_UsageType; }
        }

        /// <summary>
        /// Gets the service reference definition which caused the found usage.
        /// </summary>
        public IServiceReferenceDefinition ServiceReferenceDefinition
        {
            get { return m_ServiceReferenceDefinition; }
        }

        /// <summary>
        /// Gets the expression in which the found usage was detected.
        /// </summary>
        public IExpression Expression
        {
            get { return m_Expression; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionServiceReferenceUsage"/> class.
        /// </summary>
        /// <param name="serviceReferenceDefinition">The service reference definition found.</param>
        /// <param name="expression">The expression containing the found usage.</param>
        /// <param name="usageLocation">The usage location in which the expression was detected.</param>
        /// <param name="usageType">The usage type.</param>
        public ExpressionServiceReferenceUsage([NotNull] IServiceReferenceDefinition serviceReferenceDefinition, [NotNull] IExpression expression, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // Only the type is left unchecked, since it is a value and cannot be null.
            Guard.NullArgument(serviceReferenceDefinition, nameof(serviceReferenceDefinition));
            Guard.NullArgument(expression, nameof(expression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));
            m_ServiceReferenceDefinition = serviceReferenceDefinition;
            m_UsageLocation = usageLocation;
            m_UsageType = usageType;
            m_Expression = expression;
        }

        /// <summary>
        /// Allows the specified visitor to visit this instance.
        /// </summary>
        /// <param name="visitor">The visitor allowed on this instance.</param>
        public void Accept(IServiceReferenceUsageVisitor visitor)
        {
            try
            {
                // A null visitor throws here, and the exception is logged and rethrown.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// Allows the specified visitor to visit this instance.
        /// </summary>
        /// <param name="usageVisitor">The visitor allowed on this instance.</param>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException for a visitor that is not an
                // IServiceReferenceUsageVisitor.
                Accept((IServiceReferenceUsageVisitor)usageVisitor);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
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

            // Requiring the exact runtime type keeps a subclass from being equal to a base
            // instance.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionServiceReferenceUsage)other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Built from the expression alone to agree with Equals; two usages of one expression
            // at different locations therefore count as equal.
            return (m_Expression != null ? m_Expression.GetHashCode() : 0) * 397;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Expression: {0}, UsageLocation: {1}", Expression, UsageLocation);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ExpressionServiceReferenceUsage" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ExpressionServiceReferenceUsage" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(ExpressionServiceReferenceUsage other)
        {
            // Location, usage type and service reference are ignored, so a set keeps only the
            // first usage per expression.
            return Equals(m_Expression, other.m_Expression);
        }
    }
}
