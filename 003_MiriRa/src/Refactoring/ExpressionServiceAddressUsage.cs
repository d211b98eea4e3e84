/*
 * Records one service-address usage found inside an expression, keeping the expression, where it
 * was found and how it was used. Visitors of IServiceAddressUsageVisitor reach it through Accept.
 * The general IUsageVisitor overload casts to that interface and forwards. Equality and hashing
 * depend only on the expression. Two instances built for the same expression at different
 * locations or with different usage types therefore compare equal, so the repeated matches that
 * ServiceAddressUsageExpressionVisitor builds under one root expression are equal to each other.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ExpressionServiceAddressUsage : IFoundUsage<IServiceAddressUsageVisitor>
    {
        private readonly IExpression expression;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// The only mutable state: it defaults to false and plays no part in equality.
        /// </summary>
        private bool isPassive;

        public bool IsPassive
        {
            get { return isPassive; }
            set { isPassive = value; }
        }

        public string DisplayName
        {
            // Shows the expression's string form rather than a name, since an expression usage has
            // no name of its own.
            get { return Convert.ToString(Expression); }
        }

        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
        }

        public UsageType UsageType
        {
            get { return usageType; }
        }

        public IExpression Expression
        {
            get { return expression; }
        }

        public ExpressionServiceAddressUsage([NotNull] IExpression expression, [NotNull] IUsageLocation usageLocation,
                                             [NotNull] UsageType usageType)
        {
            Guard.NullArgument(expression, "expression");
            Guard.NullArgument(usageLocation, "usageType");

            this.expression = expression;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        public void Accept(IServiceAddressUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", visitor);
                throw;
            }
        }

        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // A visitor that does not implement IServiceAddressUsageVisitor fails this cast
                // with InvalidCastException, which is logged with the visitor and rethrown.
                Accept((IServiceAddressUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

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

            // Compares exact runtime types, so an instance of a subclass never equals a base
            // instance, even when both hold the same expression.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExpressionServiceAddressUsage) other);
        }

        public override int GetHashCode()
        {
            // Uses only the expression, matching the protected Equals, so instances that compare
            // equal also hash alike.
            return (expression != null ? expression.GetHashCode() : 0) * 397;
        }

        public override string ToString()
        {
            return string.Format("Expression: {0}, UsageLocation: {1}", Expression, UsageLocation);
        }

        protected bool Equals(ExpressionServiceAddressUsage other)
        {
            return Equals(expression, other.expression);
        }
    }
}
