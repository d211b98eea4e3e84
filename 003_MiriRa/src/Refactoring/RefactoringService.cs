using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using MiriRa.Common;
using MiriRa.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Retrieves version control information for refactoring.
    /// </summary>
    [Renravel.Common.Attribute.Singleton]
    public class RefactoringService : IRefactoringService
    {
        /// <summary>
        /// Gets the current refactoring service.
        /// </summary>
        public static IRefactoringService Current => ServiceFactory.Current.GetSingleton<IRefactoringService>();

        /// <summary>
        /// The current version control information for the usages.
        /// </summary>
        /// <param name="usages">The usages to check.</param>
        /// <returns>A dictionary mapping model definitions to version control statuses.</returns>
        public Dictionary<IModelDefinition, VersionControlStatus> RetrieveVersionControlStatuses(IEnumerable<IFoundUsage> usages)
        {
            try
            {
                // Several usages in one model collapse to a single entry by Id, so three usages in
                // the same model yield one status lookup. Keys are cast back to IModelDefinition
                // to match the return type.
                return ProjectLocationService.Current.GetVersionControlStatuses
                (
                    ProjectDefinition.Current,
                    usages.Select(foundUsage => foundUsage.UsageLocation.ModelDefinition).Where(model => model != null).DistinctBy(model => model.Id)
                )
                .ToDictionary(entry => (IModelDefinition)entry.Key, entry => entry.Value);
            }
            catch (Exception ex)
            {
                // The exception is logged with context and rethrown with `throw;` so callers still
                // see the original stack trace.
                ExceptionLogger.LogException(ex, "retrieving version control statuses for usages");
                throw;
            }
        }

        /// <summary>
        /// Retrieves version control information for refactoring targets.
        /// </summary>
        /// <param name="refactoringTargets">The refactoring targets to check.</param>
        /// <returns>A dictionary mapping refactoring targets to version control statuses.</returns>
        public Dictionary<IEditableComponent, VersionControlStatusInfo> RetrieveVersionControlStatuses(IEnumerable<IRefactoringTargetUsage> refactoringTargets)
        {
            try
            {
                // Models and resources go into one list so that a single status query covers both
                // kinds of component.
                var models = new List<IEditableComponent>();
                // The targets are materialized once because they are enumerated twice below.
                var usageTargets = refactoringTargets.ToList();

                // Retrieve models and resources in the refactoring targets.
                models.AddRange(usageTargets
                    .Where(refactoringTarget => refactoringTarget.Usage.UsageLocation.ModelDefinition != null)
                    .Select(refactoringTarget => refactoringTarget.Usage.UsageLocation.ModelDefinition)
                    .ToList());
                // Resources are appended after models. When a model and a resource share an Id,
                // DistinctBy keeps the model, since it comes first. Targets whose location has no
                // model or resource are left out.
                models.AddRange(usageTargets
                    .Where(refactoringTarget => refactoringTarget.Usage.UsageLocation.ModelDefinitionResource != null)
                    .Select(refactoringTarget => refactoringTarget.Usage.UsageLocation.ModelDefinitionResource)
                    .ToList());

                // The query sees each Id only once, even if many targets point at the same
                // component.
                return ProjectLocationService.Current.GetVersionControlStatusInfo
                (
                    ProjectDefinition.Current,
                    models.DistinctBy(model => model.Id)
                )
                .ToDictionary(entry => entry.Key, entry => entry.Value);
            }
            catch (Exception ex)
            {
                // The exception is logged with context and rethrown unchanged.
                ExceptionLogger.LogException(ex, "retrieving version control statuses for refactoring targets");
                throw;
            }
        }
    }
}
