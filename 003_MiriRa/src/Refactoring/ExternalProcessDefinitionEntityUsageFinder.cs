/*
 * Collects entity usages from an external process definition's parameters by testing each
 * parameter's data type against a shared EntityUsageSearchCriterion. FindUsages scans the input
 * parameters and then the output parameters into one list, so input matches come before output
 * matches. Each matching parameter yields one EntityUsage located at that parameter.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Searches for entity usages in external process definition input and output parameters that match specified entity search criterion.
    /// </summary>
    public class ExternalProcessDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IExternalProcessDefinition>
    {
        /// <summary>
        /// The criterion is shared across all parameter checks. Its descendant-type set is computed
        /// the first time a match is tested and then cached, so reusing one instance does that
        /// lookup only once.
        /// </summary>
        private readonly EntityUsageSearchCriterion _entityUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessDefinitionEntityUsageFinder" /> class using the specified entity usage match
        /// criterion.
        /// </summary>
        /// <param name="entityUsageSearchCriterion">Specify the entity usage match criterion.</param>
        public ExternalProcessDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            _entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        /// <summary>
        /// Overridden. See <see cref="IModelDefinitionUsageFinder.FindUsages" />.
        /// </summary>
        public override IList<IFoundUsage> FindUsages([NotNull] IExternalProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var results = new List<IFoundUsage>();
                searchParameterCollection(modelDefinition.InputParameters, results);
                searchParameterCollection(modelDefinition.OutputParameters, results);
                return results;
            }
            catch (Exception ex)
            {
                // Logs the searched entity and the definition for context, then rethrows with a
                // bare throw so the original stack trace is kept.
                ExceptionLogger.LogException(ex, "finding entity usages of [{0}] in [{1}]",
                    _entityUsageSearchCriterion.EntityToFind, modelDefinition);
                throw;
            }
        }

        private void searchParameterCollection(ExternalProcessParameterCollection parameters,
            IList<IFoundUsage> results)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (ExternalProcessParameter parameter in parameters)
                {
                    UsageType usageType;
                    IEntityDefinition matchingEntityDefinition;
                    // Matches when the data type's inner type is the entity's own type (Explicit)
                    // or one of its descendant types (Descendant). For example, under a criterion
                    // for A, a parameter typed as entity B derived from A gives Descendant, with
                    // matchingEntityDefinition set to B.
                    if (_entityUsageSearchCriterion.IsMatch(parameter.DataType, out usageType,
                        out matchingEntityDefinition))
                    {
                        results.Add(
                            new EntityUsage(matchingEntityDefinition,
                                new ExternalProcessParameterUsageLocation(parameter), usageType));
                    }
                }
            }
        }
    }
}
