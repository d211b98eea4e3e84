using System;

using MiriRa.Expression;

using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;
using Attribute = Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents an individual view element container node usage for an expression.
    /// </summary>
    public class ExpressionViewElementContainerNodeUsage : IFoundUsage<IViewElementContainerNodeUsageVisitor>
    {
        #region Variables

        /// <summary>
        /// The whole expression the usage sits in. Together with nodeUsageExpression it decides
        /// equality, so the same identifier inside two different root expressions gives two
        /// distinct usages.
        /// </summary>
        private readonly IExpression fullExpression;
        /// <summary>
        /// The identifier node inside fullExpression that matched the search criterion. This is the
        /// part a rename would target, while fullExpression is only shown to the user.
        /// </summary>
        private readonly IIdentifierExpression nodeUsageExpression;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// This is the only mutable state. It is left out of Equals and GetHashCode, so changing it
        /// never moves an instance inside a hash-based set.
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
        /// Gets the <see cref="Refactoring.UsageType"/> applied to the <see cref="IFoundUsage"/>.
        /// </summary>
        public UsageType UsageType
        {
            get { return usageType; }
        }

        /// <summary>
        /// Returns a <see cref="IExpression"/> that represents the <see cref="ExpressionViewElementContainerNodeUsage.NodeUsageExpression"/>.
        /// </summary>
        public IExpression FullExpression
        {
            get { return fullExpression; }
        }

        /// <summary>
        /// Gets the <see cref="IIdentifierExpression"/> that represents the <see cref="NodeUsageExpression"/>.
        /// </summary>
        public IIdentifierExpression NodeUsageExpression
        {
            get { return nodeUsageExpression; }
        }

        /// <summary>
        /// Gets the <see cref="IUsageLocation"/> where the expression was found..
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
            // Convert.ToString returns the expression's own ToString text. The constructor rejects
            // null, so this shows the whole expression and not just the matched identifier.
            get { return Convert.ToString(FullExpression); }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="fullExpression">The complete expression that represents the usage.</param>
        /// <param name="nodeUsageExpression">The specific <see cref="NodeUsageExpression"/> in the chain.</param>
        /// <param name="usageLocation">The location within the model definition the data was found.</param>
        public ExpressionViewElementContainerNodeUsage([Attribute.NotNull] IExpression fullExpression, [Attribute.NotNull] IIdentifierExpression nodeUsageExpression, [Attribute.NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // All three references are checked before any field is assigned. A null argument
            // therefore throws before a half-built usage can exist, and the getters never return
            // null.
            Guard.NullArgument(fullExpression, nameof(fullExpression));
            Guard.NullArgument(nodeUsageExpression, nameof(nodeUsageExpression));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.fullExpression = fullExpression;
            this.nodeUsageExpression = nodeUsageExpression;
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
                // The explicit cast throws InvalidCastException for a visitor of another usage
                // family. The catch below logs that and rethrows it, so the caller still sees the
                // failure.
                Accept((IViewElementContainerNodeUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                // Logging and then using a bare throw keeps the original stack trace. This lets a
                // failure be traced to this usage without swallowing it.
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Accepts the specified <paramref name="visitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="visitor">The <see cref="IViewElementContainerNodeUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        public void Accept(IViewElementContainerNodeUsageVisitor visitor)
        {
            try
            {
                // Double dispatch: visitor.Visit(this) picks the overload for this concrete usage
                // type, so visitors do not have to type-test the usages they receive.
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
        /// Gets a string representation of the <see cref="ExpressionViewElementContainerNodeUsage"/>.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            return $"NodeUsageExpression: {NodeUsageExpression}, UsageLocation: {UsageLocation}";
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current <see cref="ExpressionViewElementContainerNodeUsage"/>.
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
            // The exact runtime type is compared rather than using "is". A subclass instance is
            // therefore never equal to a base instance, and Equals stays symmetric.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return Equals((ExpressionViewElementContainerNodeUsage)other);
        }

        /// <summary>
        /// Serves as a hash function for <see cref="ExpressionViewElementContainerNodeUsage"/> objects.
        /// </summary>
        /// <returns>A hash code for <see cref="ExpressionViewElementContainerNodeUsage"/> objects.</returns>
        public override int GetHashCode()
        {
            // Only nodeUsageExpression is hashed. Equal usages must share nodeUsageExpression, so
            // they always get equal hashes, and two usages of one identifier under different roots
            // only collide. The null branch cannot occur once construction succeeds.
            return (nodeUsageExpression != null ? nodeUsageExpression.GetHashCode() : 0) * 397;
        }

        /// <summary>
        /// Determines if the specified <paramref name="other"/> <see cref="ExpressionViewElementContainerNodeUsage"/> is equal to the current <see cref="ExpressionViewElementContainerNodeUsage"/>.
        /// </summary>
        /// <param name="other">The other <see cref="ExpressionViewElementContainerNodeUsage"/> to compare with.</param>
        /// <returns><c>True</c> if the <see cref="ExpressionViewElementContainerNodeUsage"/> are equal.</returns>
        protected bool Equals(ExpressionViewElementContainerNodeUsage other)
        {
            // The static object.Equals is used, so each expression's own equality decides the
            // result. Usages with equal expressions compare equal even when they are separate
            // instances, which lets OrderedHashSet drop duplicates.
            return Equals(this.fullExpression, other.fullExpression) && Equals(this.nodeUsageExpression, other.nodeUsageExpression);
        }
        #endregion Housekeeping Methods

        #endregion Methods
    }
}
