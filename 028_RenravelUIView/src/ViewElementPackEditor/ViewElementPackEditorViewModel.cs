using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Regions;
using Renravel.UI.View.ViewEditorCommon;
using MiriRa.View;
using Renravel.UI.View.ViewEditor;
using Renravel.Infrastructure;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa;
using System.Windows;
using System.ComponentModel;
using MiriRa.Project;
using MiriRa.Process;
using MiriRa.Taxonomy;
using Renravel.UI.Common.UserControls;
using MiriRa.Common;
using MiriRa.Entity;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure.Composition;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.ViewEditor;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.UI.View.ViewElementPackEditor
{
    public class ViewElementPackEditorViewModel : ViewElementContainerEditorViewModelBase, IViewElementPackEditorViewModel,
        IViewElementContainerEditorComponentSource
    {
        public event EventHandler OnPreSaveEventHandler;

        #region private

        /// <summary>
        /// Element pack's concrete model.
        /// </summary>
        private IViewElementPackDefinition _viewElementPackDefinition;

        /// <summary>
        /// The model definitions with pending changes.
        /// </summary>
        private Dictionary<Identifier, IEntityDefinition> _modelDefinitionsWithPendingChanges;

        /// <summary>
        /// The selected property.
        /// </summary>
        private IEntityDataItem _selectedProperty;

        /// <summary>
        /// A value indicating whether show expanded tab.
        /// </summary>
        private bool _showExpandedTab;
        #endregion

        #region public

        /// <summary>
        /// Gets or sets model definition [interface version of _viewElementPackDefinition].
        /// </summary>
        public IViewElementPackDefinition ViewElementPackDefinition
        {
            get { return _viewElementPackDefinition; }
            set
            {
                // Changing notifications go out before the equality check, so a caller assigning
                // the same pack still gets Changing events without matching Changed events.
                OnPropertyChanging("ModelDefinition");//DO NOT REMOVE THESE
                OnPropertyChanging("DiagramModel");//DO NOT REMOVE THESE
                OnPropertyChanging("AllDiagramNodes");//DO NOT REMOVE THESE
                OnPropertyChanging("EditableComponent");//DO NOT REMOVE THESE
                OnPropertyChanging("IsDiagramReadOnly");//DO NOT REMOVE THESE
                OnPropertyChanging("ViewElementPackDefinition");
                if (Equals(_viewElementPackDefinition, value))
                {
                    return;
                }
                _viewElementPackDefinition = value;
                // Only the properties of the new definition are put under change monitoring here;
                // the previous definition's properties are not unregistered in this setter.
                ChangeMonitor.MonitorCollection<EntityDefinitionPropertyCollection, EntityDefinitionProperty>(_viewElementPackDefinition.Properties);
                SplitNamespace();
                // Behaviors gets only a Changed notification, with no matching Changing call.
                OnPropertyChanged("Behaviors");
                OnPropertyChanged("ModelDefinition");//DO NOT REMOVE THESE
                OnPropertyChanged("DiagramModel");//DO NOT REMOVE THESE
                OnPropertyChanged("AllDiagramNodes");//DO NOT REMOVE THESE
                OnPropertyChanged("EditableComponent");//DO NOT REMOVE THESE
                OnPropertyChanged("IsDiagramReadOnly");//DO NOT REMOVE THESE
                OnPropertyChanged("ViewElementPackDefinition");
            }
        }

        /// <summary>
        /// Gets or sets model definition.  This is the interface version of _viewElementPackDefinition.
        /// I could not convert this to an automatic property because of the need to call OnPropertyChanging for properties not in this class.
        /// </summary>
        public IViewElementContainerDefinition ModelDefinition
        {
            get
            {
                return ViewElementPackDefinition;
            }
            set
            { 
                // This mirrors the ViewElementPackDefinition setter, which exposes the same field
                // under another type, so bindings on either name, and on the diagram and read-only
                // properties derived from it, are told when the pack is replaced.
                OnPropertyChanging("ViewElementPackDefinition");//DO NOT REMOVE THESE
                OnPropertyChanging("DiagramModel");//DO NOT REMOVE THESE
                OnPropertyChanging("AllDiagramNodes");//DO NOT REMOVE THESE
                OnPropertyChanging("EditableComponent");//DO NOT REMOVE THESE
                OnPropertyChanging("IsDiagramReadOnly");//DO NOT REMOVE THESE
                OnPropertyChanging("ModelDefinition");
                if (Equals(ModelDefinition, value))
                {
                    return;
                }
                // SetDefinition casts to IViewElementPackDefinition, so assigning a container
                // definition of any other kind throws InvalidCastException.
                SetDefinition(value);
                OnPropertyChanged("ViewElementPackDefinition");//DO NOT REMOVE THESE
                OnPropertyChanged("DiagramModel");//DO NOT REMOVE THESE
                OnPropertyChanged("AllDiagramNodes");//DO NOT REMOVE THESE
                OnPropertyChanged("EditableComponent");//DO NOT REMOVE THESE
                OnPropertyChanged("IsDiagramReadOnly");//DO NOT REMOVE THESE
                OnPropertyChanged("ModelDefinition");
            }
        }

        /// <summary>
        /// Gets or sets model definitions with pending changes.
        /// </summary>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get
            {
                return _modelDefinitionsWithPendingChanges;
            }
            set
            {
                OnPropertyChanging("ModelDefinitionsWithPendingChanges");
                if (Equals(ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }
                _modelDefinitionsWithPendingChanges = value;
                OnPropertyChanged("ModelDefinitionsWithPendingChanges");
            }
        }

        /// <summary>
        /// Gets or sets the selected property.
        /// </summary>
        public IEntityDataItem SelectedProperty
        {
            get
            {
                return _selectedProperty;
            }
            set
            {
                // Unlike the definition setters, this setter and ShowExpandedTab check equality
                // first, so no events fire when the value is unchanged.
                if (Equals(_selectedProperty, value))
                    return;
                OnPropertyChanging("SelectedProperty");
                _selectedProperty = value;
                OnPropertyChanged("SelectedProperty");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show expanded tab.
        /// </summary>
        public bool ShowExpandedTab
        {
            get { return _showExpandedTab; }
            set
            {
                if (_showExpandedTab == value)
                {
                    return;
                }
                OnPropertyChanging("ShowExpandedTab");
                _showExpandedTab = value;
                OnPropertyChanged("ShowExpandedTab");
            }
        }

        /// <summary>
        /// Gets the view diagram model.
        /// </summary>
        /// <returns><see cref="ViewDiagramModel"/>-The view diagram model.</returns>
        public ViewDiagramModel DiagramModel
        {
            get
            {
                // Throws NullReferenceException while no definition is loaded, and so do
                // AllDiagramNodes, IsNavigationTarget and ArrangeAllDiagrams, which all read
                // through the definition.
                return ViewElementPackDefinition.ViewDiagramModel;
            }
        }

        /// <summary>
        /// Gets the editable component.
        /// </summary>
        public override IEditableComponent EditableComponent
        {
            get
            {
                return ViewElementPackDefinition;
            }
        }

        /// <summary>
        /// Gets the nodes within the current diagram.
        /// </summary>
        public override IEnumerable<ViewDiagramNode> AllDiagramNodes
        {
            get
            {
                return DiagramModel.ViewDiagramNodes;
            }
        }

        /// <summary>
        /// Gets a value indicating whether has regions.
        /// </summary>
        public override bool HasRegions
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether supports group name.
        /// </summary>
        public override bool SupportsGroupName
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the enter name watermark.
        /// </summary>
        public override string EnterNameWatermark
        {
            get { return "Enter Element Pack Name"; }
        }

        /// <summary>
        /// Gets a value indicating whether is diagram read only.
        /// </summary>
        public override bool IsDiagramReadOnly
        {
            get
            {
                // Extended packs are shown with a read-only diagram.
                return ViewElementPackDefinition is IExtendedViewElementPackDefinition;
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the ViewElementPackEditorViewModel class.
        /// </summary>
        /// <param name="view">
        /// The _view.
        /// </param>
        public ViewElementPackEditorViewModel(IViewElementContainerEditorView view)
            : base(view)
        {
            ModelDefinitionsWithPendingChanges = new Dictionary<Identifier, IEntityDefinition>();
        }
        #endregion

        #region interface methods

        /// <summary>
        /// Determines if save can be applied.
        /// </summary>
        /// <param name="ignoreDirty"> The ignore dirty.</param>
        /// <returns> <see cref="bool"/>.</returns>
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            // When ignoreDirty is false, a clean pack cannot be saved; when it is true, the lock,
            // a non-blank name and latest-version checks still apply.
            if (! ignoreDirty && !IsDirty)
            {
                return false;
            }
            return ! IsLocked && !string.IsNullOrWhiteSpace(ViewName)
                && IsLatestVersion;
        }

        /// <summary>
        /// Performs the post save processing.
        /// </summary>
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <summary>
        /// Refresh these model from the definition object.
        /// </summary>
        public void RefreshModel()
        {
            //Get the element at the global level so that changes by others to the cached level are not reflected (in case the user knows they've changed).
            TryRefresh();
            OnPropertyChanged("ModelDefinition");
            OnPropertyChanged("ViewElementPackDefinition");
        }
        #region INavigable

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <param name="navigationContext"> The navigation context.</param>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);
            //if ViewElementPackDefinition already exists, then Process() has already been called and we're back from another view.
            if (ViewElementPackDefinition == null)
            {
                var parameters = new ViewEditorNavigationParameters(navigationContext.Parameters);
                InitializeModel(parameters);
                // CurrentDiagramModel is set after the definition exists, because DiagramModel
                // reads through it.
                CurrentDiagramModel = DiagramModel;
            }
        }
        #endregion

        #region tab navigation support

        /// <summary>
        /// Navigates to the tag view.
        /// </summary>
        public override void NavigateToTagView()
        {
            NavigationService.Current.NavigateTo<IViewElementContainerTagListEditorViewModel>(RegionManager,
                RegionNames.ModelEditorTagListTabRegion, NavigateToTagsTab);
        }
        #endregion

        #region layout

        /// <see cref="IViewEditorViewModel.ArrangeAllDiagrams"/>
        public override void ArrangeAllDiagrams(bool affectsPreview = true)
        {
            ArrangeDiagram(this.ViewElementPackDefinition.ViewDiagramModel, affectsPreview);
        }
        #endregion
        #endregion

        #region model refresh
        /// <summary>
        /// Tries the refresh.
        /// </summary>
        /// <returns> <see cref="bool"/> indicating whether the refresh succeeded.</returns>
        protected override bool TryRefresh()
        {
            //Get the element at the global level so that changes by others to the cached level are not reflected (in case the user knows they've changed).
            ExistingModelDefinition = ViewElementPackDefinitionService.Current.FindById(ViewElementPackDefinition.Id);
            if (ExistingModelDefinition == null)
            {
                return false;
            }
            // Monitoring is paused so that swapping in the reloaded definition and resetting the
            // view does not mark the editor dirty.
            ChangeMonitor.Pause();
            // The stored definition is cloned so that edits in the editor do not change the
            // service's instance until saved. The cast to the concrete ViewElementPackDefinition
            // throws InvalidCastException for any other implementation.
            SetDefinition((ViewElementPackDefinition)ExistingModelDefinition.Clone());
            UpdateViewWithLatestDefinition();
            ChangeMonitor.Resume();
            return true;
        }

        /// <summary>
        /// Update the model from the argument provided.
        /// </summary>
        /// <param name="updateFromSource"> The model to update from.</param>
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Paused for the same reason as in TryRefresh: an update from the source must not
            // count as a user edit.
            ChangeMonitor.Pause();
            ViewElementPackDefinition.UpdateFrom(updateFromSource, OperatingContext);
            this.UpdateViewWithLatestDefinition();
            ChangeMonitor.Resume();
        }
        #endregion

        #region save

        /// <summary>
        /// Executes command to save ViewElementPack.
        /// </summary>
        protected override void ExecuteSaveCommand()
        {
            // Save is skipped entirely when the name fails validation; ValidateName has already
            // shown an error dialog by then.
            if (ValidateName())
            {
                // The system tag is added again here in case it was removed while editing, so
                // every saved pack carries "Element Pack" once.
                if (ViewElementPackDefinition.Tags.All(o => o.TagName != "Element Pack"))
                {
                    ViewElementPackDefinition.Tags.Add(new Tag("Element Pack", TagType.Category));
                }
                // Subscribers run after the tag is ensured and before the save, so they see the
                // final tag list.
                if (OnPreSaveEventHandler != null)
                {
                    OnPreSaveEventHandler(this, EventArgs.Empty);
                }
                new RefactorableModelSaveHelper(OperatingContext).Save(ViewElementPackDefinition, SaveComponent);
                AddBehaviorCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Performs the save.</summary>
        protected override void PerformSave()
        {
            base.PerformSave();

            // Runs only on the first save of a new pack: ExistingModelDefinition is null and
            // HasNeverBeenSaved was set in InitializeModel.
            if (ExistingModelDefinition == null && HasNeverBeenSaved)
            {
                //Need to set the event on the correct copy of the definition
                this.TryRefresh();
                // CreateInitProcess calls TryRefresh itself, so the definition is reloaded twice
                // on a first save.
                CreateInitProcess();
            }
        }

        /// <summary>
        /// Determines whether same can be saved.
        /// </summary>
        /// <returns> <see cref="bool"/> indicating whether same can be saved.</returns>
        protected override bool CanExecuteSaveCommand()
        {
            return CanExecuteSaveCommand(false);
        }
        #endregion

        #region navigation

        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var parameters = new ViewEditorNavigationParameters(navigationContext.Parameters);
            // Prism reuses this editor only when the requested view id matches the loaded pack.
            return ViewElementPackDefinition.Id == parameters.ViewId;
        }

        /// <summary>
        /// Updates the model namespace.
        /// </summary>
        protected override void UpdateNamespace()
        {
            ViewElementPackDefinition.Namespace = this.GetNamespace(LibraryDefinition);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Sets the definition and starts monitoring its properties.
        /// </summary>
        /// <param name="definition"> The definition.</param>
        private void SetDefinition(IViewElementContainerDefinition definition)
        {
            _viewElementPackDefinition = (IViewElementPackDefinition)definition;
            ChangeMonitor.MonitorCollection<EntityDefinitionPropertyCollection, EntityDefinitionProperty>(ViewElementPackDefinition.Properties);
            SplitNamespace();
        }

        /// <summary>
        /// Updates the view with latest definition.
        /// </summary>
        private void UpdateViewWithLatestDefinition()
        {
            // Cached layout hashes and the selection belong to the old diagram and are cleared
            // before the new model is shown.
            DiagramLayoutHashLookup.Clear();
            SelectedNodes = Enumerable.Empty<ViewDiagramNode>();
            OnPropertyChanged("DiagramModel");
            CurrentDiagramModel = DiagramModel;
            // The layout is initialized after CurrentDiagramModel points at the new model.
            InitializeDiagramLayout(ViewElementPackDefinition.ViewDiagramModel);
            OnPropertyChanged("ViewName");
        }

        private void CreateInitProcess()
        {
            TryRefresh();
            // This fetches the saved definition again, independent of the editor's clone, and
            // passes it to the process and the behavior builder.
            var definition = ViewElementPackDefinitionService.Current.FindById(ViewElementPackDefinition.Id);//get latest dcos
            //Define the new ProcessDefinition
            var processDefinition = new ProcessDefinition("Build", GuidIdentifier.NewGuid,
                LibraryDefinition.LibraryDco, definition);
            // The flag is ORed in, so any classification the constructor already set is kept.
            processDefinition.Classification |= ProcessClassificationType.Initialization;

            //Create the new src code builder and provide it steps to initialize the graph.
            new ElementPackInitializationBehaviorBuilder(definition)
                .BuildBehavior(processDefinition, OperatingContext);

            // The process is saved first, then version-control tracking is enabled for it.
            LibraryDefinitionService.Current.SaveModel(processDefinition, OperatingContext, ProjectDefinition);
            LibraryDefinitionService.Current.EnableVersionControlTracking(processDefinition, ProjectDefinition);
        }

        /// <summary>
        /// Validates the name.
        /// </summary>
        /// <returns> <see cref="bool"/> indicating validity of the computation.</returns>
        private bool ValidateName()
        {
            //check if the ViewElementPackName is already taken 
            var duplicateName = ViewElementPackDefinitionService.Current.IsDuplicateName(ViewElementPackDefinition, OperatingContext);
            if (duplicateName)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok,
                    "An Element Pack named " + ViewElementPackDefinition.DisplayName + " already exists.",
                    "Enter a unique name and try again.");
                return false;
            }
            //check that the element pack name is not the same as the project name
            if (ViewElementPackDefinition.DisplayName == LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok,
                    "An Element Pack cannot be named the same as the Project (" +
                    ViewElementPackDefinition.DisplayName + ").",
                    "Enter a different name and try again.");
                return false;
            }
            //Element packs cannot have the same name as views (due to ArrangeAll).
            if (ViewDefinitionService.Current.IsDuplicateName(ViewElementPackDefinition.DisplayName, LibraryDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, 
                    string.Format("An View named {0} already exists.", ViewElementPackDefinition.DisplayName),
                    "Enter a unique name and try again.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <param name="parameters">The _parameters.</param>
        private void InitializeModel(ViewEditorNavigationParameters parameters)
        {
            //See if the requested element pack exists (when creating a new element pack, it will not.)
            ExistingModelDefinition = ViewElementPackDefinitionService.Current.FindById(parameters.ViewId);
            // A missing pack means a new one: the library comes from the navigation parameters and
            // a fresh definition is built under the requested id.
            if (ExistingModelDefinition == null)
            {
                HasNeverBeenSaved = true;
                //Use this for new element packs as no model is yet saved
                LibraryDefinition = LibraryDefinitionService.Current.FindById(parameters.LibraryId);
                Identifier id = parameters.ViewId;
                LibraryDco libraryDco = LibraryDefinition.LibraryDco;
                NamespaceInfo namespaceInfo = GetNamespace(LibraryDefinition);
                SetDefinition(new ViewElementPackDefinition(null, id, new EntityDefinition(null, parameters.ViewId, LibraryDefinition.LibraryDco), libraryDco, namespaceInfo));
                if (parameters.CategoryName.IsNotEmpty())
                {
                    ViewElementPackDefinition.Tags.Add(new Tag(parameters.CategoryName, TagType.Category));
                }
                // A new pack gets the system tag here, and an optional category tag from the
                // navigation parameters just before it.
                ViewElementPackDefinition.Tags.Add(new Tag("Element Pack", TagType.Category));
            }
            else
            {
                LibraryDefinition = ExistingModelDefinition.LibraryDefinition;
                // The loaded pack is edited as a clone, as in TryRefresh, and gets the system tag
                // if it lacks one.
                SetDefinition((IViewElementPackDefinition)ExistingModelDefinition.Clone());
                if (ViewElementPackDefinition.Tags.All(o => o.TagName != "Element Pack"))
                {
                    ViewElementPackDefinition.Tags.Add(new Tag("Element Pack", TagType.Category));
                }
                InitializeDiagramLayout(ViewElementPackDefinition.ViewDiagramModel);
            }
            if (AdditionalInitializationAction != null)
            {
                AdditionalInitializationAction();
                AdditionalInitializationAction = null;
            }
        }

        /// <summary>
        /// Gets the namespace.
        /// </summary>
        /// <param name="libraryDefinition"> The _library definition.</param>
        /// <returns> MiriRa.TypeDefinition.NamespaceInfo- The namespace.</returns>
        private NamespaceInfo GetNamespace(ILibraryDefinition libraryDefinition)
        {
            return new NamespaceInfo(libraryDefinition, ModelType.ViewElementPack);
        }
        #endregion

        #region interface methods
         bool IModelEditorComponentSource<IViewElementContainerDefinition>.IsSaving
        {
            get { return base.IsSaving; }
            set { base.IsSaving = value; }
        }

         void IModelEditorComponentSource<IViewElementContainerDefinition>.CheckOut()
         {
             base.CheckOut();
         }

        /// <summary>
        /// Navigates to the tag list tab.
        /// </summary>
        /// <param name="o"> The _o.</param>
        private void NavigateToTagsTab(IViewElementContainerTagListEditorViewModel o)
        {
            // The tag list view model is shared, so its source editor is reset on every navigation
            // to point at this editor.
            o.SourceEditor = this;//always set this here, as may be in use by another viewmodel
            o.Refresh(ViewElementContainerDefinition);
        }
        #endregion
    }
}
