/*
 * Records one place where a query service definition is referred to inside an expression. It holds
 * the expression, the definition, the location and the kind of usage, all fixed at construction;
 * only IsPassive can change afterwards. A general usage visitor reaches the typed Accept through a
 * cast, and each Accept logs and rethrows any exception. Equality and hashing look at the
 * expression alone, so two usages with equal expressions compare equal even when their definitions
 * or locations differ.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Expression;
    using MiriRa.QueryService;

    /// <summary>
    /// Stores information about a usage of a [see cref="IQueryServiceDefinition"/> within an [see cref="IExpression"/>.
    /// </summary>
    public class ExpressionQueryServiceUsage : IFoundUsage<IQueryServiceUsageVisitor>
    {
        private readonly IExpression expression;

        private readonly IQueryServiceDefinition queryServiceDefinition;

        private readonly IUsageLocation usageLocation;

        private readonly UsageType usageType;

        /// <summary>
        /// Mutable flag exposed through IsPassive; it takes no part in Equals or GetHashCode, so
        /// changing it never changes how the usage compares or hashes.
        /// </summary>
        private bool passive;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExpressionQueryServiceUsage(
            [NotNull] IExpression expression,
            [NotNull] IQueryServiceDefinition queryServiceDefinition,
            [NotNull] IUsageLocation usageLocation,
            UsageType usageType)
        {
            // A null expression, definition or location is rejected here, so the getters below
            // never hand out null; usageType is an enum and is stored without a check.
            Guard.NullArgument(expression, nameof(expression));
            Guard.NullArgument(queryServiceDefinition, nameof(queryServiceDefinition));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.expression = expression;
            this.queryServiceDefinition = queryServiceDefinition;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        /// <summary>
        /// Built with Convert.ToString on the expression, so the display text is whatever the
        /// expression's own ToString returns.
        /// </summary>
        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Convert.ToString(this.Expression); }
        }

        public bool IsPassive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.passive; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.passive = value; }
        }

        public IUsageLocation UsageLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageLocation; }
        }

        public UsageType UsageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageType; }
        }

        public IExpression Expression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.expression; }
        }

        public IQueryServiceDefinition QueryServiceDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.queryServiceDefinition; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept(IQueryServiceUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                // Logs with the visitor as context, then uses a bare throw so the original
                // exception and stack trace reach the caller.
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", visitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException when the visitor does not implement
                // IQueryServiceUsageVisitor. An exception from the typed Accept is logged there
                // first and then logged again here before it leaves.
                this.Accept((IQueryServiceUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"Expression: {this.Expression}, UsageLocation: {this.UsageLocation}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares exact runtime types, so an instance of a subclass never equals a base
            // instance, even with the same expression.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ExpressionQueryServiceUsage)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Depends only on the expression, which matches Equals; a null expression hashes to 0,
            // and the factor 397 does not affect which usages are equal.
            return (this.expression != null ? this.expression.GetHashCode() : 0) * 397;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(ExpressionQueryServiceUsage other)
        {
            // object.Equals gives true when both expressions are null, false when only one is, and
            // otherwise calls the expression's own Equals.
            return object.Equals(this.expression, other.expression);
        }
    }
}
