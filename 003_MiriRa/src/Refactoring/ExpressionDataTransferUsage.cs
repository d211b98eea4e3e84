using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents a single usage of a data transfer definition in an expression.
    /// </summary>
    public class ExpressionDataTransferUsage : IFoundUsage<IDataTransferUsageVisitor>
    {
        /// <summary>
        /// Type and location are not part of equality; two usages wrapping the same expression
        /// compare equal whatever else differs.
        /// </summary>
        private readonly IDataTransferDefinition dataTransferDefinition;

        private readonly IExpression expression;

        private readonly IUsageLocation usageLocation;

        private readonly UsageType usageType;

        /// <summary>
        /// Mutable flag, the only state that can change after construction.
        /// </summary>
        private bool isPassive;

        public bool IsPassive
        {
            get { return isPassive; }
            set { isPassive = value; }
        }

        public string DisplayName
        {
            // Convert.ToString yields an empty string when the expression is null, but the
            // constructor guard keeps it non-null here.
            get => Convert.ToString(Expression);
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="ExpressionDataTransferUsage" /> class.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer definition.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="usageLocation">The usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public ExpressionDataTransferUsage([NotNull] IDataTransferDefinition dataTransferDefinition, [NotNull] IExpression expression, [NotNull] IUsageLocation usageLocation,
                                    UsageType usageType)
        {
            // All three references are required; usageType is an enum and needs no check.
            Guard.NullArgument(dataTransferDefinition, "dataTransferDefinition");
            Guard.NullArgument(expression, "expression");
            Guard.NullArgument(usageLocation, "usageLocation");

            this.dataTransferDefinition = dataTransferDefinition;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
            this.expression = expression;
        }

        /// <summary>
        /// Gets the data transfer definition.
        /// </summary>
        public IDataTransferDefinition DataTransferDefinition
        {
            get { return dataTransferDefinition; }
        }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        public IExpression Expression
        {
            get { return expression; }
        }

        /// <summary>
        /// Gets the usage location.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
        }

        /// <summary>
        /// Gets the type of the usage.
        /// </summary>
        public UsageType UsageType
        {
            get { return usageType; }
        }

        /// <summary>
        /// Accepts the specified <see cref="IDataTransferUsageVisitor" /> .
        /// </summary>
        /// <param name="visitor">The data transfer usage visitor.</param>
        public void Accept(IDataTransferUsageVisitor visitor)
        {
            // Failures are logged with the visitor and rethrown unchanged, so callers still see
            // the original exception.
            try
            {
                visitor.Visit(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "accepting visitor [{0}]", visitor);
                throw;
            }
        }
        
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // Only a visitor that also implements IDataTransferUsageVisitor is accepted; any
                // other IUsageVisitor throws InvalidCastException, which is logged and rethrown.
                Accept((IDataTransferUsageVisitor)usageVisitor);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance. Binding is based on expression.
        /// </summary>
        /// <param name="other">The other object.</param>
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

            // Exact type comparison keeps a subclass from comparing equal to a base instance, so
            // Equals stays symmetric.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionDataTransferUsage)other);
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes only the expression to stay consistent with Equals; the multiplier does not
            // change which instances collide.
            return (expression?.GetHashCode() ?? 0) * 397;
        }

        public override string ToString()
        {
            return $"Expression: {Expression}, UsageLocation: {UsageLocation}";
        }

        /// <summary>
        /// Determines whether the specified <see cref="ExpressionDataTransferUsage" /> is equal to this instance. Binding is based on expression.
        /// </summary>
        /// <param name="other">The other usage.</param>
        protected bool Equals(ExpressionDataTransferUsage other)
        {
            // Static object.Equals handles a null expression on either side before calling the
            // expression's own Equals.
            return Equals(expression, other.expression);
        }
    } 
}
