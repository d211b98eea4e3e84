/*
 * Represents a member referenced from within an expression, keeping the whole expression, the
 * identifier that names the member, its location and the usage type. Unlike the entity and data
 * transfer usages, it can be visited both as a member usage and as an entity usage. The
 * IFoundUsage entry point offers itself to whichever of the two visitor interfaces the given
 * visitor implements. Equality rests on the two expressions only, so the same identifier within
 * the same expression compares equal whatever its location or usage type.
 */
using System;
using System.Diagnostics;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    public class ExpressionMemberUsage : IFoundUsage<IMemberUsageVisitor>, IFoundUsage, IFoundUsage<IEntityUsageVisitor>
    {
        private readonly IExpression _fullExpression;
        private readonly IIdentifierExpression _memberExpression;
        private readonly IUsageLocation _usageLocation;
        private readonly UsageType _usageType;

        public bool IsPassive { get; set; }
        public UsageType UsageType { get { return _usageType; } }
        public IExpression FullExpression { get { return _fullExpression; } }
        public IIdentifierExpression MemberExpression { get { return _memberExpression; } }
        public IUsageLocation UsageLocation { get { return _usageLocation; } }
        /// <summary>
        /// Convert.ToString yields the expression's own ToString text.
        /// </summary>
        public string DisplayName { get { return Convert.ToString(FullExpression); } }

        [DebuggerNonUserCode]
        public ExpressionMemberUsage([NotNull] IExpression fullExpression, [NotNull] IIdentifierExpression memberExpression, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(fullExpression, "fullExpression");
            Guard.NullArgument(memberExpression, "memberExpression");
            Guard.NullArgument(usageLocation, "usageLocation");
            _fullExpression = fullExpression;
            _memberExpression = memberExpression;
            _usageLocation = usageLocation;
            _usageType = usageType;
        }

        [DebuggerNonUserCode]
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // Each `as` yields null for an interface the visitor lacks, and the typed Accept
                // methods skip null. As a result, a visitor implementing both interfaces is
                // visited twice, and one implementing neither is not visited at all.
                Accept(usageVisitor as IMemberUsageVisitor);
                Accept(usageVisitor as IEntityUsageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public void Accept(IMemberUsageVisitor visitor)
        {
            try
            {
                if (visitor != null)
                {
                    visitor.Visit(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public void Accept(IEntityUsageVisitor visitor)
        {
            try
            {
                if (visitor != null)
                {
                    visitor.Visit(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return string.Format("MemberExpression: {0}, UsageLocation: {1}", MemberExpression, UsageLocation);
        }

        [DebuggerNonUserCode]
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

            // This requires the exact same runtime type, so a subclass instance never equals a
            // base instance even when its expressions are identical.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionMemberUsage)other);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // Only the member expression is hashed, which stays consistent with Equals because
            // equal usages have equal member expressions. The constructor guard means the null
            // branch is not reached.
            return (MemberExpression != null ? MemberExpression.GetHashCode() : 0) * 397;
        }

        [DebuggerNonUserCode]
        protected bool Equals(ExpressionMemberUsage other)
        {
            // UsageLocation, UsageType and IsPassive take no part in equality.
            return Equals(_fullExpression, other._fullExpression) && Equals(_memberExpression, other._memberExpression);
        }
    }
}
