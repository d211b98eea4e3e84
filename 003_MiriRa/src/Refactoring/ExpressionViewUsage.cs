using System;

using MiriRa.Expression;

using Attribute = Renravel.Common.Attribute;
using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents an individual usages.
    /// </summary>
    public class ExpressionViewUsage : IFoundUsage<IViewUsageVisitor>
    {
        #region Variables

        /// <summary>
        /// The whole expression that holds the view usage. It is the only state that decides
        /// equality and hashing.
        /// </summary>
        private readonly IExpression expression;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// IsPassive can be changed at any time because it takes no part in Equals or GetHashCode.
        /// </summary>
        private bool isPassive;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets or sets if the <see cref="IFoundUsage"/> is passive.
        /// </summary>
        public bool IsPassive
        {
            get { return isPassive; }
            set { isPassive = value; }
        }

        /// <summary>
        /// Gets the <see cref="UsageType"/> of how the <see cref="IFoundUsage"/> has been used.
        /// </summary>
        public UsageType UsageType
        {
            get { return usageType; }
        }

        /// <summary>
        /// Gets the unbroken (full) expression where the <see cref="ExpressionViewUsage" /> was found.
        /// </summary>
        public IExpression Expression
        {
            get { return expression; }
        }

        /// <summary>
        /// Gets the <see cref="IUsageLocation" /> where the item was found.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
        }

        /// <summary>
        /// Returns the display name of the found view usage.
        /// </summary>
        public string DisplayName
        {
            // Convert.ToString gives the expression's own text. The constructor rejects null, so
            // this is never an empty string produced by a null expression.
            get { return Convert.ToString(Expression); }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="expression">The new <see cref="IExpression" />.</param>
        /// <param name="usageLocation">The <see cref="IUsageLocation" /> where the item was found.</param>
        public ExpressionViewUsage([Attribute.NotNull] IExpression expression, [Attribute.NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // Both references are checked before assignment, so the read-only fields are never
            // null after construction.
            Guard.NullArgument(expression, nameof(expression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.expression = expression;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }
        #endregion Constructors

        #region Methods

        #region Visitor

        /// <summary>
        /// Accepts the specified <paramref name="usageVisitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="usageVisitor">The <see cref="IUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // Casting to IViewUsageVisitor fails for visitors from other usage families. The
                // failure is logged and rethrown.
                Accept((IViewUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Accepts the specified <paramref name="visitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="visitor">The <see cref="IViewUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        public void Accept(IViewUsageVisitor visitor)
        {
            try
            {
                // Double dispatch resolves to the expression overload of IViewUsageVisitor.Visit.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }
        #endregion Visitor

        #region Housekeeping Methods

        /// <summary>
        /// Gets a string representation of the <see cref="ExpressionViewUsage"/>.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            return $"Expression: {Expression}, UsageLocation: {UsageLocation}";
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current <see cref="ExpressionViewUsage"/>.
        /// </summary>
        /// <param name="other">The object to compare with.</param>
        /// <returns><c>True</c> if the objects are equal.</returns>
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
            // Comparing exact runtime types keeps Equals symmetric when subclasses exist.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return Equals((ExpressionViewUsage)other);
        }

        /// <summary>
        /// Serves as a hash function for <see cref="ExpressionViewUsage"/> objects.
        /// </summary>
        /// <returns>A hash code for <see cref="ExpressionViewUsage"/> objects.</returns>
        public override int GetHashCode()
        {
            // The hash depends only on expression, the same field that Equals compares. Equal
            // usages therefore hash the same even when their locations or usage types differ.
            return (expression != null ? expression.GetHashCode() : 0) * 397;
        }

        /// <summary>
        /// Determines if the specified <paramref name="other"/> <see cref="ExpressionViewUsage"/> is equal to the current <see cref="ExpressionViewUsage"/>.
        /// </summary>
        /// <param name="other">The other <see cref="ExpressionViewUsage"/> to compare with.</param>
        /// <returns><c>True</c> if the <see cref="ExpressionViewUsage"/> are equal.</returns>
        protected bool Equals(ExpressionViewUsage other)
        {
            // UsageLocation and UsageType are ignored here. The same expression reported from two
            // locations counts as one usage in a set, and whichever entry was added first is kept.
            return Equals(this.expression, other.expression);
        }
        #endregion Housekeeping Methods

        #endregion Methods
    }
}
