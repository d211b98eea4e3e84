/*
 * Edits one view definition. The view model holds the definition, keeps a lazily built per-region
 * dictionary of diagram models, and runs refresh, save and first-save setup through shared
 * services. On navigation it either clones a stored definition found by id, or builds a new one
 * tagged with the requested category. Every path that swaps in a definition goes through
 * InitializeViewDefinition, which hooks property-change handling and registers the matching
 * unsubscribe. Refresh and update pause the change monitor while they reset selection, layouts and
 * the region cache. Saving checks for name clashes, notifies pre-save subscribers and saves; a
 * view's first save also creates a non-removable load behaviour process.
 */
#region Using Directives

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.View.Attribute;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ViewEditor;
using Renravel.UI.View.ViewEditorCommon;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Renravel.Infrastructure.UserInterface;

#endregion

namespace Renravel.UI.View.ViewEditor
{
    /// <summary>
    ///     Interaction logic for the ViewEditor.
    /// </summary>
    public class ViewEditorViewModel : ViewElementContainerEditorViewModelBase, IViewEditorViewModel, ViewElementPackEditor.IViewElementContainerEditorComponentSource
    {
        /// <summary>
        /// Cache behind RegionDiagramModels, keyed by region name. It is set to null whenever the
        /// definition or the editor state is replaced, so the next read rebuilds it from the
        /// current regions.
        /// </summary>
        private Dictionary<string, ViewDiagramModel> regionDiagramModels;
        private IViewDefinition viewDefinition;
        /// <summary>
        /// Backing delegate for the OnPreSaveEventHandler event. ExecuteSaveCommand invokes it
        /// after validation passes and before the definition is saved.
        /// </summary>
        private EventHandler onPreSaveEventHandler;
        private Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges;
        private IEntityDataItem _selectedProperty;
        private DelegateCommand pageSelectedCommand;
        private DelegateCommand<string> regionSelectedCommand;

        /// <inheritdoc />
        public override IEditableComponent EditableComponent => ViewDefinition;

        /// <inheritdoc />
        public override string ThumbnailCaption => $"{ViewGroupName} {Title}{(IsDirty ? "*" : string.Empty)}";

        public IEntityDataItem SelectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                // Assigning the item that is already selected returns here, so rebinding the same
                // item raises no changing or changed notifications.
                if (Equals(_selectedProperty, value))
                {
                    return;
                }

