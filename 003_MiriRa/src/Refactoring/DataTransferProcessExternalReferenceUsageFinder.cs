/*
 * Reports whether a data-transfer process is tied to the external reference being searched for.
 * FindUsages walks from the process to its owning data transfer, then to that transfer's
 * originator, and asks the shared search criterion whether that external reference matches at a
 * process-definition location. A match yields one usage; otherwise the list is empty.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class DataTransferProcessExternalReferenceUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;

        public DataTransferProcessExternalReferenceUsageFinder(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var usages = new List<IFoundUsage>();

                // Both conditions must hold, so the cast on the next line never yields null. Any
                // other classification or owner returns the empty list.
                if (modelDefinition.Classification == ProcessClassificationType.DataTransfer && modelDefinition.Owner is IDataTransferDefinition)
                {
                    var dataTransferDefinition = modelDefinition.Owner as IDataTransferDefinition;
                    // A transfer whose originator is not an external reference definition, or is
                    // null, produces no usage.
                    var externalReferenceDefinition = dataTransferDefinition.Originator as IExternalReferenceDefinition;
                    if (externalReferenceDefinition != null)
                    {
                        UsageType usageType;
                        if (_externalReferenceUsageSearchCriterion.IsMatch(externalReferenceDefinition, UsageLocationType.ProcessDefinition, out usageType))
                        {
                            usages.Add(new ExternalReferenceUsage(externalReferenceDefinition, new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                        }
                    }
                }

                return usages;
            }
            catch (Exception e)
            {
                // The failure is logged with the process for context and then rethrown unchanged,
                // so callers still see the original exception.
                ExceptionLogger.LogException(e, "finding external reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
