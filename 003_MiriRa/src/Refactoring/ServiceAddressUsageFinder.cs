/*
 * Looks for usages of one service address at its own definition, using whichever of two criteria
 * the object was constructed with. Each constructor sets one criterion and leaves the other null.
 * FindUsages tries the address criterion first and the service reference criterion second. Only
 * addresses owned by an IServiceReferenceDefinition can match, and the result is either empty or
 * holds one ServiceAddressUsage located at the address itself.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceAddressUsageFinder: ModelDefinitionResourceUsageFinder<IServiceAddress>
    {
        private readonly ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion;
        private readonly ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion;

        public override ModelResourceType[] ModelResourceTypes
        {
            get { return new ModelResourceType[1]; }
        }

        /// <summary>
        /// Used to search by address; leaves serviceReferenceUsageSearchCriterion null.
        /// </summary>
        public ServiceAddressUsageFinder(ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion)
        {
            Guard.NullArgument(serviceAddressUsageSearchCriterion, "serviceAddressUsageSearchCriterion");
            this.serviceAddressUsageSearchCriterion = serviceAddressUsageSearchCriterion;
        }

        /// <summary>
        /// Used to search by service reference; leaves serviceAddressUsageSearchCriterion null, so
        /// FindUsages always goes on to the else branch.
        /// </summary>
        public ServiceAddressUsageFinder(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            Guard.NullArgument(serviceReferenceUsageSearchCriterion, "serviceReferenceUsageSearchCriterion");
            this.serviceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages(IServiceAddress serviceAddress)
        {
            try
            {
                Guard.NullArgument(serviceAddress, "serviceAddress");
                var results = new List<IFoundUsage>();

                UsageType usageType;
                // An owner of any other type, or no owner, leaves the result empty.
                var webServiceDesignDefinition = serviceAddress.Owner as IServiceReferenceDefinition;

                if (webServiceDesignDefinition != null)
                {
                    // ServiceAddressDefinition tells the criterion that the match is on the
                    // address's own definition rather than on a process node or a service process.
                    if (serviceAddressUsageSearchCriterion != null
                        && serviceAddressUsageSearchCriterion.IsMatch(webServiceDesignDefinition, serviceAddress,
                                                                      UsageLocationType.ServiceAddressDefinition,
                                                                      out usageType))
                    {
                        var usageLocation = new ServiceAddressUsageLocation(serviceAddress);
                        results.Add(new ServiceAddressUsage(serviceAddress, usageLocation, usageType));
                    }
                    else if (serviceReferenceUsageSearchCriterion != null
                             && serviceReferenceUsageSearchCriterion.IsMatch(webServiceDesignDefinition,
                                                                          UsageLocationType.ServiceAddressDefinition,
                                                                          out usageType))
                    {
                        var usageLocation = new ServiceAddressUsageLocation(serviceAddress);
                        results.Add(new ServiceAddressUsage(serviceAddress, usageLocation, usageType));
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of service address [{0}]", serviceAddressUsageSearchCriterion);
                throw;
            }
        }
    }
}
