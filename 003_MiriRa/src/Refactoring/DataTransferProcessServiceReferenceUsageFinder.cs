namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.DataTransfer;
    using MiriRa.Process;
    using MiriRa.WebService;

    /// <summary>
    /// Implements a usage finder for process definitions of type <see cref="ProcessClassificationType.DataTransfer"/>.
    /// </summary>
    public class DataTransferProcessServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        /// <summary>
        /// The criterion is not checked for null; a null one fails only when a matching data
        /// transfer process is reached.
        /// </summary>
        private readonly ServiceReferenceUsageSearchCriterion m_ServiceReferenceUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferProcessServiceReferenceUsageFinder"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        public DataTransferProcessServiceReferenceUsageFinder(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Finds usages of the <see cref="IServiceReferenceDefinition"/> defined by the <see cref="SearchCriterion"/>
        /// in the specified <see cref="IProcessDefinition"/>.
        /// </summary>
        /// <param name="modelDefinition">The data transfer process definition.</param>
        /// <returns>
        /// A list of usages found.
        /// </returns>
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();

                // Processes of any other classification always give an empty list.
                if (modelDefinition.Classification == ProcessClassificationType.DataTransfer)
                {
                    // A data transfer process is matched through the data transfer that owns it;
                    // with no such owner nothing is reported.
                    var dataTransferDefinition = modelDefinition.Owner as IDataTransferDefinition;
                    if (dataTransferDefinition != null)
                    {
                        var serviceReference = dataTransferDefinition.Originator as IServiceReferenceDefinition;
                        UsageType usageType;
                        if (serviceReference != null
                            && m_ServiceReferenceUsageSearchCriterion.IsMatch(serviceReference, UsageLocationType.ProcessDefinition, out usageType))
                        {
                            // The usage is placed on the process, so the same originator shows up
                            // again under its data transfer definition.
                            foundUsages.Add(new ServiceReferenceUsage(serviceReference, new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                        }
                    }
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
