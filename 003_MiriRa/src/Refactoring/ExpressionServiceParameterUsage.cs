using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// A usage of the searched service parameter found inside a node expression; two instances are
    /// equal when they wrap equal member expressions, whatever their containing expression or
    /// location.
    /// </summary>
    public class ExpressionServiceParameterUsage : IFoundUsage<IParameterUsageVisitor>
    {
        [NotNull] private readonly IExpression containingExpression_;

        [NotNull] private readonly IIdentifierExpression memberExpression_;
        [NotNull] private readonly IUsageLocation usageLocation_;
        /// <summary>
        /// UsageType is an enum value here; the NotNull marker has no effect on it.
        /// </summary>
        [NotNull] private readonly UsageType usageType_;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ExpressionServiceParameterUsage([NotNull] IExpression containingExpression,
            [NotNull] IIdentifierExpression memberExpression, [NotNull] IUsageLocation usageLocation,
            UsageType usageType)
        {
            Guard.NullArgument(containingExpression, "containingExpression");
            Guard.NullArgument(memberExpression, "memberExpression");
            Guard.NullArgument(usageLocation, "usageLocation");

            containingExpression_ = containingExpression;
            memberExpression_ = memberExpression;
            usageLocation_ = usageLocation;
            usageType_ = usageType;
        }

        /// <summary>
        ///     <see langword="true" /> if this usage is just appearing in a description in which case
        ///     it can't be replaced, <see langword="false" /> otherwise.
        /// </summary>
        public bool IsPassive { get; set; }

        /// <summary>
        ///     The expression containing this usage.
        /// </summary>
        [NotNull]
        public IExpression ContainingExpression
        {
            get { return containingExpression_; }
        }

        /// <summary>
        ///     The type of change that this usage will have if an update visitor is accepted.
        /// </summary>
        public UsageType UsageType
        {
            get { return usageType_; }
        }

        /// <summary>
        ///     The <see cref="IIdentifierExpression" /> which references the found usage.
        /// </summary>
        public IIdentifierExpression MemberExpression
        {
            get { return memberExpression_; }
        }

        /// <summary>
        ///     Location in the model that this usage is located at.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return usageLocation_; }
        }

        /// <summary>
        ///     The name that should be displayed in the user interface to reference the found
        ///     usage.
        /// </summary>
        public string DisplayName
        {
            // Convert.ToString returns the expression's own ToString text, so the name shown
            // follows however the expression formats itself.
            get { return Convert.ToString(ContainingExpression); }
        }

        /// <summary>
        ///     Accepts the passed <see cref="IUsageVisitor" />.
        /// </summary>
        /// <param name="usageVisitor"></param>
        /// <exception cref="ArgumentException">
        ///     usageVisitor does not match the expected type for
        ///     <see cref="ExpressionServiceParameterUsage" />. Types have to align
        /// </exception>
        void IFoundUsage.Accept([NotNull] IUsageVisitor usageVisitor)
        {
            try
            {
                Guard.NullArgument(usageVisitor, "usageVisitor");
                // A visitor that is not an IParameterUsageVisitor fails this cast with
                // InvalidCastException, which is logged and rethrown.
                Accept((IParameterUsageVisitor) usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        ///     Accepts the passed <see cref="IParameterUsageVisitor" />.
        /// </summary>
        /// <param name="visitor"></param>
        public void Accept([NotNull] IParameterUsageVisitor visitor)
        {
            try
            {
                Guard.NullArgument(visitor, "visitor");

                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// DisplayName repeats the containing expression text already printed as
        /// ContainingExpression.
        /// </summary>
        public override sealed string ToString()
        {
            return string.Format(
                "UsageType: {0}, ContainingExpression: {1}, UsageLocation: {2}, DisplayName: {3}",
                UsageType, ContainingExpression, UsageLocation, DisplayName);
        }

        #region Equality
        public override sealed bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact type comparison keeps equality symmetric, so a subclass instance never equals
            // a base instance.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionServiceParameterUsage) other);
        }

        public override sealed int GetHashCode()
        {
            // Hashes only the member expression, matching Equals, so sets drop a second usage of
            // the same identifier node.
            return memberExpression_.GetHashCode();
        }

        protected bool Equals(ExpressionServiceParameterUsage other)
        {
            return memberExpression_.Equals(other.memberExpression_);
        }
        #endregion
    }
}
