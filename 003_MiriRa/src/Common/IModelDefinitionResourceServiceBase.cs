using System;
using System.Collections.Generic;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.Common
{
  public interface IModelDefinitionResourceServiceBase<TModelDefinitionResource> :
    IModelDefinitionResourceService 
    where TModelDefinitionResource : class, IModelDefinitionResource
  {
    #region Methods

    /// <summary>
    /// The new members below hide the non-generic ones. A call through an
    /// IModelDefinitionResourceService reference reaches the untyped versions, so implementations
    /// must provide both.
    /// </summary>
    new IEnumerable<TModelDefinitionResource> RetrieveDefinitionResources(IOperatingContext operatingContext);

    /// <summary>
    /// May return null when nothing matches. The identifier must not be null.
    /// </summary>
    [CanBeNull]
    new TModelDefinitionResource FindById([NotNull] Identifier identifier);

    /// <summary>
    /// Persists the modelDefinitionResource parameter's file system entry.
    /// </summary>
    void Save(TModelDefinitionResource modelDefinitionResource, IOperatingContext operatingContext);

    /// <summary>
    /// Persists all of the modified resource files to the file system.
    /// </summary>
    void SaveAll(IEnumerable<TModelDefinitionResource> modelsResourceToSave, IOperatingContext operatingContext, Action<TModelDefinitionResource> postSaveAction = null);

    /// <summary>
    /// Removes all of the model definitions resources passed in as a parameter.
    /// </summary>
    void DeleteAll(IEnumerable<TModelDefinitionResource> modelResourcesToDelete, IProjectDefinition projectDefinition, IOperatingContext operatingContext,
      Action<TModelDefinitionResource> postDeleteAction = null);

    /// <summary>
    /// Takes an IList, so the caller supplies a concrete list rather than a lazy sequence.
    /// </summary>
    void AddModelDefinitionResources(IList<TModelDefinitionResource> modelDefinitionResources, IOperatingContext operatingContext);

    #endregion
  }
}
