namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.WebService;

    /// <summary>
    /// Implements a usage finder for (<see cref="IWebServiceProcessDefinition"/>).
    /// </summary>
    public class ServiceProcessDefinitionServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IWebServiceProcessDefinition>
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
            get { return new[] { ModelType.SoapServiceProcess, ModelType.RestServiceProcess, ModelType.GrpcServiceProcess }; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceProcessDefinitionServiceReferenceUsageFinder"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        public ServiceProcessDefinitionServiceReferenceUsageFinder(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            // The criterion is not checked for null, unlike in the service reference definition
            // finder.
            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Finds usages of the <see cref="IServiceReferenceDefinition"/> defined by the <see cref="SearchCriterion"/>
        /// in the specified <see cref="IWebServiceProcessDefinition"/>.
        /// </summary>
        /// <param name="modelDefinition">The web service process definition.</param>
        /// <returns>
        /// A list of usages found.
        /// </returns>
        public override IList<IFoundUsage> FindUsages([NotNull] IWebServiceProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();
                // A web service process without a service reference yields an empty list.
                var serviceReference = modelDefinition.ServiceReference;
                UsageType usageType;
                if (serviceReference != null
                    && m_ServiceReferenceUsageSearchCriterion.IsMatch(serviceReference, UsageLocationType.ServiceProcessDefinition, out usageType))
                {
                    // The location is the service process, so changes to the reference can be
                    // traced to each process that calls it.
                    foundUsages.Add(new ServiceReferenceUsage(serviceReference, new ServiceProcessDefinitionUsageLocation(modelDefinition), usageType));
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
