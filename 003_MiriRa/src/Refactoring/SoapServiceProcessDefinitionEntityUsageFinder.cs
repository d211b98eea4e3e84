/*
 * Finds where a chosen entity is used as the data type of a SOAP service process's parameters.
 * Input parameters are scanned before output parameters, and each is checked against the entity
 * search criterion. Every match becomes an EntityUsage located at that process and parameter. All
 * matches are appended to one shared list in scan order.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Entity;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using WebService;
    using WebService.Interface;

    public class SoapServiceProcessDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<ISoapServiceProcessDefinition>
    {
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public SoapServiceProcessDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages([NotNull]ISoapServiceProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();
                // Inputs first, so input-parameter matches precede output-parameter matches in the
                // result.
                this.FindUsages(modelDefinition, modelDefinition.InputParameters, foundUsages);
                this.FindUsages(modelDefinition, modelDefinition.OutputParameters, foundUsages);

                return foundUsages;
            }
            catch (Exception exception)
            {
                // Logs the searched entity and the definition being scanned, then rethrows.
                ExceptionLogger.LogException(
                    exception,
                    "finding entity usages of [{0}] in [{1}]",
                    this.entityUsageSearchCriterion.EntityToFind,
                    modelDefinition);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindUsages(ISoapServiceProcessDefinition modelDefinition, IEnumerable<SoapServiceProcessParameter> parameters, IList<IFoundUsage> foundUsages)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (var parameter in parameters)
                {
                    UsageType usageType;
                    IEntityDefinition entityDefinition;
                    // On a match, the out parameters supply the usage kind and the entity
                    // definition to record.
                    if (this.entityUsageSearchCriterion.IsMatch(parameter.DataType, out usageType, out entityDefinition))
                    {
                        // Each matching parameter gets its own location built from the process
                        // definition and that parameter.
                        foundUsages.Add(new EntityUsage(entityDefinition, new SoapProcessParameterUsageLocation(modelDefinition, parameter), usageType));
                    }
                }
            }
        }
    }
}
