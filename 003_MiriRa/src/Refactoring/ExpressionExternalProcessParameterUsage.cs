/*
 * Records one use of a member identifier inside an expression, together with the containing
 * expression, its location and the usage kind. It accepts parameter-usage visitors only. The
 * untyped Accept casts the visitor directly, so any other visitor kind fails with an exception
 * that is logged and rethrown. Equality and hashing use only the member identifier expression.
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

    public class ExpressionExternalProcessParameterUsage : IFoundUsage<IParameterUsageVisitor>
    {
        private readonly IExpression containingExpression;
        private readonly IIdentifierExpression memberExpression;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// Settable flag that is not included in equality or hashing.
        /// </summary>
        private bool isPassive;

        public bool IsPassive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isPassive; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.isPassive = value; }
        }

        public UsageType UsageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageType; }
        }

        public IUsageLocation UsageLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.usageLocation; }
        }

        public string DisplayName
        {
            // Convert.ToString of the containing expression, which the constructor guard keeps
            // non-null.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Convert.ToString(this.ContainingExpression); }
        }

        [NotNull]
        public IExpression ContainingExpression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.containingExpression; }
        }

        public IIdentifierExpression MemberExpression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.memberExpression; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExpressionExternalProcessParameterUsage([NotNull]IExpression containingExpression, [NotNull]IIdentifierExpression memberExpression, [NotNull]IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(containingExpression, nameof(containingExpression));
            Guard.NullArgument(memberExpression, nameof(memberExpression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.containingExpression = containingExpression;
            this.memberExpression = memberExpression;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IFoundUsage.Accept([NotNull]IUsageVisitor usageVisitor)
        {
            try
            {
                Guard.NullArgument(usageVisitor, nameof(usageVisitor));
                // A direct cast, not as: a visitor that is not an IParameterUsageVisitor throws
                // InvalidCastException here, and the catch below logs and rethrows it.
                this.Accept((IParameterUsageVisitor)usageVisitor);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept([NotNull]IParameterUsageVisitor visitor)
        {
            try
            {
                // A null visitor is rejected with an exception rather than skipped.
                Guard.NullArgument(visitor, nameof(visitor));
                visitor.Visit(this);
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
                $"{nameof(this.UsageType)}: {this.UsageType}, " +
                $"{nameof(this.ContainingExpression)}: {this.ContainingExpression}, " +
                $"{nameof(this.UsageLocation)}: {this.UsageLocation}, " +
                $"{nameof(this.DisplayName)}: {this.DisplayName}";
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

            // Exact runtime type check, so an instance of a derived class never equals an instance
            // of this class.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ExpressionExternalProcessParameterUsage)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Consistent with Equals, which also rests on memberExpression alone. Two usages of
            // the same identifier expression in different locations compare equal.
            return this.memberExpression.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(ExpressionExternalProcessParameterUsage other)
        {
            // Delegates to the identifier expression's own Equals. From the object overload, other
            // is non-null and of exactly this type.
            return this.memberExpression.Equals(other.memberExpression);
        }
    }
}
