/*
 * Static helpers that load or reload a project and navigate afterwards, all through
 * ProjectDefinitionService and ProjectDefinition.Current. The region-aware LoadProject first
 * clears inactive views and navigation history from the primary workspace, then passes through two
 * overloads to the core load. Both loading and reloading clear ExceptionLogger beforehand and open
 * the exceptions dialog afterwards if anything was logged during that run.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.BoundedContext;
using MiriRa.Events;
using MiriRa.Project;
using Renravel.UI.View.ExceptionPresenter;
using Renravel.UI.View.Home;
using Prism.Regions;

namespace Renravel.UI.View.ProjectChooser
{
    internal static class ProjectLoader
    {
        public static void LoadProject(IRegionManager regionManager, ProjectDco projectToBeOpened, IOperatingContext operatingContext)
        {
            var primaryWorkSpaceRegion = regionManager.Regions[RegionNames.PrimaryWorkSpace];
            // ToList takes a snapshot because views are removed from the collection inside the
            // loop.
            foreach (var view in primaryWorkSpaceRegion.Views.ToList())
            {
                // Only inactive views are removed; the view currently shown stays in the region.
                if (!primaryWorkSpaceRegion.ActiveViews.Contains(view))
                {
                    var viewModel = view as IViewModel;
                    // Marks the view model for immediate cleanup as it is removed.
                    if (viewModel != null)
                        viewModel.IsCleanupActionImmediate = true;
                    primaryWorkSpaceRegion.Remove(view);

                }
            }
            // Clearing the journal prevents back navigation to views that belonged to the previous
            // project.
            primaryWorkSpaceRegion.NavigationService.Journal.Clear();

            LoadProject(projectToBeOpened, operatingContext);
        }

        public static void LoadProject(ProjectDco projectToBeOpened, IOperatingContext operatingContext)
        {
            // A normal load passes isTest as false, which also saves the last loaded project path.
            LoadProject(projectToBeOpened, operatingContext, false);
        }

        public static void LoadProject(ProjectDco projectToBeOpened, IOperatingContext operatingContext, bool isTest)
        {
            // A null project publishes a Fail ProjectLoadedEvent instead of loading anything.
            if (projectToBeOpened != null)
            {
                // Clearing first means the exceptions check at the end reflects only this load.
                ExceptionLogger.Clear();
                ProjectDefinitionService.Current.LoadProjectDefinition(projectToBeOpened.LocationDco, projectToBeOpened, operatingContext, isTest);
                // Version control setup runs in the background, so the load returns without
                // waiting for it.
                BackgroundTaskUtil.ExecuteAsync(() => ProjectDefinitionService.Current.EnsureVersionControlConfigured(ProjectDefinition.Current));
                if (!isTest)
                {
                    ProjectDefinitionService.Current.SaveLastLoadedProjectPath(ProjectDefinition.Current);
                }
                
                NavigateToExceptionsViewIfNecessary();                
            }
            else
                CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.PublishEvent(
                    new ProjectLoadedEventData(null, ProjectOpenedStatus.Fail));
        }

        public static void Reload()
        {
            if (ProjectDefinition.Current != null)
            {
                ExceptionLogger.Clear();
                ProjectDefinitionService.Current.ReloadProject(ProjectDefinition.Current);
                NavigateToExceptionsViewIfNecessary();
            }
        }

        public static void ReloadFromLibraryPaths(IEnumerable<LibraryDco> libraryPaths)
        {
            if (ProjectDefinition.Current != null)
            {
                ExceptionLogger.Clear();
                ProjectDefinitionService.Current.ReloadProject(ProjectDefinition.Current, libraryPaths);
                NavigateToExceptionsViewIfNecessary();
            }
        }

        public static void NavigateToProjectHome()
        {
            // ProjectDefinition.Current is read without a null check, so this must follow a
            // successful load. Implementation projects go to the implementation home, and every
            // other type goes to the library home.
            if (ProjectDefinition.Current.ProjectType == ProjectType.Implementation)
                NavigationService.Current.NavigateTo<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
            else
                NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
        }

        private static void NavigateToExceptionsViewIfNecessary()
        {
            if (ExceptionLogger.HasExceptions)
                NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion);
        }
    }
}
