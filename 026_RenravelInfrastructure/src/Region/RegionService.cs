/*
 * Finds and drives the editor view models that Prism regions hold as views, so callers can query
 * or act on open editors by region name. Each method looks up the region through the injected
 * IRegionManager, keeps only views of the wanted interface with OfType, and then reads a value
 * from each match or calls a method on it. Any exception is logged with a description of the
 * operation and the region name, then rethrown unchanged, so callers still see the failure.
 * Current resolves the shared instance from the service factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Infrastructure.Composition;
using Renravel.Common.ServiceLocation;
using MiriRa.Common;
using Prism.Regions;

namespace Renravel.Infrastructure.Region
{
    [SingletonAttribute]
    public class RegionService : IRegionService
    {
        #region Services

        private readonly IRegionManager regionManager;
        #endregion

        #region Properties

        public static IRegionService Current => ServiceFactory.Current.GetSingleton<IRegionService>();
        #endregion

        #region Constructors

        public RegionService(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
        #endregion

        #region Methods

        public bool DirtyFilesExist(string regionName)
        {
            try
            {
                // Views that are not IEditorViewModel are ignored, and an empty region gives
                // false; an unknown region name throws from the Regions indexer, which is logged
                // and rethrown.
                return regionManager.Regions[regionName].Views.OfType<IEditorViewModel>().Any(viewModel => viewModel.IsDirty);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether dirty files exist in [{0}]", regionName);
                throw;
            }
        }

        public void Refresh(string regionName)
        {
            try
            {
                // Refresh runs on each editor view model in view order; if one throws, the rest
                // are skipped and the failure is reported against the whole region.
                foreach (var viewModel in regionManager.Regions[regionName].Views.OfType<IEditorViewModel>())
                {
                    viewModel.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing [{0}]", regionName);
                throw;
            }
        }

        public void UpdateSourceControlStatus(string regionName)
        {
            try
            {
                foreach (var viewModel in regionManager.Regions[regionName].Views.OfType<IEditorViewModel>())
                {
                    viewModel.UpdateVersionControlStatus(false);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating the source control status for view models in [{0}]", regionName);
                throw;
            }
        }

        public TViewModel FindViewModel<TViewModel>(string regionName) where TViewModel: IViewModel
        {
            try
            {
                // Returns the first matching view in the region's view order, or default (null for
                // reference types) when none match.
                return regionManager.Regions[regionName].Views.OfType<TViewModel>().FirstOrDefault();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding view model in [{0}]", regionName);
                throw;
            }
        }

        public IDictionary<IEditorViewModel, IModelDefinition> RetrieveOpenModels()
        {
            try
            {
                // Walks every registered region, not one named region, and keys the result by view
                // model instance; a view model shown in two regions would make ToDictionary throw
                // on the duplicate key, which is logged and rethrown.
                return regionManager
                    .Regions
                    .SelectMany(
                         region => region.Views.OfType<IEditorViewModel>())
                    .Where(viewModel => viewModel.EditableComponent is IModelDefinition)
                    .ToDictionary(viewModel => viewModel, viewModel => viewModel.EditableComponent as IModelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving all models currently being edited");
                throw;
            }
        }

        public IDictionary<IEditorViewModel, IModelDefinitionResource> RetrieveOpenModelResources()
        {
            try
            {
                // Works like RetrieveOpenModels but keeps components that are
                // IModelDefinitionResource, so a component implementing both interfaces appears in
                // both results.
                return regionManager
                    .Regions
                    .SelectMany(
                        region => region.Views.OfType<IEditorViewModel>())
                    .Where(viewModel => viewModel.EditableComponent is IModelDefinitionResource)
                    .ToDictionary(viewModel => viewModel, viewModel => viewModel.EditableComponent as IModelDefinitionResource);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving all model resources currently being edited");
                throw;
            }
        }
        #endregion
    }
}
