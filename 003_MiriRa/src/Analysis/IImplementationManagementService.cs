/*
 * Declares operations that relate a project's implementation library to its model. These cover
 * metrics, lookups of entities and view element packs with local changes, generation and removal
 * of extensions, and mapping of data types, entities and processes to their implementation
 * versions. Most methods take an IOperatingContext that scopes the query, and several also take
 * the implementation library explicitly. GenerateExtensions and RemoveExtensions each come as a
 * pair of overloads, one for entities and one for view element packs.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Analysis
{
  public interface IImplementationManagementService
  {
    #region Methods

    ProjectMetrics CalculateMetrics(IProjectDefinition projectDefinition);

    /// <summary>
    /// Returns an IList of entities and takes an operating context, while the view element pack
    /// counterpart returns IEnumerable and takes no context.
    /// </summary>
    IList<IEntityDefinition> FindEntitiesWithLocalChanges(
      ILibraryDefinition implementationLibrary, IOperatingContext operatingContext
    );

    IEnumerable<IEntityDefinition> FindServiceParameterEntities(IOperatingContext operatingContext);

    IList<IEntityDefinition> FindUsedEntities(ILibraryDefinition implementationLibrary, IOperatingContext operatingContext);

    /// <summary>
    /// Only the implementation library is passed here, so any scoping comes from the library alone.
    /// </summary>
    IEnumerable<IExtendedViewElementPackDefinition> FindViewElementPacksWithLocalChanges(
      ILibraryDefinition implementationLibrary
    );

    /// <summary>
    /// Generate extensions to fill in future needs of model.
    /// </summary>
    List<IEntityDefinition> GenerateExtensions(
      IProjectDefinition projectDefinition, IEnumerable<IEntityDefinition> requiredDependencies,
      IOperatingContext operatingContext
    );

    /// <summary>
    /// Generate empty view element packs for fill in future needs of model.
    /// </summary>
    List<IViewElementPackDefinition> GenerateExtensions(
      IProjectDefinition projectDefinition, IEnumerable<IViewElementPackDefinition> elementPacks, IOperatingContext operatingContext
    );

    /// <summary>
    /// The three GetImplementationVersionOf methods share one shape: given the implementation
    /// library and a model item, each returns an item of the same interface type.
    /// </summary>
    ITypeDefinition GetImplementationVersionOfDataType(ILibraryDefinition implementationLibrary, ITypeDefinition dataType);

    IEntityDefinition GetImplementationVersionOfEntity(ILibraryDefinition implementationLibrary, IEntityDefinition entityDefinition);

    IProcessDefinition GetImplementationVersionOfProcess(ILibraryDefinition implementationLibrary, IProcessDefinition processDefinition);

    /// <summary>
    /// Takes a collection of dependencies and returns a sequence of entities, with the descendant
    /// lookup scoped by the operating context.
    /// </summary>
    IEnumerable<IEntityDefinition> GetMostDerivedDescendants(
      IEnumerable<IEntityDefinition> dependencies, IOperatingContext operatingContext
    );

    /// <summary>
    /// Unlike GenerateExtensions, both RemoveExtensions overloads take the implementation library
    /// explicitly alongside the project, and they return nothing.
    /// </summary>
    void RemoveExtensions(
      ILibraryDefinition implementationLibrary, IEnumerable<IEntityDefinition> entityDefinitions, IProjectDefinition projectDefinition,
      IOperatingContext operatingContext
    );

    void RemoveExtensions(
      ILibraryDefinition implementationLibrary, IEnumerable<IViewElementPackDefinition> elementPacks, IProjectDefinition projectDefinition,
      IOperatingContext operatingContext
    );

    #endregion
  }
}
