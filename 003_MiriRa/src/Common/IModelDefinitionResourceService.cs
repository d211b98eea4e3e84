using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.Common
{
  /// <summary>
  /// There is one service for each resource type, shown by ModelResourceType.
  /// </summary>
  public interface IModelDefinitionResourceService :
    IEditableComponentService
  {
    #region Properties

    ModelResourceType ModelResourceType { get; }

    #endregion

    #region Methods

    /// <summary>
    /// The new keyword hides the base FindById. A call through an IEditableComponentService
    /// reference binds to the base member instead.
    /// </summary>
    new IModelDefinitionResource FindById(Identifier identifier);

    /// <summary>
    /// Returns only the resources the context includes.
    /// </summary>
    IEnumerable<IModelDefinitionResource> RetrieveDefinitionResources(IOperatingContext operatingContext);

    /// <summary>
    /// Persists all of the modified resource files to the file system.
    /// </summary>
    void SaveAll(IEnumerable<IModelDefinitionResource> modelsResourceToSave, IOperatingContext operatingContext,
                 Action<IModelDefinitionResource> postSaveAction = null);

    /// <summary>
    /// Delete the specified modelDefinitionResource, removing it from the registry as well as the file system entry.
    /// </summary>
    void Delete(IModelDefinitionResource modelDefinitionResource, IOperatingContext operatingContext);

    /// <summary>
    /// Removes all of the model definitions resources passed in as a parameter.
    /// </summary>
    void DeleteAll(IEnumerable<IModelDefinitionResource> modelResourcesToDelete, IProjectDefinition projectDefinition,
                   IOperatingContext operatingContext, Action<IModelDefinitionResource> postDeleteAction = null);

    /// <summary>
    /// Remove the specified model definition resource.
    /// </summary>
    void RemoveDefinitionResource(IModelDefinitionResource modelDefinitionResource);

    /// <summary>
    /// Removes all of the definitions from the registry.
    /// </summary>
    void RemoveAllDefinitions();

    /// <summary>
    /// Marks all of the file resources immutable.
    /// </summary>
    void MarkAllImmutable();

    #endregion
  }
}
