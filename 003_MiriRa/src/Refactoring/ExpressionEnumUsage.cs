/*
 * Records one place where an enum entry is referenced inside an expression. It holds the
 * enumeration expression itself, the expression that contains it, where that expression lives and
 * how it is used. The untyped IFoundUsage.Accept tries the visitor as an enum-usage visitor and
 * then as an entity-usage visitor, so a visitor implementing both is called twice. Identity rests
 * solely on the enumeration expression, which is what lets sets of these usages drop duplicates.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using Expression;
    using System;
    using System.Runtime.CompilerServices;

    public class ExpressionEnumUsage : IFoundUsage<IEnumUsageVisitor>, IFoundUsage, IFoundUsage<IEntityUsageVisitor>
    {
        private readonly IExpression containingExpression;
        private readonly IEnumerationExpression enumerationExpression;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// The only mutable state. It does not take part in equality or hashing, so changing it
        /// does not alter how a set sees this usage.
        /// </summary>
        private bool isPassive;

        public bool IsPassive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isPassive; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.isPassive = value; }
        }

        [NotNull]
        public IExpression ContainingExpression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.containingExpression; }
        }

        public UsageType UsageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageType; }
        }

        /// <summary>
        /// Gets the <see cref="IEnumerationExpression"/> that caused this usage.
        /// </summary>
        [NotNull]
        public IEnumerationExpression EnumExpression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.enumerationExpression; }
        }

        public IUsageLocation UsageLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageLocation; }
        }

        /// <summary>
        /// Text of the containing expression. Convert.ToString yields an empty string for null, but
        /// the constructor guard keeps this value non-null.
        /// </summary>
        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Convert.ToString(this.ContainingExpression); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExpressionEnumUsage(
            [NotNull]IExpression containingExpression,
            [NotNull]IEnumerationExpression enumExpression,
            [NotNull]IUsageLocation usageLocation,
            UsageType usageType)
        {
            Guard.NullArgument(containingExpression, nameof(containingExpression));
            Guard.NullArgument(enumExpression, nameof(enumExpression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.containingExpression = containingExpression;
            this.enumerationExpression = enumExpression;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The as-casts yield null for a visitor of the other kind, and each typed Accept
                // skips null. A plain IUsageVisitor implementing neither interface is therefore
                // silently ignored.
                this.Accept(usageVisitor as IEnumUsageVisitor);
                // Runs after the enum visitor, so a visitor implementing both interfaces sees this
                // usage twice, once per overload.
                this.Accept(usageVisitor as IEntityUsageVisitor);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept(IEnumUsageVisitor visitor)
        {
            try
            {
                // Null is tolerated rather than guarded, because the untyped Accept passes the
                // results of failed casts through here.
                if (visitor != null)
                {
                    visitor.Visit(this);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept(IEntityUsageVisitor visitor)
        {
            try
            {
                if (visitor != null)
                {
                    visitor.Visit(this);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return
                $"{nameof(this.DisplayName)}: {this.DisplayName}, " +
                $"{nameof(this.EnumExpression)}: {this.EnumExpression}, " +
                $"{nameof(this.UsageType)}: {this.UsageType}, " +
                $"{nameof(this.UsageLocation)}: {this.UsageLocation}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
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

            // An as-cast, so an instance of a derived class can compare equal to this one; the
            // outcome then depends only on the enumeration expressions.
            var otherUsage = other as ExpressionEnumUsage;

            return otherUsage != null && this.Equals(otherUsage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Consistent with Equals: both look only at the enumeration expression. Two usages
            // with different containing expressions or locations but the same enumeration
            // expression are treated as one.
            return this.enumerationExpression.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(ExpressionEnumUsage other)
        {
            // Relies on the enumeration expression's own Equals. When reached from the object
            // overload, other is already known to be non-null.
            return this.enumerationExpression.Equals(other.enumerationExpression);
        }
    }
}
