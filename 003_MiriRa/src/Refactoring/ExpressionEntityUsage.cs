using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Extends <see cref="IFoundUsage{IEntityUsageVisitor}" /> by declaring a usage finder that identifies an entity usage as an expression.
    /// </summary>
    public class ExpressionEntityUsage : IFoundUsage<IEntityUsageVisitor>
    {
        /// <summary>
        /// Gets a value indicating whether this instance is passive, meaning, it cannot be configured by the user.
        /// </summary>
        /// <value><see langword="true" /> if this instance is passive; otherwise, <see langword="false" />.</value>
        public bool IsPassive { get; set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName => Convert.ToString(this.Expression);

        /// <summary>
        /// Gets the entity definition.
        /// </summary>
        public IEntityDefinition EntityDefinition { get; }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        public IExpression Expression { get; }

        /// <summary>
        /// Gets information about the location of the found usage.
        /// </summary>
        public IUsageLocation UsageLocation { get; }

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        public UsageType UsageType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionEntityUsage" /> /> class based on the specified information.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="expression">Specify the expression that is using the entity.</param>
        /// <param name="usageLocation">Specify the location where the usage occurs.</param>
        /// <param name="usageType">Type of the usage.</param>
        public ExpressionEntityUsage([NotNull] IEntityDefinition entityDefinition, [NotNull] IExpression expression,
            [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(entityDefinition, "entityDefinition");
            Guard.NullArgument(expression, "expression");
            Guard.NullArgument(usageLocation, "usageLocation");
            this.EntityDefinition = entityDefinition;
            this.UsageLocation = usageLocation;
            this.UsageType = usageType;
            // The expression is the only value Equals and GetHashCode use; the other three
            // properties play no part in equality.
            this.Expression = expression;
        }

        /// <summary>
        /// Implements the <see href="http://en.wikipedia.org/wiki/Visitor_pattern">visitor pattern</see> as defined by
        /// <see cref="IEntityUsageVisitor" />.
        /// </summary>
        /// <param name="visitor">Specify the visitor.</param>
        public void Accept(IEntityUsageVisitor visitor)
        {
            try
            {
                // Dispatches to the IEntityUsageVisitor overload of Visit, so the visitor gets
                // this concrete type.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// Implements the <see href="http://en.wikipedia.org/wiki/Visitor_pattern">visitor pattern</see> as defined by
        /// <see cref="IUsageVisitor" />.
        /// </summary>
        /// <param name="usageVisitor">Specify the visitor.</param>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException for any visitor that is not an
                // IEntityUsageVisitor; it is logged below and rethrown.
                Accept((IEntityUsageVisitor) usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Two usages are equal only when they are of the same runtime type and their expressions
        /// are equal, even if they come from different locations or entities.
        /// </summary>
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

            // Comparing exact runtime types keeps equality symmetric when a subclass is compared
            // with this class.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionEntityUsage) other);
        }

        /// <summary>
        /// The hash depends only on the expression, in line with Equals; a null expression hashes
        /// to 0.
        /// </summary>
        public override int GetHashCode() =>
            (this.Expression != null ? this.Expression.GetHashCode() : 0) * 397;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() =>
            string.Format("Expression: {0}, UsageLocation: {1}", this.Expression, this.UsageLocation);

        protected bool Equals(ExpressionEntityUsage other)
        {
            return Equals(Expression, other.Expression);
        }
    }
}
