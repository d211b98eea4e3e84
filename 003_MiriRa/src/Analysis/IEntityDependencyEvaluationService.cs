/*
 * Declares entity dependency analysis over a set of library definitions, with each call scoped by
 * an operating context. Three evaluations return an EntityDependencyAnalysisResult: one for all
 * dependencies, one for property dependencies only and one for inheritance dependencies only. A
 * fourth method returns the entities themselves, ordered by inheritance.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.Analysis
{
  public interface IEntityDependencyEvaluationService
  {
    #region Methods

    EntityDependencyAnalysisResult EvaluateAllEntityDependencies(
      IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext
    );

    EntityDependencyAnalysisResult EvaluateEntityPropertyDependencies(
      IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext
    );

    EntityDependencyAnalysisResult EvaluateInheritanceDependencies(
      IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext
    );

    /// <summary>
    /// Returns an IList rather than a lazy sequence, so callers get an indexable, already
    /// materialized order.
    /// </summary>
    IList<IEntityDefinition> RetrieveEntitiesInInheritanceOrder(
      IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext
    );

    #endregion
  }
}
