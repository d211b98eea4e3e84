/*
 * Drives the project chooser screen, which offers New and Open tiles and runs a chain of dialog
 * callbacks before a project is loaded. The Open command shows an open-project dialog in the
 * dialog region. When that dialog commits a project other than the loaded one, the project is
 * stored in _projectToBeOpened. If a project is already open, editors with unsaved changes and
 * empty tag categories are dealt with first. Each confirmation callback either continues the chain
 * or restores the chooser tiles. The chain ends in AutoLoadProject, which can warn about a version
 * mismatch, and then LoadProject, which delegates to ProjectLoader, publishes ProjectLoadedEvent
 * and navigates to the project home.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Renravel.UI.View.ExceptionPresenter;
using Renravel.UI.View.Home;
using Renravel.UI.View.ProjectEditor;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.ProjectChooser
{
    public class ProjectChooserViewModel : ViewModelBase, IProjectChooserViewModel
    {
        private readonly BitmapImage _newActiveImage;
        private readonly BitmapImage _newDefaultImage;
        private readonly BitmapImage _openActiveImage;
        private readonly BitmapImage _openDefaultImage;
        private readonly IRegionManager _regionManager;
        private ObservableCollection<ProjectChooserMenuItem> _projectChooserMenuItems;
        /// <summary>
        /// Project chosen in the open dialog, shared by every step of the load chain up to
        /// LoadProject.
        /// </summary>
        private ProjectDco _projectToBeOpened;

        public ProjectChooserViewModel(IProjectChooserView view, IRegionManager regionManager)
            : base(view)
        {
            // The tile icons are read once from application resources; the casts assume each key
            // holds a BitmapImage.
            _newActiveImage = (BitmapImage) Application.Current.Resources["IconNewActiveImage"];
            _newDefaultImage = (BitmapImage) Application.Current.Resources["IconNewDefaultImage"];
            _openActiveImage = (BitmapImage) Application.Current.Resources["IconOpenActiveImage"];
            _openDefaultImage = (BitmapImage) Application.Current.Resources["IconOpenDefaultImage"];

            _regionManager = regionManager;
        }

        /// <summary>
        /// Gate checked by LoadProject; in this class it is set to true only when a project other
        /// than the loaded one is committed in the open dialog.
        /// </summary>
        private bool _keepAlive;

        public bool KeepAlive
        {
            get { return _keepAlive; }
            private set
            {
                if (_keepAlive == value) return;
                OnPropertyChanging(() => KeepAlive);
                _keepAlive = value;
                OnPropertyChanged(() => KeepAlive);
            }
        }

        public override string Title { get { return "Open Project"; } }

        public IProjectDefinition ProjectDefinition
        {
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }

        private ICommand _openProjectCommand;

        public ICommand OpenProjectCommand
        {
            get { return _openProjectCommand; }
            set
            {
                if (Equals(_openProjectCommand, value)) return;
                // Raising a change for ProjectChooserMenuItems as well makes bindings re-read the
                // menu list, whose items reference these commands.
                OnPropertyChanging(() => ProjectChooserMenuItems);
                OnPropertyChanging(() => OpenProjectCommand);
                _openProjectCommand = value;
                OnPropertyChanged(() => ProjectChooserMenuItems);
                OnPropertyChanged(() => OpenProjectCommand);
            }
        }

        private DelegateCommand _newProjectCommand;

        public DelegateCommand NewProjectCommand
        {
            get { return _newProjectCommand; }
            set
            {
                if (Equals(_newProjectCommand, value)) return;
                OnPropertyChanging(() => ProjectChooserMenuItems);
                OnPropertyChanging(() => NewProjectCommand);
                _newProjectCommand = value;
                OnPropertyChanged(() => ProjectChooserMenuItems);
                OnPropertyChanged(() => NewProjectCommand);
            }
        }

        public ObservableCollection<ProjectChooserMenuItem> ProjectChooserMenuItems
        {
            get
            {
                // The list is built lazily on first read, and rebuilt if it is empty, so the tiles
                // take whatever commands are set at that moment.
                if (_projectChooserMenuItems.IsNullOrEmpty())
                    ConfigureProjectChooserMenuItems();
                return _projectChooserMenuItems;
            }
            set
            {
                OnPropertyChanging(() => ProjectChooserMenuItems);
                if (Equals(ProjectChooserMenuItems, value)) return;
                _projectChooserMenuItems = value;
                OnPropertyChanged(() => ProjectChooserMenuItems);
            }
        }

        private bool _showProjectChooserTiles;
        public bool ShowProjectChooserTiles
        {
            get { return _showProjectChooserTiles; }
            set
            {
                if (_showProjectChooserTiles == value) return;
                OnPropertyChanging(() => ShowProjectChooserTiles);
                _showProjectChooserTiles = value;
                OnPropertyChanged(() => ShowProjectChooserTiles);
            }
        }

        /// <summary>
        /// Each navigation to the chooser shows the tiles again, undoing the hidden state left
        /// while the open dialog was up.
        /// </summary>
        protected override void OnNavigatingTo(NavigationContext navigationContext)
        {
            base.OnNavigatingTo(navigationContext);
            ShowProjectChooserTiles = true;
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // The open command takes a typed parameter, but HandleOpenProjectCommand does not use
            // it.
            OpenProjectCommand = new DelegateCommand<IProjectDefinition>(HandleOpenProjectCommand); 
            NewProjectCommand = new DelegateCommand(HandleNewProjectCommand);
        }

        /// <summary>
        /// Builds two tiles, New and Open, and binds each to its command and to its default and
        /// active icons.
        /// </summary>
        private void ConfigureProjectChooserMenuItems()
        {
            _projectChooserMenuItems = new ObservableCollection<ProjectChooserMenuItem>();

            var newProj = new ProjectChooserMenuItem
            {
                Title = "New",
                OnClickCommand = NewProjectCommand,
                DefaultImage = _newDefaultImage,
                ActiveImage = _newActiveImage
            };
            _projectChooserMenuItems.Add(newProj);

            var openProj = new ProjectChooserMenuItem
            {
                Title = "Open",
                OnClickCommand = OpenProjectCommand,
                DefaultImage = _openDefaultImage,
                ActiveImage = _openActiveImage
            };
            _projectChooserMenuItems.Add(openProj);
        }

        /// <summary>
        /// Used when a project is already open: it collects editors in the primary workspace that
        /// are dirty, on the latest version, and currently able to save.
        /// </summary>
        private void HandleProjectLoaded()
        {             
            var dirtyItems = new List<INamespaceProvider>();
            foreach (var view in _regionManager.Regions[RegionNames.PrimaryWorkSpace].Views)
            {
                var viewModel = view as IEditorViewModel;
                if (viewModel != null)
                    if (viewModel.IsDirty 
                        && viewModel.IsLatestVersion 
                        && viewModel.SaveCommand.CanExecute())
                        dirtyItems.Add(viewModel.EditableComponent);
            }
                    
            // Loads only when nothing is dirty and no tags are orphaned. Because of
            // short-circuiting, TagsAreOrphaned runs only when the list is empty, and when it
            // finds orphans it raises its own dialog whose callback continues the load. For
            // example, with two dirty editors nothing loads here and the save dialog below takes
            // over.
            if (dirtyItems.IsNullOrEmpty() && !TagsAreOrphaned())
                AutoLoadProject();

            if (dirtyItems.IsNotEmpty())
                ShowConfirmationForDirtyItems(dirtyItems);
        }

        /// <summary>
        /// The dirty list is passed as dialog content so that ConfirmChangingProject can read it
        /// back from result.Content.
        /// </summary>
        private void ShowConfirmationForDirtyItems(List<INamespaceProvider> items)
        {
            ConfirmationDialogService.Current.Show(
                ConfirmationType.SaveVerification,
                "Do you want to save the following items?",
                items,
                ConfirmChangingProject);
        }

        /// <summary>
        /// When the project records a version whose minor version does not match the running one, a
        /// warning dialog is shown and ConfirmVersionMatch then either loads or returns to the
        /// tiles. An empty recorded version skips the check.
        /// </summary>
        private void AutoLoadProject()
        {
            if (_projectToBeOpened.RenravelVersion.IsNotEmpty() &&
                !ProjectLocationService.Current.DoesProjectMinorVersionMatchRenravelVersion(_projectToBeOpened.RenravelVersion))

            {
                var currentVersion = string.Format("Approved VelroLor version for {0} {1} is {2}.", _projectToBeOpened.Group, _projectToBeOpened.Name, _projectToBeOpened.RenravelVersion);
                var confirm = string.Format("You are using version {0}, which may be unstable for this project.  Do you wish to continue?", MiriRa.Configuration.Settings.Current.RenravelVersion);
                ConfirmationDialogService.Current.Show(
                ConfirmationType.VersionWarning,
                currentVersion,
                confirm,
                ConfirmVersionMatch, true);

            }
            else
            {
                LoadProject();
            }
        }

        private void ConfirmVersionMatch(ConfirmationResult result)
        {
            if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                LoadProject();
            }
            else
            {
                ShowProjectChooserTiles = true;
            }
        }

        private void LoadProject()
        {
                // The wait cursor covers the whole load, and nothing happens unless KeepAlive is
                // set.
                using (WaitCursor.StartWait())
                    if (KeepAlive)
                    {
                        // The order matters: the project must be loaded before
                        // ProjectDefinition.Current is read for the event and for choosing the
                        // home view.
                        ProjectLoader.LoadProject(_regionManager, _projectToBeOpened, GlobalContext.Current);
                        CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.PublishEvent(new ProjectLoadedEventData(MiriRa.Project.ProjectDefinition.Current, ProjectOpenedStatus.Success));
                        ProjectLoader.NavigateToProjectHome();
                    }
        }

        /// <summary>
        /// This check has a side effect: when orphaned tags exist it shows the discard dialog and
        /// returns true. Callers must then stop and let ConfirmDiscardCategories continue the load.
        /// </summary>
        private bool TagsAreOrphaned()
        {
            if (MiriRa.Taxonomy.TagAggregationService.Current.FindOrphanedTags(OperatingContext).Any())
            {
                ConfirmationDialogService.Current.Show(
                ConfirmationType.OkSaveVerification,
                "Discard empty categories?",
                "One or more categories are empty and will be discarded.",
                ConfirmDiscardCategories);
                return true;
            }
            return false;
        }

        private void ConfirmChangingProject(ConfirmationResult result)
        {
            switch (result.ConfirmationResultType)
            {
                case ConfirmationResultType.Confirm:
                    // Content is the list that ShowConfirmationForDirtyItems passed in.
                    var dirtyItems = (List<INamespaceProvider>) result.Content;
                    foreach (var item in dirtyItems)
                    {
                        // Each dirty item is matched back to its editor by Id; an item whose
                        // editor is no longer in the region is skipped.
                        IEditorViewModel viewModel = _regionManager.Regions[RegionNames.PrimaryWorkSpace].Views.
                            OfType<IEditorViewModel>().FirstOrDefault(v =>
                                v.EditableComponent.Id.Equals(((IModelDefinition) item).Id));

                        if (viewModel != null)
                        {
                            viewModel.SaveCommand.Execute();
                            // Saved editors are closed so they do not remain in the workspace once
                            // the project changes.
                            NavigationService.Current.Close(viewModel);
                        }
                    }
                    if (!TagsAreOrphaned())
                        AutoLoadProject();

                    break;

                // Continues the project change without saving the dirty items.
                case ConfirmationResultType.OkaySave:
                    if (!TagsAreOrphaned())
                        AutoLoadProject();
                    break;

                // Cancels the project change and shows the tiles again.
                case ConfirmationResultType.Discard:
                    ShowProjectChooserTiles = true;
                    break;
            }
        }

        /// <summary>
        /// Any result other than Confirm leaves the screen as it is; the tiles are not restored
        /// here.
        /// </summary>
        private void ConfirmDiscardCategories(ConfirmationResult result)
        {
            if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                AutoLoadProject();
            }
        }

        private void HandleNewProjectCommand()
        {
            NavigationService.Current.NavigateTo<IProjectEditorViewModel>(RegionNames.PrimaryWorkSpace);
        }

        private void HandleOpenProjectCommand(IProjectDefinition projectDefinition)
        {
            using (WaitCursor.StartWait())
            {
                // The callback receives the dialog's view model, and AutoCleanupAction pairs each
                // event subscription with its unsubscription.
                NavigationService.Current.NavigateTo<IOpenProjectViewModel>(RegionNames.DialogRegion, view =>
                {
                    AutoCleanupAction(
                        () => view.ChangesCommitted += OnFormCommittedChanges,
                        () => view.ChangesCommitted -= OnFormCommittedChanges);

                    AutoCleanupAction(
                        () => view.ChangesDiscarded += OnFormDiscardedChanges,
                        () => view.ChangesDiscarded -= OnFormDiscardedChanges);
                });
                // The tiles stay hidden while the dialog is up; the committed or discarded handler
                // then restores them or goes on with the load.
                ShowProjectChooserTiles = false;
            }
        }

        private void OnFormDiscardedChanges(object sender, EventArgs e)
        {
            ShowProjectChooserTiles = true;
        }

        private void OnFormCommittedChanges(object sender, EventArgs e)
        {
            var view = sender as IOpenProjectViewModel;
            // A commit with no selected project, or from a sender that is not an
            // IOpenProjectViewModel, does nothing.
            if (view?.SelectedProject != null)
            {
                // Goes on only when no project is loaded or the selection differs from the loaded
                // one.
                if (ProjectDefinition == null || 
                    !view.SelectedProject.Equals(ProjectDefinition.ProjectDco))
                {
                    KeepAlive = true;
                    _projectToBeOpened = view.SelectedProject;
                    // With a project already open, unsaved editors and empty tags are handled
                    // first; with none open, the load starts directly.
                    if (ProjectDefinition != null)
                    {
                        HandleProjectLoaded();
                    }
                    else
                    {
                        AutoLoadProject();
                    }                    
                }
                else
                {
                    // Re-selecting the loaded project returns to the tiles and republishes a
                    // success event without reloading.
                    ShowProjectChooserTiles = true;
                    if (view.SelectedProject.Equals(ProjectDefinition.ProjectDco))
                        CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.PublishEvent(new ProjectLoadedEventData(ProjectDefinition, ProjectOpenedStatus.Success));
                }
            }
        }
    }
}
