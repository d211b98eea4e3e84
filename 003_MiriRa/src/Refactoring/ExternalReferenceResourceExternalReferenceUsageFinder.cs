/*
 * Finds usages of an external reference inside an external reference resource. FindUsages asks
 * ExternalReferenceDefinitionService for the definitions that correspond to the resource within
 * the supplied operating context. When exactly one definition comes back, the search criterion
 * decides whether it matches at a resource location. The resulting usage's location records both
 * the resource and the resolved definition. ModelResourceTypes tells callers which resource kind
 * this finder handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class ExternalReferenceResourceExternalReferenceUsageFinder : ModelDefinitionResourceUsageFinder<IExternalReferenceResource>
    {
        readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;
        /// <summary>
        /// Passed unchanged to the definition lookup on every search.
        /// </summary>
        readonly IOperatingContext _operatingContext;

        public override ModelResourceType[] ModelResourceTypes
        {
            // This finder applies only to external reference resources.
            get { return new ModelResourceType[] { ModelResourceType.ExternalReferenceResourceDefinition }; }
        }

        public ExternalReferenceResourceExternalReferenceUsageFinder([NotNull] ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion,  [NotNull] IOperatingContext operatingContext)
        {
            Guard.NullArgument(externalReferenceUsageSearchCriterion, "externalReferenceUsageSearchCriterion");
            Guard.NullArgument(operatingContext, "operatingContext");
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
            _operatingContext = operatingContext;
        }

        public override IList<IFoundUsage> FindUsages(IExternalReferenceResource externalReferenceResource)
        {
            try
            {
                Guard.NullArgument(externalReferenceResource, "externalReferenceResource");
                var usages = new List<IFoundUsage>();

                // ToList materialises the lookup once, so Count and First do not enumerate it
                // twice.
                var externalReferenceDefinitions = ExternalReferenceDefinitionService.Current.FindExternalReferenceDefinitions(externalReferenceResource, _operatingContext).ToList();
                // Zero matching definitions, or more than one, leave the list empty. A resource is
                // reported only when it resolves to a single definition.
                if (externalReferenceDefinitions.Count == 1)
                {
                    UsageType usageType;
                    var externalReferenceDefinition = externalReferenceDefinitions.First();
                    // A null single entry is skipped as well, so IsMatch never sees null.
                    if (externalReferenceDefinition != null && _externalReferenceUsageSearchCriterion.IsMatch(externalReferenceDefinition, UsageLocationType.ExternalReferenceResource, out usageType))
                    {
                        usages.Add(new ExternalReferenceUsage(externalReferenceDefinition, new ExternalReferenceResourceUsageLocation(externalReferenceResource, externalReferenceDefinition), usageType));
                    }
                }

                return usages;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding external reference resource usages in [{0}]", externalReferenceResource);
                throw;
            }
        }
    }
}
