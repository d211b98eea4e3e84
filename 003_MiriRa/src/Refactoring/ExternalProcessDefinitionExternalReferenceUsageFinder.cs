/*
 * Checks whether an external process definition points at the external reference being searched
 * for. FindUsages reads the definition's ExternalReference and, if it is set, lets the shared
 * search criterion decide the match and the usage type for an external-process-definition
 * location. The result holds at most one usage.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.ExternalService;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ExternalProcessDefinitionExternalReferenceUsageFinder : ModelDefinitionUsageFinder<IExternalProcessDefinition>
    {
        readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;

        public ExternalProcessDefinitionExternalReferenceUsageFinder(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IExternalProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var usages = new List<IFoundUsage>();

                var externalReferenceDefinition = modelDefinition.ExternalReference;
                UsageType usageType;
                // A definition with no external reference is skipped before IsMatch runs, so the
                // criterion never receives null.
                if (externalReferenceDefinition != null && _externalReferenceUsageSearchCriterion.IsMatch(externalReferenceDefinition, UsageLocationType.ExternalProcessDefinition, out usageType))
                {
                    usages.Add(new ExternalReferenceUsage(externalReferenceDefinition, new ExternalProcessDefinitionUsageLocation(modelDefinition), usageType));
                }

                return usages;
            }
            catch (Exception e)
            {
                // The failure is logged with the definition for context, then rethrown so the
                // caller's search still fails.
                ExceptionLogger.LogException(e, "finding external reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
