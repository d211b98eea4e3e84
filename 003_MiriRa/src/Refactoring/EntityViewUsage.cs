using System;
using MiriRa.Common;
using MiriRa.Entity;
using Attribute = Renravel.Common.Attribute;
using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents an individual view usage for an entity definition.
    /// </summary>
    public class EntityViewUsage : IFoundUsage<IViewUsageVisitor>
    {
        #region Variables

        private bool isPassive;
        /// <summary>
        /// The fields stay mutable, but their setters are private. After construction only
        /// IsPassive changes from outside.
        /// </summary>
        private IEntityDefinition entityDefinition;
        private IUsageLocation usageLocation;
        private UsageType usageType;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Returns the display name of the found view usage.
        /// </summary>
        public string DisplayName
        {
            // The qualified name is used so that entities with the same short name in different
            // scopes can be told apart in the list.
            get { return EntityDefinition.QualifiedName; }
        }

        /// <summary>
        /// Gets or sets if the <see cref="IFoundUsage"/> is passive.
        /// </summary>
        public bool IsPassive
        {
            get { return isPassive; }
            set { isPassive = value; }
        }
        /// <summary>
        /// Returns the entity containing the usage.
        /// </summary>
        public IEntityDefinition EntityDefinition
        {
            get { return entityDefinition; }
            private set { entityDefinition = value; }
        }

        /// <summary>
        /// Gets the <see cref="IUsageLocation"/> where the found usage has occurred.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
            private set { usageLocation = value; }
        }

        /// <summary>
        /// Gets the <see cref="UsageType"/> of how the <see cref="IFoundUsage"/> has been used.
        /// </summary>
        public UsageType UsageType
        {
            get { return usageType; }
            private set { usageType = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="entityDefinition">The <see cref="IEntityDefinition"/> that contains the found usage.</param>
        /// <param name="usageLocation">The <see cref="IUsageLocation" /> where the item was found.</param>
        /// <param name="usageType">The <see cref="UsageType"/> of how the <see cref="IFoundUsage"/> has been used.</param>
        public EntityViewUsage([Attribute.NotNull] IEntityDefinition entityDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            // Only entityDefinition is checked. usageLocation is accepted as given, including
            // null, so ToString and callers must allow for a null location here.
            Guard.NullArgument(entityDefinition, nameof(entityDefinition));

            EntityDefinition = entityDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }

        #endregion Constructors

        #region Methods

        #region Visitor

        /// <summary>
        /// Accepts the specified <paramref name="visitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="visitor">The <see cref="IViewUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        public void Accept(IViewUsageVisitor visitor)
        {
            try
            {
                // Double dispatch resolves to the entity overload of IViewUsageVisitor.Visit.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// Accepts the specified <paramref name="usageVisitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="usageVisitor">The <see cref="IUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast restricts this usage to IViewUsageVisitor. Any other visitor throws,
                // and that exception is logged and rethrown.
                Accept((IViewUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", usageVisitor);
                throw;
            }
        }
        #endregion Visitor

        #region Housekeeping Methods

        /// <summary>
        /// Gets a string representation of the <see cref="EntityViewUsage"/>.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            // DisplayName reads EntityDefinition.QualifiedName, so building this string depends on
            // the entity resolving its qualified name.
            return $"DisplayName: {DisplayName}, EntityDefinition: {EntityDefinition}, UsageLocation: {UsageLocation}";
        }

        #endregion Housekeeping Methods

        #endregion Methods
    }
}
