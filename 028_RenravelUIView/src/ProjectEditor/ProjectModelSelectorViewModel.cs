using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Search;
using MiriRa.Taxonomy;
using MiriRa.View;
using Renravel.UI.View.Home;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>
    /// Controls the behaviour of the <see cref="ProjectModelSelectorView"/>.
    /// </summary>
    public class ProjectModelSelectorViewModel : ViewModelBase, IProjectModelSelectorViewModel,
                                                 IAcceptsParameters<ProjectModelSelectorNavigationParameters>
    {
        #region Fields

        private readonly object _analysisLock;
        private readonly IRegionService _regionService;
        private readonly DispatcherTimer _searchFilterTimer;
        private bool skipPropertyChange;
        private bool _canNavigate;
        private CollectionViewSource _filteredCategoryTags;
        private ElementPackDependencyAnalysisResult _elementPackDependencyAnalysis;
        private EntityDependencyAnalysisResult _entityDependencyAnalysis;
        private List<IViewElementPackDefinition> _existingExtendedElementPacks;
        private List<IEntityDefinition> _existingExtendedEntities;
        private bool _isEntityAndElementPackAnalysisComplete;
        private IOperatingContext _operatingContext;
        private string _searchFilter;
        private HashSet<Identifier> _searchResults;
        private HashSet<IEntityDefinition> _serviceParameterEntities;
        private CategoryTagChooserViewItem _selectedCategory;
        private ModelChooserViewItem _selectedModel;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _backCommand;
        private DelegateCommand _okCommand;
        private bool _isLocationAvailable;
        private ProjectEditorMode _projectEditorMode;
        private IEnumerable<IEntityDefinition> _existingEntityDependencies;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectModelSelectorViewModel"/> class.
        /// </summary>
        /// <param name="view"><see cref="ProjectModelSelectorView"/> with which this view model is associated.</param>
        public ProjectModelSelectorViewModel(IProjectModelSelectorView view, IRegionService regionService)
            : base(view)
        {
            _analysisLock = new object();

            _canNavigate = true;
            IsLocationAvailable = true;

            _regionService = regionService;

            // Initialize a timer in case the user stops typing to trigger the search filter.
            _searchFilterTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval  = TimeSpan.FromMilliseconds(150),
                IsEnabled = false
            };
            _searchFilterTimer.Tick += OnSearchChange;
        }

        #endregion

        /// <summary>
        /// Called to provide a custom initialization
        /// </summary>
        /// <param name="navigationContext">Navigation context specifying the dependent parameters.</param>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public override void InitializeModel(NavigationContext navigationContext)
        {
            using (WaitCursor.StartWait())
            {
                _isEntityAndElementPackAnalysisComplete     = false;
                // This is reset on each initialization, so a reused view model does not show the
                // previous run's dependencies before the analysis completes.
                ExistingEntityDependencies                  = Enumerable.Empty<IEntityDefinition>();
                var navigationParameters                    =
                    new ProjectModelSelectorNavigationParameters(navigationContext.Parameters);
                ApplyNavigationParameters(parameters: navigationParameters);
                // The analysis runs in the background. Until it completes, the commands are
                // disabled and selection changes do not cascade.
                BackgroundTaskUtil.ExecuteAsync(AnalyzeDependencies);
            }
        }

        /// <summary>
        /// Called to create and configure the events for the view model.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // The subscription token is unsubscribed automatically during cleanup, so
            // OnLocationAvailabilityChanged stops once the view model is released.
            base.AutoCleanupAction<SubscriptionToken>(SubscribeToLocationAvailability,
                                   CompositeEventBase<LocationAvailabilityChangeEvent,
                                                      LocationAvailabilityChangeEventData>.UnsubscribeFrom);
        }

        /// <summary>
        /// Called to create and configure the commands for the view model.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands()
        {
            // All three commands share CanNavigate, so they are enabled and disabled together
            // through UpdateNavigationState.
            OkCommand     = new DelegateCommand(executeMethod: ValidateAndSave, canExecuteMethod: CanNavigate);
            BackCommand   = new DelegateCommand(executeMethod: GoBack, canExecuteMethod: CanNavigate);
            CancelCommand = new DelegateCommand(executeMethod: Cancel, canExecuteMethod: CanNavigate);
        }

        /// <summary>
        /// Locks or unlocks the view items of the specified models.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void SetLocked(IEnumerable<IPropertiesProviderModelDefinition> models, bool isLocked)
        {
            // Definitions with no view item are skipped by FindModelItems, so passing models
            // absent from every category has no effect.
            var modelItems = FindModelItems(models: models);

            foreach (var model in modelItems) model.IsLocked = isLocked;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private HashSet<IEntityDefinition> CollectLockedEntityDefinitions()
        {
            // The locked set always starts from the core library entities. In Modify mode it adds
            // the entities the implementation library uses, plus their direct dependencies. In
            // both modes it then adds the service parameter entities and their dependencies.
            HashSet<IEntityDefinition> dependentEntities =
                new HashSet<IEntityDefinition>(collection: CoreEntityDefinitions);

            if (ProjectEditorMode == ProjectEditorMode.Modify)
            {
                // Obtain and add the entities that have been explicitly used within the current implementation
                // library.
                IList<IEntityDefinition> entityDependencies =
                    _implementationManagementService.FindUsedEntities(
                        ProjectDefinition.ImplementationLibrary, OperatingContext);

                dependentEntities.AddRange(entityDependencies);

                // Dependencies are looked up one level deep for every entity gathered so far,
                // including the core entities.
                HashSet<IEntityDefinition> entityDependencyDefinitions = CollectDependencies(entities: dependentEntities);
                dependentEntities.AddRange(entityDependencyDefinitions);
            }

            dependentEntities.AddRange(ServiceParameterEntities);

            HashSet<IEntityDefinition> entityDefinitions = CollectDependencies(entities: ServiceParameterEntities);
            dependentEntities.AddRange(entityDefinitions);

            return dependentEntities;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private HashSet<IEntityDefinition> CollectDependencies(HashSet<IEntityDefinition> entities)
        {
            HashSet<IEntityDefinition> dependencies = new HashSet<IEntityDefinition>();
            // The loop runs over a snapshot of the input set, so the input is never modified while
            // it is enumerated.
            var entityDefinitions = entities.ToList();

            foreach (var entityDefinition in entityDefinitions)
            {
                var dependencyMap   = DependencyMap;
                bool dependencyFound = dependencyMap.TryGetValue(key: entityDefinition, out var dependencyDefinitions);
                if (dependencyFound) dependencies.AddRange(dependencyDefinitions);
            }

            return dependencies;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private HashSet<IEntityDefinition> CollectRequiredEntityDefinitions()
        {
            // The required set is what gets checked, not locked. It contains core entities,
            // service parameter entities and their direct dependencies, and in Modify mode also
            // the existing extended entities and their direct dependencies.
            HashSet<IEntityDefinition> requiredEntityDefinitions =
                new HashSet<IEntityDefinition>(collection: CoreEntityDefinitions);

            requiredEntityDefinitions.AddRange(ServiceParameterEntities.ToList());

            foreach (var entityDefinition in ServiceParameterEntities)
            {
                var dependencyMap = DependencyMap;
                bool dependencyFound =
                    dependencyMap.TryGetValue(key: entityDefinition,
                                              out HashSet<IEntityDefinition> dependencyDefinitions);

                if (dependencyFound) requiredEntityDefinitions.AddRange(dependencyDefinitions);
            }

            if (ProjectEditorMode == ProjectEditorMode.Modify)
            {
                requiredEntityDefinitions.AddRange(ExistingExtendedEntities);

                foreach (var existingEntityDefinition in ExistingExtendedEntities)
                {
                    var dependencyMap = DependencyMap;

                    bool dependencyFound = dependencyMap.TryGetValue(key: existingEntityDefinition, out HashSet<IEntityDefinition> dependencyDefinitions);

                    if (dependencyFound) requiredEntityDefinitions.AddRange(dependencyDefinitions);
                }
            }

            return requiredEntityDefinitions;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private HashSet<IViewElementPackDefinition> CollectLockedElementPackDefinitions()
        {
            // Start with the element packs of the core library.
            var coreElementPackDefinition = new HashSet<IViewElementPackDefinition>(collection: CoreElementPackDefinitions);

            // The core library packs are always locked. Modify mode also locks packs with local
            // changes and packs that containers of the implementation library use.
            if (ProjectEditorMode == ProjectEditorMode.Modify)
            {
                // Obtain and add the element packs that have local changes within the current
                // implementation library.
                var implementedEditablePacks =
                    _implementationManagementService.FindViewElementPacksWithLocalChanges(ProjectDefinition
                                                        .ImplementationLibrary);
                coreElementPackDefinition.AddRange(implementedEditablePacks);

                // Obtain and add those element packs which are used by containers of the implementation library.
                foreach (var allElementPackDefinition in ViewElementPackUsages)
                {
                    var usedViewElementContainerPacks =
                        allElementPackDefinition.Value.Any(IsInImplementationLibrary);

                    if (usedViewElementContainerPacks) coreElementPackDefinition.Add(item: allElementPackDefinition.Key);
                }

                // Add the element packs from which the extended element packs were merged.
                var extendedViewElementPacks =
                    coreElementPackDefinition.OfType<IExtendedViewElementPackDefinition>().ToList();

                // Extended packs are locked together with the base pack they were merged from, so
                // the base pack cannot be deselected.
                if (extendedViewElementPacks.Any())
                {
                    coreElementPackDefinition.AddRange(extendedViewElementPacks.Select(o => o.MergedFrom));
                }
            }

            return coreElementPackDefinition;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void UpdateNavigationState(bool status)
        {
            // Setting the flag alone does not refresh the buttons. The RaiseCanExecuteChanged
            // calls below make the UI re-query CanNavigate.
            _canNavigate = status;
            OkCommand.RaiseCanExecuteChanged();
            BackCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }
        
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void ApplyNavigationParameters(ProjectModelSelectorNavigationParameters parameters)
        {
            // Mode is set first because OperatingContext, ExistingExtendedEntities and
            // ExistingExtendedElementPacks all branch on it.
            ProjectEditorMode = parameters.ProjectEditorMode;

            // The search index is built asynchronously alongside the dependency analysis started
            // in InitializeModel.
            BackgroundTaskUtil.ExecuteAsync(CreateSearchIndex);
            
            if (ProjectEditorMode == ProjectEditorMode.Modify)
            {
                // Select the pre-existing entities and element packs along with the core library models.
                SetChecked(collection: ExistingExtendedEntities, isChecked: true);
                SetChecked(collection: ExistingExtendedElementPacks, isChecked: true);
                // Every core-library model in every category is pre-checked, for both entities and
                // element packs.
                var modelDefinition =
                    CategoryTags.SelectMany(selector: GetCoreLibraryModels);
                SetChecked(collection: modelDefinition, isChecked: true);
                SetChecked(collection: ServiceParameterEntities, isChecked: true);

                // Lock the pre-existing entities and element packs as well as the service parameter entities.
                SetLocked(models: ExistingExtendedEntities, isLocked: true);
                SetLocked(models: ExistingExtendedElementPacks, isLocked: true);
                SetLocked(models: ServiceParameterEntities, isLocked: true);
            }
            else
            {
                // New projects pre-check core entities and service parameter entities but lock
                // nothing here. Locking happens once the analysis completes.
                SetChecked(collection: CoreEntityDefinitions, isChecked: true);
                SetChecked(collection: ServiceParameterEntities, isChecked: true);
            }
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void UpdateDependentSelection(ModelChooserViewItem model)
        {
            // Element packs carry no dependency cascade. Only entities are looked up in
            // DependencyMap and UsageMap.
            bool isModelAnEntity = model.ModelDefinition is IEntityDefinition;

            if (!isModelAnEntity) return;

            var entityDefinition = (IEntityDefinition)model.ModelDefinition;

            // Checking an entity checks its direct DependencyMap entry, and unchecking it unchecks
            // its UsageMap entry. SetChecked suppresses the handler, so the cascade goes exactly
            // one map lookup deep from the item the user clicked.
            if (model.IsChecked)
            {
                //Fetch dependencies
                var dependencyFound =
                    DependencyMap.TryGetValue(entityDefinition, out HashSet<IEntityDefinition> dependencies);

                //Update UI
                if (dependencyFound) SetChecked(collection: dependencies, isChecked: true);
            }
            else
            {
                //Fetch usages
                var usageMapFound =
                    UsageMap.TryGetValue(entityDefinition, out HashSet<IEntityDefinition> usageDefinitions);

                //Update UI
                if (usageMapFound) SetChecked(collection: usageDefinitions, isChecked: false);
            }
        }

        /// <summary>
        /// Checks/Unchecks the view items of the specified entities/element packs without triggering the
        /// selection handling.
        /// </summary>
        /// <param name="collection">Entity/ element pack whose selection should be updated in the UI.</param>
        /// <param name="isChecked">If true, the entity/element pack would be checked else unchecked.</param>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void SetChecked(IEnumerable<IPropertiesProviderModelDefinition> collection, bool isChecked)
        {
            // While this flag is true, OnModelPropertyChanged ignores IsChecked changes. Bulk or
            // programmatic updates therefore never cascade into UpdateDependentSelection. The flag
            // is a single bool reset to false at the end, so it is not a nesting counter.
            skipPropertyChange = true;
            var modelItems     = FindModelItems(models: collection);

            foreach (var model in modelItems) model.IsChecked = isChecked;

            skipPropertyChange = false;
        }

        /// <summary>
        /// Gets an enumerator to the specified models while selecting only the non-null entries.
        /// </summary>
        /// <param name="models">
        /// The model providers wrapped around their view model and sometimes even containing a null value too to
        /// which the enumerator should navigate to.
        /// </param>
        /// <returns>
        /// An enumerator to the specified models while selecting only the non-null entries.
        /// </returns>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private IEnumerable<ModelChooserViewItem> FindModelItems(IEnumerable<IPropertiesProviderModelDefinition> models)
        {
            // A null input gives an empty sequence, which is what makes New mode's null extended
            // lists safe to pass.
            return models == null
                       ? Enumerable.Empty<ModelChooserViewItem>()
                       : models.Select(selector: FindModelItem).Where(o => o != null);
        }

        /// <summary>
        /// Closes the project editor.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void CloseProjectEditor()
        {
            // The editor view is looked up in this view model's region, and nothing happens if it
            // is absent.
            IProjectEditorViewModel projectEditorModel =
                Region.Views.OfType<IProjectEditorViewModel>().FirstOrDefault();

            if (projectEditorModel != null)
                NavigationService.Current.Close<IProjectEditorViewModel>(projectEditorModel);
        }

        /// <summary>
        /// Closes the implementation and library home views of the primary work space.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void CloseHomeViews()
        {
            var implementationHome = _regionService.FindViewModel<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
            if (implementationHome != null) NavigationService.Current.Close<IImplementationHomeViewModel>(implementationHome);
            var libraryHome = _regionService.FindViewModel<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
            if (libraryHome != null) NavigationService.Current.Close<ILibraryHomeViewModel>(libraryHome);
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private bool CanNavigate() { return _canNavigate; }

        /// <summary>
        /// Captures the project extension's definitions for entities and element packs.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void SaveProject()
        {
            using (WaitCursor.StartWait())
            {
                //Determine the validity of project editing via extended entities and element packs.
                if (ProjectEditorMode == ProjectEditorMode.Modify)
                {
                    ProjectEditabilityStatus status = GetProjectEditabilityStatus();
                    if (!status.IsProjectEditable)
                    {
                        ConfirmationDialogService.Current.Show(ConfirmationType.Ok, status.ErrorMessage, status.ErrorDescription);
                        return;
                    }
                }

                try
                {
                    // Commands are disabled before any work starts. On failure they stay disabled,
                    // because the exception is rethrown.
                    UpdateNavigationState(status: false);

                    CloseHomeViews();

                    if (ProjectEditorMode == ProjectEditorMode.Create) CreateProject();
                    else UpdateProject();
                }
                catch (Exception)
                {
                    ProjectLocationService.Current.RollbackTransaction();
                    BatchChangeManagementService.Current.Discard();

                    throw;
                }
                // Closing happens only after a successful create or update.
                CloseProjectEditor();
                ExecuteCloseCommand();
            }
        }

        /// <summary>
        /// Validates to check if the derived entities and derived element packs are editable.
        /// </summary>
        /// <returns>The status of project editability.</returns>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private ProjectEditabilityStatus GetProjectEditabilityStatus()
        {
            // Only files from Created and Merge batches are passed to the editability check. Other
            // batch types are ignored.
            IEnumerable<string> batchFiles =
                BatchChangeManagementService.Current.BatchChanges
                                            .Where(batch => batch.BatchType == BatchType.Created ||
                                                            batch.BatchType == BatchType.Merge)
                                            .SelectMany(batch => batch.Files.Select(file => file.FilePath));

            return ProjectEditabilityStatusAssistant.GenerateFrom(ProjectDefinition, batchFiles);
        }

        /// <summary>
        /// Persisting the project extensions for modified entities and element packs.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void UpdateProject()
        {
            var selectedEntityDefinitionsToBeTagged =
                CategoryTags.SelectMany(selector: o => o.SelectedEntities).ToList();

            // Extensions to remove are those existing before editing minus those still selected.
            // For example, existing {A, B} and selected {B, C} removes A, and then generates for B
            // and C.
            var entityDefinitionsToBeRemoved = new HashSet<IEntityDefinition>(collection: ExistingExtendedEntities);

            // Removal runs before generation in both passes below, entities first and then element
            // packs.
            entityDefinitionsToBeRemoved.ExceptWith(other: selectedEntityDefinitionsToBeTagged);

            // Remove the extension for those entities who are not included for the current implementation.
            if (entityDefinitionsToBeRemoved.Count > 0)
                _implementationManagementService.RemoveExtensions(ProjectDefinition.ImplementationLibrary,
                                                                entityDefinitionsToBeRemoved,
                                                                MiriRa.Project.ProjectDefinition.Current,
                                                                OperatingContext);

            // Do generation of extensions for addition of entities in a project
            if (selectedEntityDefinitionsToBeTagged.Any())
            {
                // Entity extensions are generated for the most derived descendants of the
                // selection, not for the selected definitions themselves. Element packs are passed
                // through as selected.
                var actualDefinitions =
                    _implementationManagementService.GetMostDerivedDescendants(selectedEntityDefinitionsToBeTagged,
                                                                               OperatingContext);

                 _implementationManagementService.GenerateExtensions(MiriRa.Project.ProjectDefinition.Current,
                                                                     actualDefinitions,
                                                                     OperatingContext);
            }

            var elementPacksToTag =
                CategoryTags.SelectMany(selector: o => o.SelectedViewElementPacks).ToList();

            var elementPacksToBeRemoved = new HashSet<IViewElementPackDefinition>(collection: ExistingExtendedElementPacks);

            elementPacksToBeRemoved.ExceptWith(elementPacksToTag);

            // Remove the extension for those element packs who are not included for the current implementation.
            if (elementPacksToBeRemoved.Count > 0)
                _implementationManagementService.RemoveExtensions(ProjectDefinition.ImplementationLibrary,
                                                                elementPacksToBeRemoved,
                                                                MiriRa.Project.ProjectDefinition.Current,
                                                                OperatingContext);

            // Do the generation of extensions for addition of element packs in a project.
            if (elementPacksToTag.Any())
                _implementationManagementService.GenerateExtensions(MiriRa.Project.ProjectDefinition.Current,
                                                                    elementPacksToTag,
                                                                    OperatingContext);
            
            // In Modify mode the transaction is discarded and batch changes are closed, rather
            // than committed as in CreateProject.
            ProjectLocationService.Current.DiscardTransaction();
            BatchChangeManagementService.Current.Close();

            // File-watch filters are cleared before watching is reset.
            ProjectWorkspace.ClearFileWatchFilters();

            ProjectWorkspace.ResetFileWatching();
        }

        /// <summary>
        /// Create a new project.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void CreateProject()
        {
            List<IModelDefinition> models = new List<IModelDefinition>();

            //Fetch entities to be tagged
            var modelEntityDefinitions =
                _implementationManagementService.GetMostDerivedDescendants(
                    CategoryTags.SelectMany(selector: o => o.SelectedEntities),
                    OperatingContext);

            //Create entity extensions and  add to list
            models.AddRange(collection: _implementationManagementService.GenerateExtensions(MiriRa.Project.ProjectDefinition.Current,
                                                                                    modelEntityDefinitions,
                                                                                    OperatingContext));

            // Fetch element packs to be tagged
            List<IViewElementPackDefinition> modelElementPackDefinitions =
                CategoryTags.SelectMany(selector: o => o.SelectedViewElementPacks).ToList();

            // Generate element pack extensions and add to list
            if (modelElementPackDefinitions.Any())
            {
                models.AddRange(collection: _implementationManagementService.GenerateExtensions(MiriRa.Project.ProjectDefinition.Current,
                                                                                        modelElementPackDefinitions,
                                                                                        OperatingContext));
            }

            var changeLog =
                ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Project, OperatingContext,
                                                                     MiriRa.Project.ProjectDefinition
                                                                                                .Current.ImplementationLibrary
                                                                                                .LibraryDco);

            // Version control tracking is enabled with the project change log before the change
            // history is updated.
            LibraryDefinitionService.Current.EnableVersionControlTracking(changeLog,
                                                                           MiriRa.Project.ProjectDefinition.Current);

            // Update the Change History File of the implementation library.
            if (models.IsNotEmpty() && MiriRa.Project.ProjectDefinition.Current.ProjectType == ProjectType.Implementation)
            {
                ChangeHistoryService.Current.UpdateProjectChangeHistory(OperatingContext,
                                                                        MiriRa.Project.ProjectDefinition.Current.ImplementationLibrary.LibraryDco,
                                                                        models,
                                                                        new List<Identifier>(),
                                                                        true);

                ChangeHistoryService.Current.SynchronizeLocalChangeHistory(
                    OperatingContext, MiriRa.Project.ProjectDefinition
                                                                                                  .Current
                                                                                                  .ImplementationLibrary
                                                                                                  .LibraryDco);
            }

            ProjectChooser.ProjectLoader.LoadProject(ServiceFactory.Current.Create<IRegionManager>(),
                                                   ProjectDefinition.ProjectDco,
                                                   OperatingContext);
            ProjectChooser.ProjectLoader.NavigateToProjectHome();

            // The commit happens after the project view has been initialized.
            // ProjectCommittedEvent is published only once the commit has returned.
            ProjectLocationService.Current.CommitTransaction();
            CompositeEventBase<ProjectCommittedEvent, ProjectCommittedEventData>.PublishEvent();

            ProjectWorkspace.ResetFileWatching();
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void RestoreLastProject()
        {
            // Modify mode only clears the watch filters. New mode reloads the last loaded project,
            // if any, so the navigation tree matches its state before the editor opened.
            if (ProjectEditorMode == ProjectEditorMode.Modify) ProjectWorkspace.ClearFileWatchFilters();
            else
            {
                var lastLoadedProject = ProjectDefinitionService.Current.RetrieveLastLoadedProjectDco();
                if (lastLoadedProject != null)
                    ProjectChooser.ProjectLoader.LoadProject(lastLoadedProject, OperatingContext, true);
            }
        }

        /// <summary>
        /// Reverts all changes made in the project editor.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void GoBack()
        {
            using (WaitCursor.StartWait())
            {
                // The rollback and discard below happen with commands disabled, so OK cannot run
                // during the revert.
                UpdateNavigationState(status: false);
                ProjectLocationService.Current.RollbackTransaction();
                BatchChangeManagementService.Current.Discard();

                // Reload the last project so that the project navigation tree has the same state as it was
                // before entering the project editor pages.
                RestoreLastProject();
                ExecuteCloseCommand();
            }
        }

        /// <summary>
        /// Discards all changes made and closes the project editor.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void Cancel()
        {
            using (WaitCursor.StartWait())
            {
                UpdateNavigationState(status: false);
                ProjectLocationService.Current.RollbackTransaction();

                // ProjectCommittedEvent is published after the rollback here as well, before batch
                // changes are discarded.
                CompositeEventBase<ProjectCommittedEvent, ProjectCommittedEventData>.PublishEvent();

                BatchChangeManagementService.Current.Discard();

                // Reload the last project so that the project navigation tree has the same state as it was
                // before entering the project editor pages.
                RestoreLastProject();

                // Cancel also closes the editor view, which GoBack does not do.
                ExecuteCloseCommand();
                CloseProjectEditor();
            }
        }

        /// <summary>
        /// Validates the selected models and persists the project extensions.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void ValidateAndSave()
        {
            // Validation covers every selected model across all categories, including those hidden
            // by the current search.
            var taggedModels =
                CategoryTags.SelectMany(selector: o => o.SelectedModels).ToList();

            // Fetch the composition validation errors with respect to existing and generated extensions.
            List<CompositionValidationResult> errorMessages =
                ProjectCompositionValidationService.Current.ValidateProject(ProjectDefinition, taggedModels)
                             .ToList();

            // Any validation message blocks saving. The dialog callback does nothing, so the user
            // stays on this page.
            if (errorMessages.IsNotEmpty())
            {
                var errorMessagesString = errorMessages.Select(selector: o => o.Message).ToList();
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Errors in selected items", errorMessagesString, _ => { }, false);
                return;
            }

            // Start persisting the project extensions for entities and element packs.
            SaveProject();
        }

        /// <summary>
        /// Filters the tags based on the keyword provided.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void OnSearchChange(object sender, EventArgs e)
        {
            // Stopping the timer here makes each pause in typing produce exactly one search.
            _searchFilterTimer.Stop();

            List<Identifier> searchResults = null;

            if (!String.IsNullOrWhiteSpace(value: SearchFilter))
            {
                searchResults = ModelDefinitionSearchService.Current.Search(SearchFilter);
            }

            // A null result set means "no filter". FilterTags then accepts every model. A blank or
            // whitespace-only filter clears the search instead of searching for an empty string.
            _searchResults = (searchResults == null) ? null : new HashSet<Identifier>(collection: searchResults);

            // Each category is refreshed first so that its FilteredModels reflects the new
            // results. Then the outer view is refreshed, and it hides categories whose filtered
            // list became empty.
            foreach (CategoryTagChooserViewItem category in (IEnumerable<CategoryTagChooserViewItem>)_filteredCategoryTags.Source)
            {
                category.Refresh();
            }

            _filteredCategoryTags.View.Refresh();
            // Selection jumps to the first visible category, or to null if every category is
            // filtered out. The explicit OnPropertyChanged forces a notification even when the
            // setter's equality check skipped it.
            SelectedCategory = _filteredCategoryTags.View.OfType<CategoryTagChooserViewItem>().FirstOrDefault();
            OnPropertyChanged(propertyName: nameof(SelectedCategory));
        }

        /// <summary>
        /// Filters the tags when their visibilities are refreshed.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void FilterTags(object sender, FilterEventArgs e)
        {                                            
            // This handler serves both the outer category view and each category's model view,
            // since it is passed to CategoryTagChooserViewItem. An item is therefore either a
            // category or a model, and anything else is rejected.
            bool canShow = false;
            var tag  = e.Item as CategoryTagChooserViewItem;
            var model = e.Item as ModelChooserViewItem;

            if (tag != null && tag.FilteredModels.Any())
            {
                canShow = true;
            }

            // Matching is by model Id against the search result set. Null results accept all
            // models.
            if ((model != null) && (_searchResults == null || _searchResults.Contains(model.ModelDefinition.Id)))
            {
                canShow = true;
            }

            e.Accepted = canShow;
        }

        /// <summary>
        /// Updates the dependent selections when a model gets checked or unchecked by the user.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Before the analysis finishes, the maps are not ready, so user changes do not
            // cascade. Changes to other properties are ignored.
            if (_isEntityAndElementPackAnalysisComplete && args.PropertyName == "IsChecked")
            {
                var modelChooserViewItem = (ModelChooserViewItem)sender;

                if (!skipPropertyChange)
                {
                    UpdateDependentSelection(model: modelChooserViewItem);

                    if (modelChooserViewItem.IsChecked)
                    {
                        // Only a check, not an uncheck, moves the detail panel to the clicked
                        // item.
                        SelectedModel = modelChooserViewItem;
                    }
                }
            }
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void OnLocationAvailabilityChanged(LocationAvailabilityChangeEventData data)
        {
            // FetchInProgress counts as available along with SotreOk. Every other availability
            // value marks the location unavailable.
            IsLocationAvailable =
                data.Availability == LocationAvailability.SotreOk ||
                data.Availability == LocationAvailability.FetchInProgress;
        }

        /// <summary>
        /// Creates and associates a category view item with a filter event.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private CategoryTagChooserViewItem CreateCategoryViewItem(Tag tag)
        {
            return new CategoryTagChooserViewItem(tag, OnModelPropertyChanged,
                                                  TagAggregationService.Current,
                                                  FilterTags);
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private bool IsCoreEntityLibrary(ILibraryDefinition o) { return o.Name == CoreLibraryName; }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private bool IsCoreElementPackLibrary(ILibraryDefinition o) { return o.Name == CoreLibraryName; }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void AnalyzeDependencies()
        {
            // The background analysis holds this lock for its whole run, including the
            // Dispatcher.Invoke below. The DependencyMap, UsageMap and ViewElementPackUsages
            // getters take the same lock. Monitor locks are re-entrant, so the Collect* calls on
            // this thread do not block. Any UI-thread code that reads those maps while the Invoke
            // is pending would deadlock. The block below avoids that because
            // _isEntityAndElementPackAnalysisComplete stays false until its last statement and
            // SetChecked suppresses the change handler.
            lock (_analysisLock)
            {
                // OK, Back and Cancel stay disabled until the maps exist. Those commands and the
                // selection cascade read the maps, which are null before this point.
                UpdateNavigationState(status: false);
                _entityDependencyAnalysis = EntityDependencyEvaluationService.Current
                                                            .EvaluateAllEntityDependencies(ProjectDefinition
                                                                                                          .Libraries,
                                                                                           GlobalContext
                                                                                                            .Current);

                _elementPackDependencyAnalysis = ElementPackDependencyEvaluationService.Current
                                                                .EvaluateAllElementPackDependencies(
                                                                    GlobalContext.Current);

                // The three sets are computed here, off the UI thread, while the lock is held.
                // Only the item updates are marshalled to the dispatcher.
                var lockedEntityDefinitions       = CollectLockedEntityDefinitions();
                var requiredEntityDefinitions     = CollectRequiredEntityDefinitions();
                var lockedElementPackDefinitions  = CollectLockedElementPackDefinitions();

                Application
                    .Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // The pre-existing extensions were locked provisionally in
                        // ApplyNavigationParameters. They are unlocked first so that the
                        // recomputed lock sets below decide the final state. An item that is in
                        // both ends up locked because the unlock runs first.
                        SetLocked(models: ExistingExtendedEntities, isLocked: false);
                        SetLocked(models: ExistingExtendedElementPacks, isLocked: false);
                        // Required entities are checked before locking, because a locked item
                        // should already carry its final check state. SetChecked suppresses the
                        // cascade, so this does not pull in usages or dependencies a second time.
                        SetChecked(collection: requiredEntityDefinitions, isChecked: true);
                        SetLocked(models: lockedEntityDefinitions, isLocked: true);
                        SetLocked(models: lockedElementPackDefinitions, isLocked: true);

                        // This is set on the UI thread, so bindings on this property are raised
                        // from the dispatcher.
                        ExistingEntityDependencies = requiredEntityDefinitions;

                        // From now on the selection changes made by the user update the dependent models.
                        _isEntityAndElementPackAnalysisComplete = true;
                    }));

                // This runs after Invoke returns, which is synchronous, so the commands re-enable
                // only once the UI has been updated.
                UpdateNavigationState(status: true);
            }
        }

        /// <summary>
        /// Subscribes to the changes of the location availability.
        /// </summary>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private SubscriptionToken SubscribeToLocationAvailability()
        {
            return CompositeEventBase<LocationAvailabilityChangeEvent, LocationAvailabilityChangeEventData>
                  .SubscribeUsing(OnLocationAvailabilityChanged);
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private bool IsInImplementationLibrary(IViewElementContainerDefinition o)
        {
            // object.Equals also gives false, rather than throwing, when the container has no
            // library definition.
            return object.Equals(objA: ProjectDefinition.ImplementationLibrary, objB: o.LibraryDefinition);
        }

        #region Private Methods

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private void CreateSearchIndex()
        {
            List<IModelDefinition> allModelDefinitions = new List<IModelDefinition>();
            // The cast picks the RetrieveDefinitions overload for IEntityDefinition. The index
            // covers every entity and element pack definition visible in the operating context,
            // not only the tagged ones.
            allModelDefinitions.AddRange(collection: EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext));
            allModelDefinitions.AddRange(collection:
                                         ViewElementPackDefinitionService.Current.RetrieveDefinitions(OperatingContext));

            ModelDefinitionSearchService.Current.CreateIndex(allModelDefinitions);
        }

        /// <summary>
        /// Extracts the property providers of the core library from the specified category.
        /// </summary>
        /// <param name="category">The category from which the properly providers should be extracted.</param>
        /// <returns>The property providers of the core library from the specified category.</returns>
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private IEnumerable<IPropertiesProviderModelDefinition>
            GetCoreLibraryModels(CategoryTagChooserViewItem category)
        {
            return category.Models.Select(selector: o => o.ModelDefinition)
                           .Where(IsCoreLibraryModel);
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private bool IsCoreLibraryModel(IPropertiesProviderModelDefinition o)
        {
            return o.LibraryDefinition.Name == CoreLibraryName;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private ModelChooserViewItem FindModelItem(IPropertiesProviderModelDefinition o)
        {
            foreach (var category in CategoryTags)
            {
                foreach (var model in category.Models)
                {
                    // The search runs in category order and stops at the first match. A definition
                    // listed under several categories only has its first view item updated. Each
                    // lookup costs up to categories × models comparisons.
                    if (Equals(objA: model.ModelDefinition, objB: o))
                        return model;
                }
            }
            return null;
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the presentation title of the view.
        /// </summary>
        public override string Title => ProjectName;

        /// <summary>
        /// Gets a value indicating whether the navigation is enabled for this view.
        /// </summary>
        public override bool IsNavigationEnabled => false;

        /// <summary>
        /// Gets the operating context for the current view. When a new project is created, the operating
        /// context is the <see cref="GlobalContext"/>, otherwise the dependency context of the implementation library.
        /// </summary>
        public override IOperatingContext      OperatingContext
        {
            get
            {
                // The context is cached on first read and never recomputed. A read before
                // ProjectEditorMode is set fixes the context for the default mode. New projects
                // use the global context; modified projects use the implementation library's
                // dependency context.
                return ProjectEditorMode == ProjectEditorMode.Create
                           ? _operatingContext ?? (_operatingContext = GlobalContext.Current)
                           : _operatingContext ?? (_operatingContext = new LibraryDependencyContext(
                                                       ProjectDefinition.ImplementationLibrary,
                                                       false));
            }
        }

        /// <summary>
        /// Gets  the tagged entity dependencies that create a complex relation to restrict the availability of
        /// other entities/ element packs to be selected.
        /// </summary>
        private IEnumerable<IEntityDefinition> ExistingEntityDependencies
        {
            set
            {
                OnPropertyChanging(propertyName: nameof(ExistingEntityDependencies));
                if (Equals(objA: ExistingEntityDependencies, objB: value)) return;
                _existingEntityDependencies = value;
                OnPropertyChanged(propertyName: nameof(ExistingEntityDependencies));
            }
            get => _existingEntityDependencies;
        }

        /// <summary>
        /// Gets or sets the selected category of the tag dialog.
        /// </summary>
        public CategoryTagChooserViewItem SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(objA: _selectedCategory, objB: value)) return;

                OnPropertyChanging(propertyName: nameof(SelectedCategory));
                _selectedCategory = value;
                OnPropertyChanged(propertyName: nameof(SelectedCategory));
            }
        }

        /// <summary>
        /// Gets or sets the selected model of the tag dialog.
        /// </summary>
        public ModelChooserViewItem SelectedModel
        {
            get => _selectedModel;
            set
            {
                if (Equals(objA: _selectedModel, objB: value)) return;

                // IsModelPanelvisible is derived from SelectedModel, so both are notified
                // together.
                OnPropertyChanging(propertyName: nameof(IsModelPanelvisible));
                OnPropertyChanging(propertyName: nameof(SelectedModel));
                _selectedModel = value;
                OnPropertyChanged(propertyName: nameof(IsModelPanelvisible));
                OnPropertyChanged(propertyName: nameof(SelectedModel));
            }
        }


        /// <summary>
        /// Gets if the model panel of the tag dialog should be visible or not.
        /// </summary>
        public bool IsModelPanelvisible =>
            SelectedModel != null;

        /// <summary>
        /// Gets the project definition being used in the current context.
        /// </summary>
        public IProjectDefinition ProjectDefinition =>
            MiriRa.Project.ProjectDefinition.Current;

        /// <summary>
        /// Gets or sets the command which will perform the cancellation of chosen tags.
        /// </summary>
        public DelegateCommand CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(objA: _cancelCommand, objB: value)) return;

                OnPropertyChanging(propertyName: nameof(CancelCommand));
                _cancelCommand = value;
                OnPropertyChanged(propertyName: nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Gets or sets the command which will move the control to the previous page of the wizard.
        /// </summary>
        public DelegateCommand BackCommand
        {
            get => _backCommand;
            private set
            {
                if (Equals(objA: _backCommand, objB: value)) return;

                OnPropertyChanging(propertyName: nameof(BackCommand));
                _backCommand = value;
                OnPropertyChanged(propertyName: nameof(BackCommand));
            }
        }

        /// <summary>
        /// Gets or sets the command which will perform the actual action for the Project Model Selector.
        /// </summary>
        public DelegateCommand OkCommand
        {
            get => _okCommand;
            private set
            {
                if (Equals(objA: _okCommand, objB: value)) return;

                OnPropertyChanging(propertyName: nameof(OkCommand));
                _okCommand = value;
                OnPropertyChanged(propertyName: nameof(OkCommand));
            }
        }

        /// <summary>
        /// Gets the <see cref="ICollectionView"/> based on which the tags should be presented.
        /// </summary>
        public ICollectionView FilteredCategoryTags
        {
            get
            {
                // The view is built once, on first access, using OperatingContext.
                // ProjectEditorMode must therefore be set before anything reads this property or
                // CategoryTags; otherwise the tags come from the wrong context.
                if (_filteredCategoryTags != null) return _filteredCategoryTags.View;

                // Union removes tags that occur for both entities and element packs, so each
                // category appears once. The list is ordered by TagName.
                var tagDefinitions = TagAggregationService.Current
                                    .FindTagsForModelsOfType<IEntityDefinition>(TagType.Category,
                                                                                OperatingContext).Union(
                                         TagAggregationService.Current
                                            .FindTagsForModelsOfType<IViewElementPackDefinition>(TagType.Category,
                                                                                                 OperatingContext));

                _filteredCategoryTags = new CollectionViewSource
                                        {
                                            Source = tagDefinitions.OrderBy(keySelector: tag => tag.TagName)
                                                                   .Select(selector: CreateCategoryViewItem).ToList()
                                        };
                _filteredCategoryTags.Filter += FilterTags;
                return _filteredCategoryTags.View;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the project location is available.
        /// </summary>
        public bool IsLocationAvailable
        {
            get => _isLocationAvailable;
            set
            {
                if (_isLocationAvailable == value) return;

                OnPropertyChanging(propertyName: nameof(IsLocationAvailable));
                _isLocationAvailable = value;
                OnPropertyChanged(propertyName: nameof(IsLocationAvailable));
            }
        }

        /// <summary>
        /// This enumerates all categories, not only the filtered ones. Selections hidden by the
        /// search are still saved and validated.
        /// </summary>
        private IEnumerable<CategoryTagChooserViewItem> CategoryTags =>
            (List<CategoryTagChooserViewItem>)FilteredCategoryTags.SourceCollection;

        /// <summary>
        /// Gets the string inputted by the user in the filter.
        /// </summary>
        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                // The comparison is ordinal, so a change only in letter case still restarts the
                // search timer.
                if (String.Equals(a: _searchFilter, b: value, comparisonType: StringComparison.Ordinal)) return;

                OnPropertyChanging(propertyName: nameof(SearchFilter));
                _searchFilter = value;
                OnPropertyChanged(propertyName: nameof(SearchFilter));

                // Timer is being used in case the user stops typing.
                _searchFilterTimer.Stop();
                _searchFilterTimer.Start();
            }
        }

        /// <summary>
        /// Gets or sets the project editor mode which this <see cref="ProjectModelSelectorViewModel"/>
        /// will be used for.
        /// </summary>
        private ProjectEditorMode ProjectEditorMode
        {
            get => _projectEditorMode;
            set
            {
                if (_projectEditorMode == value) return;

                // The operating context, the existing extension lists and the mode are announced
                // as changed together because all three are derived from the mode.
                OnPropertyChanging(
                    propertyName: nameof(OperatingContext)); // _operatingContext is not backed by a property;
                OnPropertyChanging(propertyName: nameof(ExistingExtendedEntities));
                OnPropertyChanging(propertyName: nameof(ExistingExtendedElementPacks));
                OnPropertyChanging(propertyName: nameof(ProjectEditorMode));
                _projectEditorMode = value;
                OnPropertyChanged(
                    propertyName: nameof(OperatingContext)); // _operatingContext is not backed by a property;
                OnPropertyChanged(propertyName: nameof(ExistingExtendedEntities));
                OnPropertyChanged(propertyName: nameof(ExistingExtendedElementPacks));
                OnPropertyChanged(propertyName: nameof(ProjectEditorMode));
            }
        }

        /// <summary>
        /// This is null in New mode. FindModelItems and SetChecked accept null as empty, but code
        /// that enumerates it directly must first check for Modify mode. It holds the base
        /// definitions (MergedFrom), not the extensions, so it can be compared against user
        /// selections.
        /// </summary>
        private List<IEntityDefinition> ExistingExtendedEntities =>
            ProjectEditorMode == ProjectEditorMode.Create
                ? null
                : _existingExtendedEntities ?? (_existingExtendedEntities = ProjectDefinition
                                                                                   .ImplementationLibrary
                                                                                   .EntityDefinitions.OfType<IExtendedEntityDefinition>().Select(selector: entityDefinition => entityDefinition.MergedFrom)
                                                                                   .ToList());

        /// <summary>
        /// This is cached on first use with the OperatingContext current at that time, and is never
        /// null after the first read.
        /// </summary>
        private HashSet<IEntityDefinition> ServiceParameterEntities =>
            _serviceParameterEntities ??
            (_serviceParameterEntities =
                 _implementationManagementService.FindServiceParameterEntities(OperatingContext).ToHashSet());

        private List<IViewElementPackDefinition> ExistingExtendedElementPacks =>
            ProjectEditorMode == ProjectEditorMode.Create
                ? null
                : _existingExtendedElementPacks ?? (_existingExtendedElementPacks = ProjectDefinition
                                                           .ImplementationLibrary.ViewElementPackDefinitions
                                                          .OfType<IExtendedViewElementPackDefinition>().Select(selector: elementPackDefinition => elementPackDefinition.MergedFrom)
                                                          .ToList());

        /// <summary>
        /// Core library membership is decided by comparing the library name with this setting, for
        /// entities, element packs and core models alike.
        /// </summary>
        private string CoreLibraryName =>
            MiriRa.Configuration.Settings.Current.CoreLibraryName;

        /// <summary>
        /// Returns the collection of entity definitions for the core library.
        /// </summary>
        private IEnumerable<IEntityDefinition> CoreEntityDefinitions =>
            ProjectDefinition.Libraries.Where(IsCoreEntityLibrary).SelectMany(selector: library => library.EntityDefinitions);

        /// <summary>
        /// Returns the collection of element pack definitions for the core library.
        /// </summary>
        private IEnumerable<IViewElementPackDefinition> CoreElementPackDefinitions =>
            ProjectDefinition
                  .Libraries.Where(IsCoreElementPackLibrary)
                  .SelectMany(selector: library => library.ViewElementPackDefinitions);

        /// <summary>
        /// Gets the IImplementationManagementService implementation.
        /// </summary>
        private IImplementationManagementService _implementationManagementService =>
            ImplementationManagementService.Current;

        /// <summary>
        /// Gets the project name.
        /// </summary>
        private string ProjectName =>
            ProjectDefinition.Name;

        /// <summary>
        /// These getters return the analysis result's map under the lock, but callers use the map
        /// after the lock is released. Before AnalyzeDependencies assigns the result, the getter
        /// throws NullReferenceException.
        /// </summary>
        private IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> UsageMap
        {
            get
            {
                lock (_analysisLock)
                {
                    return _entityDependencyAnalysis.UsageMap;
                }
            }
        }

        private IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> DependencyMap
        {
            get
            {
                lock (_analysisLock)
                {
                    return _entityDependencyAnalysis.DependencyMap;
                }
            }
        }

        private IDictionary<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>>
            ViewElementPackUsages
        {
            get
            {
                lock (_analysisLock)
                {
                    return _elementPackDependencyAnalysis.ViewElementPackUsages;
                }
            }
        }
        

        #endregion
    }
}
