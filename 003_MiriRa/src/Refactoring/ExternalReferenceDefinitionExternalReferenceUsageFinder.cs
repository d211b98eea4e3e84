/*
 * Tests an external reference definition itself against the search criterion. Unlike the
 * neighbouring finders, it does not walk to a related object. The definition is both the
 * referenced item and the location, so a match returns a single usage whose location wraps that
 * same definition.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class ExternalReferenceDefinitionExternalReferenceUsageFinder : ModelDefinitionUsageFinder<IExternalReferenceDefinition>
    {
        readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;

        public ExternalReferenceDefinitionExternalReferenceUsageFinder([NotNull] ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            // The criterion is required at construction, so FindUsages can call it without a null
            // check.
            Guard.NullArgument(externalReferenceUsageSearchCriterion, "externalReferenceUsageSearchCriterion");
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IExternalReferenceDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var usages = new List<IFoundUsage>();

                UsageType usageType;
                // The usage type comes back from the criterion as an out value and means something
                // only when IsMatch returns true.
                if (_externalReferenceUsageSearchCriterion.IsMatch(modelDefinition, UsageLocationType.ExternalReferenceDefinition, out usageType))
                {
                    usages.Add(new ExternalReferenceUsage(modelDefinition, new ExternalReferenceUsageLocation(modelDefinition), usageType));
                }

                return usages;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding external reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
