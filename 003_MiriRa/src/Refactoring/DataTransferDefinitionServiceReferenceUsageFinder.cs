namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.DataTransfer;
    using MiriRa.WebService;

    /// <summary>
    /// Implements a usage finder for <see cref="IDataTransferDefinition">data transfer definitions</see>.
    /// </summary>
    public class DataTransferDefinitionServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IDataTransferDefinition>
    {
        /// <summary>
        /// The criterion is not checked for null here; a null one fails only in FindUsages, and
        /// only when the data transfer has a service reference originator.
        /// </summary>
        private readonly ServiceReferenceUsageSearchCriterion m_ServiceReferenceUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferDefinitionServiceReferenceUsageFinder"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        public DataTransferDefinitionServiceReferenceUsageFinder(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Finds usages of the <see cref="IServiceReferenceDefinition"/> defined by the <see cref="SearchCriterion"/>
        /// in the specified <see cref="IDataTransferDefinition"/>.
        /// </summary>
        /// <param name="modelDefinition">The data transfer definition.</param>
        /// <returns>
        /// A list of usages found.
        /// </returns>
        public override IList<IFoundUsage> FindUsages([NotNull] IDataTransferDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();
                // Only an originator that is a service reference definition is considered; any
                // other originator, or none, yields an empty list.
                var serviceReference = modelDefinition.Originator as IServiceReferenceDefinition;
                if (serviceReference != null
                    && m_ServiceReferenceUsageSearchCriterion.IsMatch(serviceReference, UsageLocationType.DataTransferDefinition, out var usageType))
                {
                    // The location is the data transfer definition itself, not the service
                    // reference it points to.
                    foundUsages.Add(new ServiceReferenceUsage(serviceReference, new DataTransferDefinitionUsageLocation(modelDefinition), usageType));
                }

                return foundUsages;
            }
            catch (Exception exception)
            {
                // Logged with the definition being searched, then rethrown so the whole search
                // sees the failure.
                ExceptionLogger.LogException(exception, "finding service reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
