/*
 * Checks a single service process definition against a service-address criterion, using the
 * address the definition references and its service reference definition. The result holds at most
 * one ServiceAddressUsage. That usage is located at the definition itself and tagged with the
 * usage type the criterion reports.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Reports a service process definition as a usage when its own service reference and address
    /// match the criterion. Applies to SOAP, REST and gRPC service processes.
    /// </summary>
    public class ServiceAddressProcessDefinitionServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IWebServiceProcessDefinition>
    {
        private readonly ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion;

        public override ModelType[] ModelTypes
        {
            // A new array is built on each read, so a caller that changes the returned array does
            // not affect later reads.
            get { return new[] { ModelType.SoapServiceProcess, ModelType.RestServiceProcess, ModelType.GrpcServiceProcess }; }
        }

        public ServiceAddressProcessDefinitionServiceReferenceUsageFinder(
            ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion)
        {
            this.serviceAddressUsageSearchCriterion = serviceAddressUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IWebServiceProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var results = new List<IFoundUsage>();
                var serviceReferenceDefinition = modelDefinition.ServiceReference;
                // A definition with no service reference or no address gives an empty list, since
                // both values are needed for the match below.
                var serviceAddress = modelDefinition.ServiceAddressProcessReference.ServiceAddress;

                UsageType usageType;
                if (serviceReferenceDefinition != null
                    && serviceAddress != null
                    && serviceAddressUsageSearchCriterion.IsMatch(serviceReferenceDefinition,
                                                                  serviceAddress,
                                                                  UsageLocationType.ServiceProcessDefinition,
                                                                  out usageType))
                {
                    results.Add(new ServiceAddressUsage(serviceAddress,
                        new ServiceProcessDefinitionUsageLocation(modelDefinition),
                        usageType));
                }

                // Either empty or holding the one usage added above; a new list is built on each
                // call.
                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding service reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
