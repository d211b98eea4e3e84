/*
 * Collects entity usages from a REST service process definition by checking the data type of each
 * input and output parameter against one shared EntityUsageSearchCriterion. Input parameters are
 * searched before output parameters, and every match is appended to the same list as an
 * EntityUsage pointing at its parameter.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Searches for entity usages in REST process definition input and output parameters that match specified entity search criterion.
    /// </summary>
    public class RestServiceProcessDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IRestServiceProcessDefinition>
    {
        /// <summary>
        /// Because one criterion instance serves every parameter, its lazily built descendant-type
        /// set is computed once and reused for the rest of the search.
        /// </summary>
        private readonly EntityUsageSearchCriterion _entityUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestServiceProcessDefinitionEntityUsageFinder" /> class using the specified entity usage match
        /// criterion.
        /// </summary>
        /// <param name="entityUsageSearchCriterion">Specify the entity usage match criterion.</param>
        public RestServiceProcessDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            _entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        /// <summary>
        /// Overridden. See <see cref="IModelDefinitionUsageFinder.FindUsages" />.
        /// </summary>
        public override IList<IFoundUsage> FindUsages([NotNull] IRestServiceProcessDefinition modelDefinition)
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
                // Adds the searched entity and the definition to the logged message, then rethrows
                // with a bare throw so callers see the original exception and stack trace.
                ExceptionLogger.LogException(ex, "finding entity usages of [{0}] in [{1}]",
                    _entityUsageSearchCriterion.EntityToFind, modelDefinition);
                throw;
            }
        }

        private void searchParameterCollection(RestServiceProcessParameterCollection parameters,
            IList<IFoundUsage> results)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (RestServiceProcessParameter parameter in parameters)
                {
                    UsageType usageType;
                    IEntityDefinition matchingEntityDefinition;
                    // The parameter matches if its data type's inner type is the entity's type
                    // (usage Explicit) or a descendant of it (usage Descendant). The reported
                    // entity is the inner type's model definition, so a parameter typed as a
                    // derived entity B reports B, not the searched entity.
                    if (_entityUsageSearchCriterion.IsMatch(parameter.DataType, out usageType,
                        out matchingEntityDefinition))
                    {
                        results.Add(
                            new EntityUsage(matchingEntityDefinition,
                                new RestProcessParameterUsageLocation(parameter), usageType));
                    }
                }
            }
        }
    }
}
