/*
 * Gathers the edits of one refactoring: working clones of model definitions (and, optionally,
 * model definition resources), targets to remove, targets to update, and refactoring sources.
 * Callers get clones through GetWorkingModel or GetWorkingModelResource and register targets
 * through the Add methods. When the session is closed, PerformCloseSession handles models first
 * and then resources. For each, it checks out and saves the chosen items, deletes the removal
 * targets, and publishes one library version-control event per affected library. For models that
 * are open in editors, the session publishes close or update requests instead of saving them
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;

namespace MiriRa.Refactoring
{
  public class ModelDefinitionRefactoringSession : RefactoringSession
  {
    /// <summary>
    /// Working clones keyed by the original model's Id. They are created lazily by GetWorkingModel
    /// and cleared when the model session closes.
    /// </summary>
    private readonly Dictionary<Identifier, IModelDefinition> refactorInModels;
    /// <summary>
    /// Models open in editors, as passed in by the caller. Their Ids decide which removal targets
    /// get close requests and which update targets are reopened instead of saved.
    /// </summary>
    private readonly IList<IModelDefinition> openRefactorInModels;
    private readonly IOperatingContext operatingContext;
    private readonly IList<IModelDefinition> refactoringSources;
    private readonly IList<IModelDefinition> removeModelTargets;
    /// <summary>
    /// The value is the noRefactoringRequired flag. A true entry is never saved, but if the model
    /// is open it still receives an update request at close.
    /// </summary>
    private readonly Dictionary<IModelDefinition, bool> del_updateModelTargets;
    private readonly Dictionary<Identifier, IModelDefinitionResource> refactorInResources;
    private readonly IList<IModelDefinitionResource> openRefactorInModelResources;
    private readonly IList<IModelDefinitionResource> refactoringResourceSources;
    private readonly IList<IModelDefinitionResource> removeModelResourceTargets;
    private readonly Dictionary<IModelDefinitionResource, bool> del_updateModelResourceTargets;
    /// <summary>
    /// True only when the three-argument constructor ran. The two-argument constructor leaves every
    /// resource collection null, so the resource methods need the three-argument constructor, and
    /// CloseResourceSession skips all resource work when this is false.
    /// </summary>
    private readonly bool withResources;

    public ModelDefinitionRefactoringSession(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext)
    {
      this.openRefactorInModels = openModelDefinitions;

      this.operatingContext = operatingContext;

      refactorInModels = new Dictionary<Identifier, IModelDefinition>();
      removeModelTargets = new List<IModelDefinition>();
      del_updateModelTargets = new Dictionary<IModelDefinition, bool>();

      refactoringSources = new List<IModelDefinition>();
    }

    /// <summary>
    /// Runs the model-only constructor first, so the model collections exist before the resource
    /// collections are created here.
    /// </summary>
    public ModelDefinitionRefactoringSession(IList<IModelDefinition> openModelDefinitions, IList<IModelDefinitionResource> openModelDefinitionResources, IOperatingContext operatingContext) : this(openModelDefinitions, operatingContext)
    {
      withResources = true;

      this.openRefactorInModelResources = openModelDefinitionResources;

      refactorInResources = new Dictionary<Identifier, IModelDefinitionResource>();
      removeModelResourceTargets = new List<IModelDefinitionResource>();
      del_updateModelResourceTargets = new Dictionary<IModelDefinitionResource, bool>();

      refactoringResourceSources = new List<IModelDefinitionResource>();
    }

    /// <summary>
    /// The first call for a given Id clones the model and stores the clone. Later calls return that
    /// same clone, so edits made through it build up until close. For example, two calls with
    /// models of Id X yield one instance. Errors are logged and rethrown.
    /// </summary>
    public IModelDefinition GetWorkingModel(IModelDefinition modelDefinition)
    {
      try
      {
        IModelDefinition workingModel;

        // The lookup is by Id, not by reference, so two distinct instances with the same Id share
        // one working clone.
        if (!refactorInModels.TryGetValue(modelDefinition.Id, out workingModel))
        {
          // We clone the model to simply editing in refactoring scenario.
          workingModel = (IModelDefinition)modelDefinition.Clone();
          refactorInModels.Add(modelDefinition.Id, workingModel);
        }

        return workingModel;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "getting working model for [{0}]", modelDefinition);
        throw;
      }
    }

    /// <summary>
    /// Works the same way as GetWorkingModel, but uses the resource dictionary, which the
    /// three-argument constructor must have created.
    /// </summary>
    public IModelDefinitionResource GetWorkingModelResource(IModelDefinitionResource modelDefinitionResource)
    {
      try
      {
        IModelDefinitionResource workingModelResource;

        if (!refactorInResources.TryGetValue(modelDefinitionResource.Id, out workingModelResource))
        {
          // We clone the model to simply editing in refactoring scenario.
          workingModelResource = (IModelDefinitionResource)modelDefinitionResource.Clone();
          refactorInResources.Add(modelDefinitionResource.Id, workingModelResource);
        }

        return workingModelResource;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "getting working model resource for [{0}]", modelDefinitionResource);
        throw;
      }
    }

    public void AddRemoveModelTarget(IModelDefinition modelDefinition)
    {
      try
      {
        // Duplicates are detected with Contains, so the type's own equality decides what counts as
        // the same model.
        if (!removeModelTargets.Contains(modelDefinition))
        {
          removeModelTargets.Add(modelDefinition);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding remove model target for [{0}]", modelDefinition);
        throw;
      }
    }

    public void AddRemoveModelResourceTarget(IModelDefinitionResource modelDefinitionResource)
    {
      try
      {
        if (!removeModelResourceTargets.Contains(modelDefinitionResource))
        {
          removeModelResourceTargets.Add(modelDefinitionResource);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding remove model resource target for [{0}]", modelDefinitionResource);
        throw;
      }
    }

    /// <summary>
    /// Passes false, so the model is saved at close unless it is open in an editor.
    /// </summary>
    public void AddUpdateModelTarget(IModelDefinition modelDefinition)
    {
      try
      {
        AddUpdateModelTarget(modelDefinition, false);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding update model target for [{0}]", modelDefinition);
        throw;
      }
    }

    public void AddUpdateModelTarget(IModelDefinition modelDefinition, bool noRefactoringRequired)
    {
      try
      {
        // The first registration wins. A later call for the same model with a different flag
        // leaves the stored flag unchanged.
        if (!del_updateModelTargets.ContainsKey(modelDefinition))
        {
          del_updateModelTargets.Add(modelDefinition, noRefactoringRequired);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding update model target for [{0}]", modelDefinition);
        throw;
      }
    }

    public void AddUpdateModelResourceTarget(IModelDefinitionResource modelDefinitionResource)
    {
      try
      {
        AddUpdateModelResourceTarget(modelDefinitionResource, false);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding update model resource target for [{0}]", modelDefinitionResource);
        throw;
      }
    }

    public void AddUpdateModelResourceTarget(IModelDefinitionResource modelDefinitionResource, bool noRefactoringRequired)
    {
      try
      {
        // As with models, the first flag registered for a resource stays in place.
        if (!del_updateModelResourceTargets.ContainsKey(modelDefinitionResource))
        {
          del_updateModelResourceTargets.Add(modelDefinitionResource, noRefactoringRequired);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding update model resource target for [{0}]", modelDefinitionResource);
        throw;
      }
    }

    /// <summary>
    /// Add a model as a refactoring source.
    /// </summary>
    public void AddRefactoringSource(IModelDefinition modelDefinition)
    {
      try
      {
        // Sources are saved at close whether or not they are open or registered as update targets.
        if (!refactoringSources.Contains(modelDefinition))
        {
          refactoringSources.Add(modelDefinition);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding refactoring source for [{0}]", modelDefinition);
        throw;
      }
    }

    /// <summary>
    /// Add a model resource as a refactoring source.
    /// </summary>
    public void AddRefactoringSource(IModelDefinitionResource modelDefinitionResource)
    {
      try
      {
        if (!refactoringResourceSources.Contains(modelDefinitionResource))
        {
          refactoringResourceSources.Add(modelDefinitionResource);
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding refactoring source for [{0}]", modelDefinitionResource);
        throw;
      }
    }

    protected override void PerformCloseSession(Identifier batchChangeId)
    {
      // Models are closed before resources. Both share one batchChangeId, so all saved files land
      // in the same batch.
      CloseModelSession(batchChangeId);
      CloseResourceSession(batchChangeId);
    }

    private void CloseModelSession(Identifier batchChangeId)
    {
      #region Remove Models

      // This set of open Ids is used below for every open-versus-closed decision.
      var openModelIds = openRefactorInModels.AsNullSafe().Select(model => model.Id).ToHashSet();

      // Only removal targets that are currently open get a close request. Every removal target,
      // open or not, is still deleted further down.
      foreach (var process in removeModelTargets.Where(process => openModelIds.Contains(process.Id)))
      {
        OpenModelCloseRequest.PublishEvent(new OpenModelCloseRequestData(process));
      }

      var modelsToSave = new List<IModelDefinition>();
      // Saves update targets that are not open and not flagged noRefactoringRequired. For example:
      // A closed with false is saved, B closed with true is skipped, and C open with false is not
      // saved here but gets an update request later.
      modelsToSave.AddRange(del_updateModelTargets.Where(model => !openModelIds.Contains(model.Key.Id) && !model.Value).Select(entry => entry.Key));

      if (refactoringSources.IsNotEmpty())
      {
        // Except leaves out sources already in the list and also collapses duplicates among the
        // sources themselves.
        modelsToSave.AddRange(refactoringSources.Except(modelsToSave));
      }

      if (modelsToSave.IsNotEmpty())
      {
        // Models whose version-control status includes the Available flag are checked out before
        // the save.
        CheckoutModelDefinitions(modelsToSave);

        ModelDefinitionServicesUtil.ForAll(service =>
        {
          // Each service saves only the models of its own ModelType. Every saved model's
          // persistence path is recorded in the batch as an Edit change.
          service.SaveAll(modelsToSave.Where(model => model.ModelType == service.ModelType), operatingContext, savedModel =>
          {
            BatchChangeManagementService.Current.AddChange(batchChangeId, savedModel.PersistencePathDetails.GetPersistencePath(), BatchFileChangeType.Edit);
          });
        });
      }

      ModelDefinitionServicesUtil.ForAll(service =>
      {
        // DeleteAll is called on every service, even when no removal target matches its ModelType.
        service.DeleteAll(removeModelTargets.Where(model => model.ModelType == service.ModelType), ProjectDefinition.Current, operatingContext, null);
      });

      // This runs after saving and deleting, so each library event follows the persistence work
      // for that library.
      PublishV2VD(modelsToSave, removeModelTargets);

      // Every open update target is reopened, including those flagged noRefactoringRequired.
      foreach (var modelToOpen in del_updateModelTargets.Where(model => openModelIds.Contains(model.Key.Id)).Select(entry => entry.Key))
      {
        // Ensure that any models impacted by the save are reopened if they are currently open (e.g. in the foreground).
        // By opening them again, updated changes will be pulled from the server and consequently applied to the in-memory editors
        OpenModelUpdateRequest.PublishEvent(new OpenModelUpdateRequestData(modelToOpen, batchChangeId));
      }

      refactorInModels.Clear();

      #endregion
    }

    private void CloseResourceSession(Identifier batchChangeId)
    {
      #region Remove Model Resources

      if (withResources)
      {
        // Unlike open models, open resources get no close or reopen requests. Open resources are
        // saved like closed ones.
        #region Remove Model Resources

        var resourcesToSave = new List<IModelDefinitionResource>();
        // Unlike models, resources are not filtered by whether they are open. Only the
        // noRefactoringRequired flag excludes an update target from saving.
        resourcesToSave.AddRange(del_updateModelResourceTargets.Where(modelResource => !modelResource.Value).Select(entry => entry.Key));

        if (refactoringResourceSources.IsNotEmpty())
        {
          // As with models, Except avoids saving a source twice.
          resourcesToSave.AddRange(refactoringResourceSources.Except(resourcesToSave));
        }

        if (resourcesToSave.IsNotEmpty())
        {
          CheckoutModelDefinitionResources(resourcesToSave);

          ModelDefinitionResourceServicesUtil.ForAll(service =>
          {
            // The split by ModelResourceType mirrors the per-ModelType split used for models.
            service.SaveAll(resourcesToSave.Where(modelResource => modelResource.ModelResourceType == service.ModelResourceType), operatingContext, savedModel =>
            {
              BatchChangeManagementService.Current.AddChange(batchChangeId, savedModel.PersistencePathDetails.GetPersistencePath(), BatchFileChangeType.Edit);
            });
          });
        }

        ModelDefinitionResourceServicesUtil.ForAll(service =>
        {
          // As with models, each resource service is asked to delete its matching removal targets,
          // even when there are none.
          service.DeleteAll(removeModelResourceTargets.Where(modelResource => modelResource.ModelResourceType == service.ModelResourceType), ProjectDefinition.Current, operatingContext, null);
        });

        PublishV2VD(resourcesToSave, removeModelResourceTargets);
        #endregion

        #region Update Model Resources

        // Only the clone cache is emptied; the target and source lists are not cleared here.
        refactorInResources.Clear();
        #endregion
      }
      #endregion
    }

    private void CheckoutModelDefinitions(IEnumerable<IModelDefinition> models)
    {
      // Statuses are queried for the whole set in one call. Only entries flagged Available are
      // checked out, one at a time.
      var modelEntries = ProjectLocationService.Current.GetVersionControlStatuses(ProjectDefinition.Current, models);
      foreach (var statusModel in modelEntries.Where(entry => entry.Value.HasFlag(VersionControlStatus.Available)).Select(entry => entry.Key))
      {
        ProjectLocationService.Current.CheckOut(ProjectDefinition.Current, statusModel);
      }
    }

    /// <summary>
    /// The HashSet removes duplicate libraries, so exactly one event is published per distinct
    /// library. For example, three models spread over two libraries produce two events. Updated and
    /// removed models share the set, so a library touched both ways still gets a single event.
    /// </summary>
    private void PublishV2VD(List<IModelDefinition> updatedModeldefinitions, IList<IModelDefinition> removedModelDefinitions)
    {
      var libraryIds = new HashSet<ILibraryDefinition>();

      if (updatedModeldefinitions.IsNotEmpty())
      {
        libraryIds.AddRange(updatedModeldefinitions.Select(modelDefinition => modelDefinition.LibraryDefinition));
      }

      if (removedModelDefinitions.IsNotEmpty())
      {
        libraryIds.AddRange(removedModelDefinitions.Select(modelDefinition => modelDefinition.LibraryDefinition));
      }

      foreach (var libraryId in libraryIds)
      {
        LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(libraryId.Id, false));
      }
    }

    private void CheckoutModelDefinitionResources(IEnumerable<IModelDefinitionResource> models)
    {
      // Follows the same check-out rule as CheckoutModelDefinitions, applied to resources.
      var modelEntries = ProjectLocationService.Current.GetVersionControlStatuses(ProjectDefinition.Current, models);
      foreach (var statusModel in modelEntries.Where(entry => entry.Value.HasFlag(VersionControlStatus.Available)).Select(entry => entry.Key))
      {
        ProjectLocationService.Current.CheckOut(ProjectDefinition.Current, statusModel);
      }
    }

    /// <summary>
    /// Like the model overload, this collects each resource's LibraryDefinition into a set and
    /// publishes one event per distinct library.
    /// </summary>
    private void PublishV2VD(List<IModelDefinitionResource> updatedModeldefinitionResources, IList<IModelDefinitionResource> removedModelDefinitionResources)
    {
      var libraryIds = new HashSet<ILibraryDefinition>();

      if (updatedModeldefinitionResources.IsNotEmpty())
      {
        libraryIds.AddRange(updatedModeldefinitionResources.Select(modelDefinition => modelDefinition.LibraryDefinition));
      }

      if (removedModelDefinitionResources.IsNotEmpty())
      {
        libraryIds.AddRange(removedModelDefinitionResources.Select(modelDefinition => modelDefinition.LibraryDefinition));
      }

      foreach (var libraryId in libraryIds)
      {
        LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(libraryId.Id, false));
      }
    }
  }
}
