namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.WebService;

    /// <summary>
    /// Implements a usage finder for (<see cref="IServiceReferenceDefinition"/>).
    /// </summary>
    public class ServiceReferenceDefinitionServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IServiceReferenceDefinition>
    {
        private readonly ServiceReferenceUsageSearchCriterion m_ServiceReferenceUsageSearchCriterion;

        /// <summary>
        /// Gets the model types supported by the usage finder.
        /// </summary>
        /// <value>
        /// The model types supported by the usage finder.
        /// </value>
        public override ModelType[] ModelTypes
        {
            // These model types are returned by this finder in place of the inherited ones.
            get { return new[] { ModelType.ProcessAgent, ModelType.ServiceReference, ModelType.SystemSwitch }; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceDefinitionServiceReferenceUsageFinder"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        public ServiceReferenceDefinitionServiceReferenceUsageFinder([NotNull] ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            // Rejected at construction, so FindUsages can use the criterion without checking it.
            Guard.NullArgument(serviceReferenceUsageSearchCriterion, nameof(serviceReferenceUsageSearchCriterion));

            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Finds usages of the <see cref="IServiceReferenceDefinition"/> defined by the <see cref="SearchCriterion"/>
        /// in the specified <see cref="IServiceReferenceDefinition"/>.
        /// </summary>
        /// <param name="modelDefinition">The service reference definition.</param>
        /// <returns>
        /// A list of usages found.
        /// </returns>
        public override IList<IFoundUsage> FindUsages([NotNull] IServiceReferenceDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();
                UsageType usageType;
                // The definition is tested against itself, so the definition being sought is
                // reported as a usage of itself.
                if (m_ServiceReferenceUsageSearchCriterion.IsMatch(modelDefinition, UsageLocationType.ServiceReferenceDefinition, out usageType))
                {
                    // The definition is both the found reference and the location.
                    foundUsages.Add(new ServiceReferenceUsage(modelDefinition, new ServiceReferenceUsageLocation(modelDefinition), usageType));
                }

                return foundUsages;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding service reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
