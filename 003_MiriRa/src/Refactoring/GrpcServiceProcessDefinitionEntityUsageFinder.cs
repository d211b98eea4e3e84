/*
 * Finds where a chosen entity is used as the data type of a gRPC service process's parameters.
 * Input parameters are scanned before output parameters, and each is checked against the entity
 * search criterion. Every match becomes an EntityUsage located at that process and parameter. All
 * matches are appended to one list in scan order.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Entity;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using WebService;
    using WebService.Interface;

    public class GrpcServiceProcessDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IGrpcServiceProcessDefinition>
    {
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GrpcServiceProcessDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages([NotNull]IGrpcServiceProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var foundUsages = new List<IFoundUsage>();
                // Inputs are scanned first, so in the returned list input-parameter matches
                // precede output-parameter matches.
                this.FindMatchingParameterUsages(modelDefinition, modelDefinition.InputParameters, foundUsages);
                this.FindMatchingParameterUsages(modelDefinition, modelDefinition.OutputParameters, foundUsages);

                return foundUsages;
            }
            catch (Exception exception)
            {
                // Logs the searched entity and the definition for context, then rethrows.
                ExceptionLogger.LogException(
                    exception,
                    "finding entity usages of [{0}] in [{1}]",
                    this.entityUsageSearchCriterion.EntityToFind,
                    modelDefinition);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindMatchingParameterUsages(
            IGrpcServiceProcessDefinition modelDefinition,
            IEnumerable<GrpcServiceProcessParameter> parameters,
            IList<IFoundUsage> foundUsages)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (var parameter in parameters)
                {
                    UsageType usageType;
                    IEntityDefinition entityDefinition;
                    // IsMatch reports the usage kind and an entity definition through its out
                    // parameters. The recorded usage uses that returned definition, not the
                    // searched entity directly.
                    if (this.entityUsageSearchCriterion.IsMatch(parameter.DataType, out usageType, out entityDefinition))
                    {
                        // The location pairs the process definition with the specific parameter,
                        // so two matching parameters yield two separate usages.
                        foundUsages.Add(new EntityUsage(entityDefinition, new GrpcProcessParameterUsageLocation(modelDefinition, parameter), usageType));
                    }
                }
            }
        }
    }
}
