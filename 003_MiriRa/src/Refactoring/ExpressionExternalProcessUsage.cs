/*
 * Records that an expression refers to an external process, together with the place it was found
 * and the usage type assigned by the criterion. Usages are handled through a visitor. The
 * non-generic IFoundUsage.Accept casts its visitor to IExternalProcessUsageVisitor and forwards to
 * the typed Accept, which calls back Visit with this instance. Equality and hashing look only at
 * the expression, so two usages of the same expression at different locations count as equal.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    public class ExpressionExternalProcessUsage : IFoundUsage<IExternalProcessUsageVisitor>
    {
        private readonly IExpression expression;

        private readonly IUsageLocation usageLocation;

        private readonly UsageType usageType;

        public bool IsPassive { get; set; }

        public UsageType UsageType => usageType;

        public IUsageLocation UsageLocation => usageLocation;

        public string DisplayName
        {
            get
            {
                // The display name is the expression's string form.
                return System.Convert.ToString(Expression);
            }
        }

        public IExpression Expression => expression;

        public ExpressionExternalProcessUsage([NotNull] IExpression expression, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(expression, nameof(expression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));
            this.expression = expression;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // A visitor of another kind makes this cast throw InvalidCastException, which is
                // logged and rethrown.
                Accept((IExternalProcessUsageVisitor)usageVisitor);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        public void Accept(IExternalProcessUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("Expression: {0}, UsageLocation: {1}", Expression, UsageLocation);
        }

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
            // The exact type comparison means an instance of a derived type never equals an
            // instance of this type, even when both hold the same expression.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return Equals((ExpressionExternalProcessUsage)other);
        }

        public override int GetHashCode()
        {
            // The hash uses only Expression, matching Equals. For example, the same expression
            // recorded at two locations gives the same hash, as equal objects must.
            return ((Expression != null) ? Expression.GetHashCode() : 0) * 397;
        }

        protected bool Equals(ExpressionExternalProcessUsage other)
        {
            // object.Equals handles a null on either side before calling the expression's own
            // Equals.
            return object.Equals(Expression, other.Expression);
        }
    }
}
