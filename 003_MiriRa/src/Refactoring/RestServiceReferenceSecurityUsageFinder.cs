/*
 * Finds the security parameters of a REST service process that name the security definition a
 * ServiceSecurityUsageSearchCriterion is looking for. FindUsages walks the process's
 * RestSecurityParameters and asks the criterion, held since construction, whether each parameter's
 * definition name and the process's service reference match. Each hit is wrapped in a
 * ServiceSecurityUsage located at that parameter. Errors are logged with the criterion and
 * rethrown.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Implementation of usage finder that searches for <see cref="IRestSecurityDefinition"/>
    /// </summary>
    public class RestServiceReferenceSecurityUsageFinder : ModelDefinitionUsageFinder<IRestServiceProcessDefinition>
    {
        #region Fields
        
        /// <summary>
        /// The service security usage search criterion
        /// </summary>
        private readonly ServiceSecurityUsageSearchCriterion mServiceSecurityUsageSearchCriterion;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RestServiceReferenceSecurityUsageFinder" /> class.
        /// </summary>
        public RestServiceReferenceSecurityUsageFinder(ServiceSecurityUsageSearchCriterion serviceSecurityUsageSearchCriterion)
        {
            // Rejected here so FindUsages can use the criterion without checking it again.
            Guard.NullArgument(serviceSecurityUsageSearchCriterion, "serviceSecurityUsageSearchCriterion");

            mServiceSecurityUsageSearchCriterion = serviceSecurityUsageSearchCriterion;
        }

        #endregion

        #region ModelDefinitionUsageFinder Members

        /// <summary>
        /// Finds the usages that match this finder's usage criteria.
        /// </summary>
        /// <param name="restServiceProcessDefinition">The model definition.</param>
        /// <returns>A list of found usages.</returns>
        public override IList<IFoundUsage> FindUsages(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                // The guard sits inside the try, so a null process is logged with the criterion
                // before the exception leaves the method.
                Guard.NullArgument(restServiceProcessDefinition, "restServiceProcessDefinition");
                var foundUsagesInService = new List<IFoundUsage>();
                // A process with no security parameters returns an empty list.
                foreach (var restServiceSecurityParameter in restServiceProcessDefinition.RestSecurityParameters)
                {
                    UsageType usageType;
                    // Every parameter is checked against the process's own service reference. A
                    // reference that is not a REST reference makes this cast throw, and the catch
                    // below logs and rethrows that.
                    IRestServiceReferenceDefinition restServiceReferenceDefinition = (IRestServiceReferenceDefinition)restServiceProcessDefinition.ServiceReference;
                    // The criterion matches only when the name equals its security name and the
                    // reference Id equals the searched reference's Id. A parameter with the right
                    // name on a different service yields false.
                    if (mServiceSecurityUsageSearchCriterion.IsMatch(restServiceReferenceDefinition,
                        restServiceSecurityParameter.RestSecurityDefinition.Name, UsageLocationType.RestServiceSecurityParameter, out usageType))
                    {
                        // The location wraps the parameter itself, not the process.
                        ServiceSecurityUsageLocation usageLocation = new ServiceSecurityUsageLocation(restServiceSecurityParameter);
                        foundUsagesInService.Add(new ServiceSecurityUsage(restServiceSecurityParameter.RestSecurityDefinition,
                            usageLocation, usageType));
                    }
                }

                return foundUsagesInService;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of service security [{0}]", mServiceSecurityUsageSearchCriterion);
                throw;
            }
        }

        #endregion
    }
}
