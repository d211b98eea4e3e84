using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary>
    ///   A <see cref="IFoundUsage"/> for a <see cref="IViewElementContainerDefinition"/>.
    /// </summary>
    public class ViewElementContainerViewUsage : IFoundUsage<IViewUsageVisitor>
    {
        /// <summary>
        /// The passive flag is the only state that stays settable after construction. The
        /// constructor fixes the definition, location and type.
        /// </summary>
        private bool isPassive;
        private IUsageLocation usageLocation;
        private UsageType usageType;
        private IViewElementContainerDefinition viewElementContainerDefinition;

        /// <summary>
        /// Gets the display name of what found the usage.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // This reads the definition, which the constructor guards against null, so it does
                // not throw a NullReferenceException. The usage location is not checked and may be
                // null.
                return ViewElementContainerDefinition.QualifiedName;
            }
        }

        /// <summary>
        /// Gets or sets a bool indicating if this is a passive usage.
        /// </summary>
        public bool IsPassive
        {
            get
            {
                return isPassive;
            }
            set
            {
                isPassive = value;
            }
        }

        /// <summary>
        /// The <see cref="IViewElementContainerDefinition"/> that was found.
        /// </summary>
        public IViewElementContainerDefinition ViewElementContainerDefinition
        {
            get
            {
                return viewElementContainerDefinition;
            }
            private set
            {
                viewElementContainerDefinition = value;
            }
        }

        /// <summary>
        /// Gets the usage location.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get
            {
                return usageLocation;
            }
            private set
            {
                usageLocation = value;
            }
        }

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        public UsageType UsageType
        {
            get
            {
                return usageType;
            }
            private set
            {
                usageType = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewElementContainerDefinition">A non-null <see cref="IViewElementContainerDefinition"/>.</param>
        /// <param name="usageLocation">The location of the usage.</param>
        /// <param name="usageType">The type of the usage.</param>
        public ViewElementContainerViewUsage([NotNullAttribute] IViewElementContainerDefinition viewElementContainerDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            // Only the definition is guarded. A null location is accepted and is shown as empty by
            // ToString.
            Guard.NullArgument(viewElementContainerDefinition, "viewElementContainerDefinition");

            ViewElementContainerDefinition = viewElementContainerDefinition;

            this.UsageLocation = usageLocation;
            this.UsageType = usageType;
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <param name="visitor">A non-null <see cref="IViewUsageVisitor"/>.</param>
        public void Accept(IViewUsageVisitor visitor)
        {
            try
            {
                // A null visitor throws NullReferenceException here, which is logged and rethrown.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <param name="usageVisitor">A non-null <see cref="IUsageVisitor"/>.</param>
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // An explicit cast, so passing a visitor that is not an IViewUsageVisitor throws
                // InvalidCastException, which is logged and rethrown.
                Accept((IViewUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", usageVisitor);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("DisplayName: {0}, ViewDefinition: {1}, UsageLocation: {2}", DisplayName, ViewElementContainerDefinition, UsageLocation);
        }
    }
}
