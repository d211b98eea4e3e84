using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.Analysis
{
    /// <summary>
    /// Service carrying the full responsibility for validating a project's composition
    /// </summary>
    [Singleton]
    public class ProjectCompositionValidationService: IProjectCompositionValidationService
    {
        /// <summary>
        /// Gets the currently active instance of <see cref="IProjectCompositionValidationService"/>
        /// </summary>
        public static IProjectCompositionValidationService Current => ServiceFactory.Current.GetSingleton<IProjectCompositionValidationService>();

        /// <summary>
        /// Performs a validation of the composition of the specified project definition
        /// </summary>
        /// <param name="projectDefinition">The project definition to validate</param>
        /// <param name="dependencies">Collection of non-core model definitions the project definition depends upon</param>
        /// <returns>Collection with the validation results</returns>
        public IEnumerable<CompositionValidationResult> ValidateProject(IProjectDefinition projectDefinition, IEnumerable<IModelDefinition> dependencies)
        {
            try
            {
                var results = new List<CompositionValidationResult>();
                // Only entity definitions among the dependencies take part; other model
                // definitions are ignored.
                validateEntityNames(results, projectDefinition, dependencies.OfType<IEntityDefinition>());
                return results;
            }
            catch(Exception ex)
            {
                // The failure is logged with the project for context and rethrown unchanged, so
                // callers still see the original exception.
                ExceptionLogger.LogException(ex, "performing composition validation for project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Adds results to the supplied list and does nothing for projects that are not libraries.
        /// </summary>
        private void validateEntityNames(IList<CompositionValidationResult> results, IProjectDefinition project, IEnumerable<IEntityDefinition> dependencies)
        {
            try
            {
                //only interested in libraries
                if(project.ProjectType != ProjectType.Library)
                    return;

                //get all entity definitions used by the library
                var definitions = dependencies.ToHashSet();
                var library = project.ImplementationLibrary;
                // Project entities and dependency entities share one set, so an entity present in
                // both is grouped only once.
                definitions.AddRange(library.EntityDefinitions);

                //perform grouping by entity definition names
                foreach(var group in definitions.ToLookup(x => x.Name))
                {
                    IEntityDefinition baseDefinition = null;
                    foreach(var entityDefinition in group)
                    {
                        // The root is the farthest ancestor still sharing this entity's name; it
                        // is null when no ancestor in the graph matches, so a null root never sets
                        // the baseline until a later entity supplies one.
                        var ancestor = EntityDefinitionService.Current.FindAncestorGraph(entityDefinition).LastOrDefault(x => x.Name == entityDefinition.Name);
                        if(baseDefinition == null)
                            baseDefinition = ancestor;
                        else if(!Equals(baseDefinition, ancestor))
                        {
                            var message = string.Format("Invalid entities detected having the common name '{0}'.", group.Key);
                            var definitionsInvolved = group.ToList();
                            var result = new CompositionValidationResult(message, definitionsInvolved);
                            results.Add(result);
                            // Stops after the first mismatch so each name yields at most one
                            // result, which lists every entity in the group.
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating entity names in the project [{0}]", project);
                throw;
            }
        }
    }
}