                OnPropertyChanging();
                _selectedProperty = value;
                OnPropertyChanged();
            }
        }

        private bool _showExpandedTab;

        public bool ShowExpandedTab
        {
            get => _showExpandedTab;
            set
            {
                // Same guard as SelectedProperty: setting the current value raises no
                // notifications.
                if (_showExpandedTab == value)
                {
                    return;
                }

                OnPropertyChanging();
                _showExpandedTab = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the collection of model definitions that currently have pending changes.
        /// </summary>
        /// <value>The collection of model definitions with pending changes.</value>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get => modelDefinitionsWithPendingChanges;
            set
            {
                OnPropertyChanging();
                if (Equals(ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }

                modelDefinitionsWithPendingChanges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the <see cref="ViewDefinition"/> for the , which is the model being edited/previewed.
        /// </summary>
        /// <value>The <see cref="ViewDefinition"/> for the view.</value>
        public IViewElementContainerDefinition ModelDefinition
        {
            get => viewDefinition;
            set
            {
                // Changing notifications are raised before the equality check, so an unchanged
                // assignment sends changing events with no matching changed events. The cached
                // RegionDiagramModels are cleared after initialisation.
                OnPropertyChanging(nameof(ViewDefinition));
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(RegionDiagramModels));
                OnPropertyChanging(nameof(AllDiagramNodes));
                OnPropertyChanging();
                if (Equals(ModelDefinition, value))
                {
                    return;
                }

                // The cache is cleared only after the new definition is installed. Each changed
                // notification below then makes bindings read RegionDiagramModels and
                // AllDiagramNodes rebuilt from the new definition's regions.
                InitializeViewDefinition(value);
                regionDiagramModels = null;

                OnPropertyChanged(nameof(ViewDefinition));
                OnPropertyChanged(nameof(RegionDiagramModels));
                OnPropertyChanged(nameof(AllDiagramNodes));
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the <see cref="ViewDefinition"/> for the , which is the model being edited/previewed.
        /// </summary>
        /// <value>The <see cref="ViewDefinition"/> for the view.</value>
        public IViewDefinition ViewDefinition
        {
            // ModelDefinition returns the same field, so this yields the held definition typed as
            // IViewDefinition, or null when none is set.
            get => ModelDefinition as IViewDefinition;
            set
            {
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(ModelDefinition));
                OnPropertyChanging(nameof(RegionDiagramModels));
                OnPropertyChanging(nameof(AllDiagramNodes));
                OnPropertyChanging();
                // Mirrors the ModelDefinition setter, but compares against the field directly and
                // announces ModelDefinition as a dependent name instead of ViewDefinition.
                if (Equals(viewDefinition, value))
                {
                    return;
                }

                InitializeViewDefinition(value);
                regionDiagramModels = null;

                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(RegionDiagramModels));
                OnPropertyChanged(nameof(AllDiagramNodes));
                OnPropertyChanged(nameof(ModelDefinition));
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the regions that are part of this diagram and the diagram models in those regions
        /// </summary>
        /// <value>The region diagram models.</value>
        public Dictionary<string,ViewDiagramModel> RegionDiagramModels => regionDiagramModels ?? (regionDiagramModels = ViewDefinition.ViewDefinitionRegions.ToDictionary(region => region.RegionName, region => region.ViewDiagramModel));

        /// <summary>
        ///     Gets the <see cref="DelegateCommand"/> for when a page (diagram) is selected.
        /// </summary>
        /// <value>The <see cref="DelegateCommand"/> for when a page (diagram) is selected.</value>
        public DelegateCommand PageSelectedCommand
        {
            get => pageSelectedCommand;
            set
            {
                if (Equals(pageSelectedCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                pageSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the <see cref="DelegateCommand{T}"/> for when a region (page) is selected.
        /// </summary>
        /// <value>The <see cref="DelegateCommand{T}"/> for when a region (page) is selected.</value>
        public DelegateCommand<string> RegionSelectedCommand
        {
            get => regionSelectedCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(RegionSelectedCommand, value))
                {
                    return;
                }

                regionSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override bool SupportsGroupName => true;

        /// <inheritdoc />
        public override string EnterNameWatermark => "Enter View Name";

        /// <inheritdoc />
        public override IEnumerable<ViewDiagramNode> AllDiagramNodes => RegionDiagramModels.SelectMany(entry => entry.Value.ViewDiagramNodes);

        /// <summary>
        /// Custom accessors update the handler list without a lock. Each loop builds a new combined
        /// delegate from a snapshot and swaps it in only if the field still holds that snapshot.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler
        {
            add
            {
                var currentHandler = onPreSaveEventHandler;
                EventHandler snapshotHandler;
                do
                {
                    snapshotHandler = currentHandler;
                    var updatedHandler = (EventHandler)Delegate.Combine(snapshotHandler, value);
                    // CompareExchange returns the value it found. If another thread changed the
                    // field after the snapshot was read, that value differs, the loop repeats with
                    // it, and the concurrent change is not lost.
                    currentHandler = Interlocked.CompareExchange(ref onPreSaveEventHandler, updatedHandler, snapshotHandler);
                }
                while (currentHandler != snapshotHandler);
            }
            remove
            {
                var currentHandler = onPreSaveEventHandler;
                EventHandler snapshotHandler;
                do
                {
                    snapshotHandler = currentHandler;
                    // Delegate.Remove returns the list unchanged when the handler is not
                    // subscribed, so removing an unknown handler still ends the loop after one
                    // successful swap.
                    var updatedHandler = (EventHandler)Delegate.Remove(snapshotHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref onPreSaveEventHandler, updatedHandler, snapshotHandler);
                }
                while (currentHandler != snapshotHandler);
            } 
        }

        /// <inheritdoc />
        public ViewEditorViewModel(IViewElementContainerEditorView view) : base(view)
        {
            // Set through the property, so construction starts with an empty dictionary and raises
            // the usual notifications.
            ModelDefinitionsWithPendingChanges = new Dictionary<Identifier, IEntityDefinition>();
        }

        /// <inheritdoc />
        public void RefreshModel()
        {
            // The result of TryRefresh is not checked, so both changed notifications are raised
            // whether or not a stored copy was found.
            TryRefresh();
            OnPropertyChanged(nameof(ModelDefinition));
            OnPropertyChanged(nameof(ViewDefinition));
        }

        /// <inheritdoc />
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            // With ignoreDirty false and IsDirty false, saving is refused at once. With
            // ignoreDirty true, a clean view named "Orders" that is unlocked and the latest
            // version returns true.
            if (!ignoreDirty && !IsDirty)
            {
                return false;
            }

            return !IsLocked && !string.IsNullOrWhiteSpace(ViewName) && IsLatestVersion;
        }

        /// <inheritdoc />
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <inheritdoc />
        public override void InitializeModel(NavigationContext navigationContext)
        {
            // Base initialisation runs first. The fallback below only applies when nothing has set
            // a definition by the time it returns.
            base.InitializeModel(navigationContext);

            // If some other client is navigating to the editor directly without providing and initial model definition,
            // we must initialize the value we use to hold the model being edited from the parameters provided.
            if (ViewDefinition == null)
            {
                // Wraps the raw navigation parameters to read the view id and category name used
                // to load or create the definition.
                var parameters = new ViewEditorNavigationParameters(navigationContext.Parameters);
                InitializeViewDefinitionFrom(parameters);
            }
        }

        /// <inheritdoc />
        public override void NavigateToTagView()
        {
            NavigationService.Current.NavigateTo<IViewElementContainerTagListEditorViewModel>(RegionManager, RegionNames.ModelEditorTagListTabRegion,
                                                                                              o =>
                                                                                              {
                                                                                                  // The tag list editor gets this editor as its source
                                                                                                  // and is refreshed with the current container
                                                                                                  // definition before it is shown.
                                                                                                  o.SourceEditor = this;
                                                                                                  o.Refresh(ViewElementContainerDefinition);
                                                                                              });
        }

        /// <inheritdoc />
        public override void ArrangeAllDiagrams(bool affectsPreview = true)
        {
            // Walks the definition's regions directly rather than the cached dictionary, and
            // passes affectsPreview through to each region's diagram.
            foreach (var region in ViewDefinition.ViewDefinitionRegions)
            {
                ArrangeDiagram(region.ViewDiagramModel, affectsPreview);
            }
        }

        /// <inheritdoc />
        protected override void OnViewInitiallyLoaded()
        {
            base.OnViewInitiallyLoaded();

            // When no node is selected, the properties panel opens on the view's own properties.
            if (SelectedNodes == null || !SelectedNodes.Any())
            {
                ShowViewProperties();
            }
        }

        /// <inheritdoc />
        protected override bool TryRefresh()
        {
            // Reloads the stored copy by the current id. If the service has none, false is
            // returned and the current definition and state are left as they are.
            ExistingModelDefinition = ViewDefinitionService.Current.FindById(ViewDefinition.Id);

            if (ExistingModelDefinition == null)
            {
                return false;
            }

            // The monitor is paused so that replacing the definition and resetting selection and
            // layouts are not reported as user edits. The editor then works on the object returned
            // by Clone, not the one the service returned.
            ChangeMonitor.Pause();
            InitializeViewDefinition((ViewDefinition)ExistingModelDefinition.Clone());
            ResetViewModelState();
            ChangeMonitor.Resume();

            return true;
        }

        /// <inheritdoc />
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Updates the existing definition in place rather than replacing it, so no new
            // property-change subscription is added here.
            ChangeMonitor.Pause();
            ViewDefinition.UpdateFrom(updateFromSource, OperatingContext);
            ResetViewModelState();
            ChangeMonitor.Resume();
        }

        /// <inheritdoc />
        protected override void ExecuteSaveCommand()
        {
            // Nothing happens unless CanSaveView passes, which includes its dialogs. Pre-save
            // subscribers run before the helper saves, and the add-behaviour command then
            // re-evaluates whether it can execute.
            if (CanSaveView())
            {
                onPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
                // SaveComponent is passed to the helper as the save delegate, together with the
                // definition.
                new RefactorableModelSaveHelper(OperatingContext).Save(ViewDefinition, SaveComponent);
                AddBehaviorCommand.RaiseCanExecuteChanged();
            }
        }

        /// <inheritdoc />
        protected override void PerformSave()
        {
            base.PerformSave();

            // Runs only for a view created in this editor that had no stored copy. The stored copy
            // is reloaded first, and then the load behaviour is built from it.
            if (ExistingModelDefinition == null && HasNeverBeenSaved)
            {
                TryRefresh();
                CreateInitializationBehavior();
            }
        }

        /// <inheritdoc />
        protected override bool CanExecuteSaveCommand()
        {
            // Passing false keeps the dirty check, so an unchanged view cannot be saved through
            // the command.
            return CanExecuteSaveCommand(false);
        }

        /// <inheritdoc />
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Created after the base commands. A region name selects that region's diagram; a page
            // selection switches back to the view properties.
            RegionSelectedCommand = new DelegateCommand<string>(OnRegionSelected);
            PageSelectedCommand = new DelegateCommand(ShowViewProperties);
        }

        /// <inheritdoc />
        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // An open editor is reused for navigation only when the requested ViewId equals the id
            // of the definition it holds.
            var parameters = new ViewEditorNavigationParameters(navigationContext.Parameters);
            return ViewDefinition.Id == parameters.ViewId;
        }

        /// <inheritdoc />
        protected override void UpdateNamespace()
        {
            // Rebuilds the namespace from the library and the current group name, so a group
            // rename is carried into it.
            ViewDefinition.Namespace = CreateViewElementContainerNamespace(LibraryDefinition, ViewElementContainerDefinition.GroupName);
        }

        /// <summary>
        /// Every path that installs a definition uses this method. It stores the definition, has
        /// the change monitor watch its property collection, and subscribes to its view properties.
        /// </summary>
        private void InitializeViewDefinition(IViewElementContainerDefinition value)
        {
            viewDefinition = (IViewDefinition)value;
            ChangeMonitor.MonitorCollection(ViewDefinition.Properties);

            if (viewDefinition != null)
            {
                // ReSharper disable once LocalVariableHidesMember
                var viewDefinition = this.viewDefinition;
                viewDefinition.ViewDefinitionProperties.PropertyChanged += ViewDefinitionPropertiesOnPropertyChanged;
                CleanupActions.Add(() => viewDefinition.ViewDefinitionProperties.PropertyChanged -= ViewDefinitionPropertiesOnPropertyChanged);
            }
        }

        private void InitializeViewDefinitionFrom(IViewDefinition value)
        {
            InitializeViewDefinition(value);
        }

        private void ResetViewModelState()
        {
            // Order matters here. Layout hashes and selection are cleared and the region cache is
            // dropped and announced before layouts are restored from the definition's regions.
            DiagramLayoutHashLookup.Clear();
            SelectedNodes = Enumerable.Empty<ViewDiagramNode>();
            regionDiagramModels = null;
            OnPropertyChanged(nameof(RegionDiagramModels));
            RestoreDiagramLayouts();
            OnPropertyChanged(nameof(Behaviors));
            OnPropertyChanged(nameof(ViewName));
        }

        private void CreateInitializationBehavior()
        {
            // Loads the stored definition by id, not the editing copy, and uses it as the owner of
            // the new process and as input to the builder.
            var viewDefinition = ViewDefinitionService.Current.FindById(ViewDefinition.Id);
            var processDefinition = new ProcessDefinition("OnLoadView", GuidIdentifier.NewGuid, LibraryDefinition.LibraryDco, viewDefinition);
            // The OR keeps any classification flags the process already has and adds Api.
            // IsRemovable false marks the process as one that should not be removed.
            processDefinition.Classification |= ProcessClassificationType.Api;
            processDefinition.IsRemovable = false;

            var builder = new ViewInitializationBehaviorBuilder(viewDefinition);

            builder.BuildBehavior(processDefinition, OperatingContext);

            // The process is saved into the project, and version-control tracking is then enabled
            // for it.
            LibraryDefinitionService.Current.SaveModel(processDefinition, OperatingContext, ProjectDefinition);
            LibraryDefinitionService.Current.EnableVersionControlTracking(processDefinition, ProjectDefinition);
        }

        private void InitializeViewDefinitionFrom(ViewEditorNavigationParameters parameters)
        {
            // A null result means no stored view has this id, so the editor starts a new, unsaved
            // view.
            ExistingModelDefinition = ViewDefinitionService.Current.FindById(parameters.ViewId);

            if (ExistingModelDefinition == null)
            {
                // The user is creating a new View.
                HasNeverBeenSaved = true;
                // New views always go into the project's implementation library.
                LibraryDefinition = ProjectDefinition.ImplementationLibrary;

                var viewId = parameters.ViewId;
                var libraryDco = LibraryDefinition.LibraryDco;

                // The view and its entity definition both use the requested ViewId. The namespace
                // is built without a group name.
                InitializeViewDefinition(new ViewDefinition(null, viewId, new EntityDefinition(null, parameters.ViewId, LibraryDefinition.LibraryDco, null), libraryDco, namespaceInfo: CreateViewElementContainerNamespace(LibraryDefinition)));

                ViewDefinition.Tags.Add(new Tag(parameters.CategoryName, TagType.Category));
            }
            else
            {
                // An existing view keeps its own library and is edited through a clone, with
                // diagram layouts restored from its regions.
                LibraryDefinition = ExistingModelDefinition.LibraryDefinition;
                InitializeViewDefinition((IViewDefinition)ExistingModelDefinition.Clone());
                RestoreDiagramLayouts();
            }

            // The extra action runs once and is then cleared, so a later initialisation does not
            // repeat it.
            if (AdditionalInitializationAction != null)
            {
                AdditionalInitializationAction();
                AdditionalInitializationAction = null;
            }
        }

        private void RestoreDiagramLayouts()
        {
            // Each region's diagram model gets its layout initialised; a definition with no
            // regions restores nothing.
            foreach (var diagramModel in ViewDefinition.ViewDefinitionRegions.Select(region => region.ViewDiagramModel))
            {
                InitializeDiagramLayout(diagramModel);
            }
        }

        private NamespaceInfo CreateViewElementContainerNamespace(ILibraryDefinition libraryDefinition, string groupName = null)
        {
            // groupName defaults to null. New views get a namespace without a group, while
            // UpdateNamespace passes the container's current group name.
            return new NamespaceInfo(groupName, libraryDefinition,
                                     ModelType.View);
        }

        private void ViewDefinitionPropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A preview refresh is scheduled only when the changed property carries
            // AffectsRenderAttribute on the properties object's type. Every change, marked or not,
            // still raises change detection below.
            if (ViewDefinition.ViewDefinitionProperties.GetType().PropertyHasAttribute<AffectsRenderAttribute>(propertyChangedEventArgs.PropertyName))
            {
                ScheduleRefreshPreview();
            }

            ChangeMonitor.RaiseChangeDetectedEvent();
        }

        private bool CanSaveView()
        {
            // Three name checks run in order, and the first failure shows an OK dialog and blocks
            // the save. For example, a view whose DisplayName equals LibraryDefinition.Name passes
            // the first check and is stopped by the second.
            if (ViewDefinitionService.Current.IsDuplicateName(ViewDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A View named {ViewDefinition.DisplayName} already exists.", "Enter a unique name and try again.");
                return false;
            }

            if (ViewDefinition.DisplayName == LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A View cannot be named the same as the Project ({ViewDefinition.DisplayName}).", "Enter a different name and try again.");
                return false;
            }

            if (ViewElementPackDefinitionService.Current.IsDuplicateName(ViewDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A View cannot be named {ViewDefinition.DisplayName} since there is an Element Pack named the same.", "Enter a unique name and try again.");
                return false;
            }

            return true;
        }

        private void ShowViewProperties()
        {
            // If the view properties editor is already the first active view in the properties
            // region, nothing is reset or navigated.
            if (RegionManager.Regions[RegionNames.ViewEditorPropertiesRegion].ActiveViews.FirstOrDefault() is IViewPropertiesEditorViewModel)
            {
                return;
            }

            // Clears the current diagram and the panel before navigating. The properties editor
            // receives this editor's ChangeMonitor, itself as definition provider, and the library
            // and project.
            CurrentDiagramModel = null;
            ClearPropertiesPanel();
            PropertiesPanelTitle = "View";
            NavigationService.Current.NavigateTo<IViewPropertiesEditorViewModel>(RegionManager, RegionNames.ViewEditorPropertiesRegion, o =>
                                                                                                                                      {
                                                                                                                                          o.ChangeMonitor = ChangeMonitor;
                                                                                                                                          o.ViewDefinitionProvider = this;
                                                                                                                                          o.LibraryDefinition = LibraryDefinition;
                                                                                                                                          o.ProjectDefinition = ProjectDefinition;
                                                                                                                                      });
        }

        private void OnRegionSelected(string regionName)
        {
            // First throws InvalidOperationException if no region has this name. Nodes are
            // unselected before CurrentDiagramModel switches to the chosen region's diagram.
            var viewDefinitionRegion = ViewDefinition.ViewDefinitionRegions.First(region => region.RegionName == regionName);
            ViewManager.UnselectAllNodes();

            CurrentDiagramModel = viewDefinitionRegion.ViewDiagramModel;

            ShowViewElementEditor(viewDefinitionRegion);
        }

        bool IModelEditorComponentSource<IViewElementContainerDefinition>.IsSaving
        {
            // Explicit interface members forward to the base class's saving flag and check-out.
            get => base.IsSaving;
            set => base.IsSaving = value;
        }

        void IModelEditorComponentSource<IViewElementContainerDefinition>.CheckOut()
        {
            base.CheckOut();
        }
    }
}
