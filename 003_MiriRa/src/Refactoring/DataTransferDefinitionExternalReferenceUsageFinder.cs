/*
 * Checks whether a data transfer definition was produced from an external reference. If that
 * reference satisfies the search criterion given at construction, it is reported as one usage
 * located on the data transfer definition. The criterion is held for the finder's lifetime, and
 * each FindUsages call builds its own list, so results from separate calls do not affect each
 * other.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using System.Collections.Generic;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class DataTransferDefinitionExternalReferenceUsageFinder : ModelDefinitionUsageFinder<IDataTransferDefinition>
    {
        private readonly ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion;

        public DataTransferDefinitionExternalReferenceUsageFinder(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            this.externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IDataTransferDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));
                var foundUsages = new List<IFoundUsage>();
                // Only an Originator that is an external reference can yield a usage; any other
                // originator, null included, fails the is test and leaves the list empty.
                if (modelDefinition.Originator is IExternalReferenceDefinition)
                {
                    var externalReferenceDefinition = (IExternalReferenceDefinition)modelDefinition.Originator;
                    UsageType usageType;
                    // The criterion decides whether the reference matches and also supplies the
                    // usage type to record.
                    if (externalReferenceUsageSearchCriterion.IsMatch(externalReferenceDefinition, UsageLocationType.DataTransferDefinition, out usageType))
                    {
                        foundUsages.Add(new ExternalReferenceUsage(externalReferenceDefinition, new DataTransferDefinitionUsageLocation(modelDefinition), usageType));
                    }
                }
                // Holds zero or one entry.
                return foundUsages;
            }
            catch (System.Exception exception)
            {
                // The definition is logged for context, and throw rethrows the same exception with
                // its stack trace intact.
                ExceptionLogger.LogException(exception, "finding external reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
