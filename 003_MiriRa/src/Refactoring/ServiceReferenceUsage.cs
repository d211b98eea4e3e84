namespace MiriRa.Refactoring
{
    using System;
    using Renravel.Common;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.WebService;

    /// <summary>
    /// A found usage of a service reference definition (<see cref="IServiceReferenceDefinition"/>)
    /// based on a <see cref="ServiceReferenceUsageSearchCriterion"/>.
    /// </summary>
    public class ServiceReferenceUsage : IFoundUsage<IServiceReferenceUsageVisitor>
    {
        /// <summary>
        /// None of the constructor arguments are checked; a null definition makes DisplayName
        /// throw.
        /// </summary>
        private readonly IServiceReferenceDefinition m_ServiceReferenceDefinition;
        private readonly IUsageLocation m_UsageLocation;
        private readonly UsageType m_UsageType;

        private bool m_IsPassive;

        /// <summary>
        /// Gets a value indicating whether this instance is passive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is passive; otherwise, <c>false</c>.
        /// </value>
        public bool IsPassive
        {
            get { return m_IsPassive; }
            set { m_IsPassive = value; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            // Shows the qualified name of the reference rather than the location, so usages at
            // different places share one display name.
            get { return ServiceReferenceDefinition.QualifiedName; }
        }

        /// <summary>
        /// Gets the usage location of the found usage.
        /// </summary>
        public IUsageLocation UsageLocation
        {
            get { return m_UsageLocation; }
        }

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        /// <value>
        /// The type of the usage.
        /// </value>
        public UsageType UsageType
        {
            get { return m_UsageType; }
        }

        /// <summary>
        /// Gets the service reference definition which caused the found usage.
        /// </summary>
        public IServiceReferenceDefinition ServiceReferenceDefinition
        {
            get { return m_ServiceReferenceDefinition; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceUsage"/> class.
        /// </summary>
        /// <param name="serviceReferenceDefinition">The service reference definition found.</param>
        /// <param name="usageLocation">The usage location in which the service reference definition was detected.</param>
        /// <param name="usageType">The usage type.</param>
        public ServiceReferenceUsage(IServiceReferenceDefinition serviceReferenceDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            m_ServiceReferenceDefinition = serviceReferenceDefinition;
            m_UsageType = usageType;
            m_UsageLocation = usageLocation;
        }

        /// <summary>
        /// Allows the specified visitor to visit this instance.
        /// </summary>
        /// <param name="visitor">The visitor allowed on this instance.</param>
        public void Accept(IServiceReferenceUsageVisitor visitor)
        {
            try
            {
                // A null visitor throws here, and the exception is logged and rethrown.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "[{0}] visiting [{1}]", visitor, this);
                throw;
            }
        }

        /// <summary>
        /// Allows the specified visitor to visit this instance.
        /// </summary>
        /// <param name="usageVisitor">The visitor allowed on this instance.</param>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException for a visitor that is not an
                // IServiceReferenceUsageVisitor.
                Accept((IServiceReferenceUsageVisitor)usageVisitor);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Equals is not overridden, so two usages are equal only if they are the same
            // instance, even when this text is the same.
            return $"{nameof(ServiceReferenceDefinition)}: {ServiceReferenceDefinition}, {nameof(UsageLocation)}: {UsageLocation}, {nameof(UsageType)}: {UsageType}";
        }
    }
}
