using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Regions;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// Defines a <see cref="EditorViewModelBase" /> representation of a Web Service definition editor.
    /// </summary>
    /// <typeparam name="TModelDefinition">The type of UI model being viewed.</typeparam>
    public abstract class ServiceReferenceEditorViewModel<TModelDefinition>
        : EditorViewModelBase, IServiceReferenceEditorViewModel, IServiceReferenceEditorComponentSource<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        #region Fields

        private string _namespaceExtension;
        private string _namespaceRoot;
        private TModelDefinition _modelDefinition;
        private EventHandler _onPreSaveEventHandler;
        private ModelEditorTabItemType _defaultTabItem;
        private ILibraryDefinition _libraryDefinition;
        private ChangeMonitor _changeMonitor;
        private Dictionary<Identifier, IEntityDefinition> _modelDefinitionsWithPendingChanges;
        private IEntityDataItem _selectedProperty;
        private bool _showExpandedTab;
        private ModelEditorTabItem _selectedEditorTabItem;
        private Action _additionalInitializationAction;
        private string _categoryTag;
        private Int64 _lastUpdateTimestamp;

        #endregion

        #region Events
        /// <summary>
        /// Occurs prior to save processing for this Dataservice.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler
        {
            add { _onPreSaveEventHandler += value; }
            remove { _onPreSaveEventHandler -= value; }
        }

        #endregion

        #region Abstract

        /// <summary>
        ///   Handles any necessary processing after the TabControl selection has changed.
        /// </summary>
        public abstract void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem);

        /// <summary>
        ///   Handles the refresh request.
        /// </summary>
        public abstract void RefreshModel();

        /// <summary>
        /// Saves the ServiceReference.
        /// </summary>
        protected abstract void SaveServiceReference();

        /// <summary>
        /// Update this instance, if possible, using the saved model.
        /// </summary>
        protected abstract void TryRefreshView();

        /// <summary>
        /// Initializes the service reference definition.
        /// </summary>
        /// <param name="renravelNavigationParameters">The navigation parameters.</param>
        protected abstract void InitializeServiceReferenceDefinition(ServiceReferenceEditorNavigationParameters renravelNavigationParameters);

        /// <summary>
        /// Refreshes the service reference definition.
        /// </summary>
        protected abstract void RefreshServiceReferenceDefinition();

        /// <summary>
        /// Gets the name of the region manager region.
        /// </summary>
        protected abstract string GetSelectedComponentRegionName();

        /// <summary>
        /// Determines whether a duplicate name exists.
        /// </summary>
        protected abstract bool IsDuplicateNameDetected();

        /// <summary>
        /// Updates the timestamp.
        /// </summary>
        protected abstract void UpdateTimestamp();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the editable component associated with the implementer.
        /// </summary>
        public override IEditableComponent EditableComponent
        {
            get { return ModelDefinition; }
        }

        /// <summary>
        ///  Gets the title to use for tab display purposes (e.g. the "Properties" in "Name (Properties)")
        /// </summary>
        public override string Title
        {
            get { return ModelDefinition.Name; }
        }

        /// <summary>
        /// Gets or sets the instance of <see cref="ModelEditorTabItemType"/> to be displayed initially when viewing an editor.
        /// </summary>
        public ModelEditorTabItemType DefaultTabItem
        {
            get { return _defaultTabItem; }
            set { SetProperty(ref _defaultTabItem, value); }
        }

        /// <summary>
        /// Gets the current <see cref="IProjectDefinition"/>.
        /// </summary>
        public IProjectDefinition ProjectDefinition
        {
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }

        /// <summary>
        /// Gets the current <see cref="ILibraryDefinition"/>.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get { return _libraryDefinition; }
            // The library supplies the fallback root, so NamespaceRoot and DisplayNamespaceRoot
            // are also reported as changed.
            private set { SetProperty(ref _libraryDefinition, value, () => NamespaceRoot, () => DisplayNamespaceRoot); }
        }
        /// <summary>
        /// Gets or sets the change monitor.
        /// </summary>
        /// <value>
        /// The change monitor.
        /// </value>
        public ChangeMonitor ChangeMonitor
        {
            get { return _changeMonitor; }
            set { SetProperty(ref _changeMonitor, value); }
        }

        /// <summary>
        /// Gets or sets the model definition.
        /// </summary>
        /// <value>The model definition.</value>
        /// <remarks>The individual properties of the model definition should not by used by the view and need to be
        /// defined in the view model. This allows us to update the model definition without interrupting the
        /// bindings on the view.</remarks>
        public TModelDefinition ModelDefinition
        {
            get
            {
                return _modelDefinition;
            }
            protected set
            {
                // All dependent properties below read through ModelDefinition, so each one is
                // announced as changing before the swap and as changed after it. That lets
                // bindings re-read without rebinding to a new object.
                if (ModelDefinition == value)
                {
                    return;
                }

                OnPropertyChanging(() => EditableComponent);
                OnPropertyChanging(() => Title);
                OnPropertyChanging(() => Namespace);
                OnPropertyChanging(() => ReferenceTypeName);
                OnPropertyChanging(() => Name);
                OnPropertyChanging(() => Description);
                OnPropertyChanging(() => CanShowSecurity);
                OnPropertyChanging(() => ModelDefinition);

                // This is a second, value-based equality check after the reference check above, so
                // models that compare equal are not swapped even though the changing notifications
                // were already raised.
                if (Equals(ModelDefinition, value))
                {
                    return;
                }

                // SetModelDefinition also refreshes the category tag and the active component tab,
                // so those follow the new model before the changed notifications go out.
                SetModelDefinition(value);

                OnPropertyChanged(() => EditableComponent);
                OnPropertyChanged(() => Title);
                OnPropertyChanged(() => Namespace);
                OnPropertyChanged(() => ReferenceTypeName);
                OnPropertyChanged(() => Name);
                OnPropertyChanged(() => Description);
                OnPropertyChanged(() => CanShowSecurity);
                OnPropertyChanged(() => ModelDefinition);
            }
        }

        /// <summary>
        /// Gets or sets the model definitions with pending changes.
        /// </summary>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get { return _modelDefinitionsWithPendingChanges; }
            set
            {
                OnPropertyChanging(() => ModelDefinitionsWithPendingChanges);

                if (Equals(ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }

                _modelDefinitionsWithPendingChanges = value;
                OnPropertyChanged(() => ModelDefinitionsWithPendingChanges);
            }
        }

        /// <summary>
        /// Gets the selected property.
        /// </summary>
        /// <value>The current item selected from the list.</value>
        public IEntityDataItem SelectedProperty
        {
            get { return _selectedProperty; }
            set { SetProperty(ref _selectedProperty, value); }
        }

        /// <summary>
        ///   Gets a value indicating whether the expanded model editor tab should be shown.
        /// </summary>
        public bool ShowExpandedTab
        {
            get { return _showExpandedTab; }
            set { SetProperty(ref _showExpandedTab, value); }
        }

        /// <summary>
        /// Gets the current <see cref="ModelEditorTabItem"/> selected.
        /// </summary>
        public ModelEditorTabItem SelectedEditorTabItem
        {
            get { return _selectedEditorTabItem; }
            set { SetProperty(ref _selectedEditorTabItem, value); }
        }

        /// <summary>
        /// Gets the additional processing that must be performed as part of initialization.
        /// </summary>
        public Action AdditionalInitializationAction
        {
            get { return _additionalInitializationAction; }
            set { SetProperty(ref _additionalInitializationAction, value); }
        }

        /// <summary>
        /// Gets or sets the namespace of this model definition.
        /// </summary>
        public NamespaceInfo Namespace
        {
            get
            {
                return ModelDefinition.Namespace;
            }
            set
            {
                OnPropertyChanging(() => Namespace);

                if (Namespace == value)
                {
                    return;
                }

                ModelDefinition.Namespace = value;

                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => Namespace);
            }
        }

        /// <summary>
        /// Gets the namespace root.
        /// </summary>
        public string NamespaceRoot
        {
            get
            {
                // An empty root falls back to the library name and caches it, so the first read
                // after LibraryDefinition is set fills the field. If the library is still null,
                // the empty value is returned.
                if (_namespaceRoot.IsEmpty() && LibraryDefinition != null)
                {
                    _namespaceRoot = LibraryDefinition.Name;
                }
                return _namespaceRoot;
            }
            set
            {
                if (string.Equals(_namespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Changing and changed notifications are raised for DisplayNamespaceRoot as well,
                // because it only reads NamespaceRoot and has no notification of its own.
                OnPropertyChanging(() => DisplayNamespaceRoot);
                OnPropertyChanging(() => NamespaceRoot);

                // The value is compared again after the changing notifications, because a handler
                // of those notifications may already have set the same value; the same pattern
                // appears in NamespaceExtension and CategoryTag.
                if (string.Equals(_namespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }

                _namespaceRoot = value;

                OnPropertyChanged(() => DisplayNamespaceRoot);
                OnPropertyChanged(() => NamespaceRoot);
            }
        }

        /// <summary>
        /// Gets the namespace root for display purposes.
        /// </summary>
        public string DisplayNamespaceRoot
        {
            get { return NamespaceRoot; }
        }

        /// <summary>
        /// Gets or sets the namespace extension.
        /// </summary>
        public string NamespaceExtension
        {
            get { return _namespaceExtension; }
            set
            {
                if (string.Equals(_namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(() => NamespaceExtension);

                if (string.Equals(_namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                _namespaceExtension = value;
                OnPropertyChanged(() => NamespaceExtension);
                // The model namespace is rebuilt from the extension as typed, before any leading
                // dot is added, so the model receives the value without the prefix the field later
                // shows.
                ModelDefinition.Namespace = new NamespaceInfo(_namespaceExtension, LibraryDefinition, ModelDefinition.ModelType);

                // The displayed extension always begins with a dot: "Orders" is stored here as
                // ".Orders". A null value would throw on StartsWith, and an empty string becomes
                // ".".
                if (!_namespaceExtension.StartsWith("."))
                {
                    // A second changing/changed pair is raised because the backing field is
                    // rewritten after the first notification was already sent.
                    OnPropertyChanging(() => NamespaceExtension);
                    _namespaceExtension = "." + _namespaceExtension;
                    OnPropertyChanged(() => NamespaceExtension);
                }

                SaveCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets the Reference type name.
        /// </summary>
        public string ReferenceTypeName
        {
            get { return EnumFriendlyNameRetriever.RetrieveFriendlyName(ModelDefinition.ReferenceType); }
        }
        /// <summary>
        /// gets or sets the name of this model definition.
        /// </summary>
        public string Name
        {
            get
            {
                return ModelDefinition.Name;
            }
            set
            {
                OnPropertyChanging(() => Name);

                if (string.Equals(Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.Name = value;

                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// gets or sets the CategoryTag of this model definition.
        /// </summary>
        public string CategoryTag
        {
            get { return _categoryTag; }
            set
            {
                if (string.Equals(_categoryTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(() => CategoryTag);

                if (string.Equals(_categoryTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                _categoryTag = value;
                OnPropertyChanged(() => CategoryTag);
            }
        }
        /// <summary>
        /// gets or sets the description of this model definition.
        /// </summary>
        public string Description
        {
            get
            {
                return ModelDefinition.Description;
            }
            set
            {
                OnPropertyChanging(() => Description);

                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.Description = value;
                OnPropertyChanged(() => Description);
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance can show security.
        /// </summary>
        public bool CanShowSecurity
        {
            get
            {
                return ModelDefinition.ReferenceType == ServiceReferenceType.Rest;
            }
        }

        /// <summary>
        /// Gets or sets the last update timestamp.
        /// </summary>
        protected Int64 LastUpdateTimestamp
        {
            get { return _lastUpdateTimestamp; }
            set { SetProperty(ref _lastUpdateTimestamp, value); }
        }

        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Initializes the <see cref="ServiceReferenceEditorViewModel{TModelDefinition}"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        protected ServiceReferenceEditorViewModel(IServiceReferenceEditorView view)
            : base(view)
        {
            AutoCleanupAction(StartMonitoringForChanges, StopMonitoringForChanges);
            // Only Name, Description and NamespaceExtension are tracked for changes; CategoryTag
            // and Namespace assigned directly are not in this list.
            ChangeMonitor.MonitorProperties(this, p => p.Name, p => p.Description, p => p.NamespaceExtension);
            AutoCleanupAction(AddPropertyChangedEvents, RemovePropertyChangedEvents);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            var renravelNavigationParameters = new ServiceReferenceEditorNavigationParameters(navigationContext.Parameters);
            // The library is resolved before the definition is initialised, so the namespace root
            // fallback and the project-name check can use it.
            LibraryDefinition = LibraryDefinitionService.Current.FindById(renravelNavigationParameters.LibraryId);

            // An existing model means the editor is being revisited, so the view refreshes from it
            // instead of building a new definition.
            if (ModelDefinition != null)
            {
                TryRefreshView();
            }
            else
            {
                InitializeServiceReferenceDefinition(renravelNavigationParameters);
            }
            // The timestamp is recorded after either path, and the extra action runs last, once
            // the model is in place.
            UpdateTimestamp();

            if (AdditionalInitializationAction != null)
            {
                AdditionalInitializationAction.Invoke();
            }
        }

        /// <summary>
        /// Determines whether [can execute save command] [the specified ignore dirty].
        /// </summary>
        /// <param name="ignoreDirty">if set ignore dirty flag.</param>
        /// <returns></returns>
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            // Without ignoreDirty, a clean model cannot be saved. The next check still requires
            // IsDirty, so ignoreDirty alone never permits saving a clean model.
            if ((!ignoreDirty) && (!IsDirty))
            {
                return false;
            }

            // Saving also requires the model to be unlocked, named with at least one
            // non-whitespace character, and at the latest version.
            if (!IsDirty || IsLocked || String.IsNullOrWhiteSpace(Name) || !IsLatestVersion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///   Saves this model.
        /// </summary>
        public void Save()
        {
            using (WaitCursor.StartWait())
            {
                // IsSaving is set before the pre-save handlers run, so they observe a save in
                // progress. If SaveServiceReference throws, IsSaving stays true, because it is not
                // reset in a finally block.
                IsSaving = true;

                if (_onPreSaveEventHandler != null)
                {
                    _onPreSaveEventHandler(this, EventArgs.Empty);
                }

                SaveServiceReference();
                IsSaving = false;
            }
        }

        /// <summary>
        /// Performs the post save processing.
        /// </summary>
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <summary>
        /// Sets the model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        protected void SetModelDefinition(TModelDefinition modelDefinition)
        {
            _modelDefinition = modelDefinition;
            RefreshFromModelDefinition();
        }

        /// <summary>
        ///   Configures the events required by this editor.
        /// </summary>
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            // The subscription token returned on setup is passed to UnsubscribeFrom on cleanup, so
            // the handler does not outlive the editor.
            AutoCleanupAction<SubscriptionToken>(SubscribeToDataTransferSavedEvent, CompositeEventBase<DataTransferSavedEvent, DataTransferSavedEventData>.UnsubscribeFrom);
        }

        /// <summary>
        /// Executes the save command.
        /// </summary>
        protected override void ExecuteSaveCommand()
        {
            // The duplicate check runs first. Either failure shows an error dialog and returns
            // without calling Save.
            if (IsDuplicateNameDetected())
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    String.Format("A Web Service named {0} already exists.", ModelDefinition.Name),
                    "Enter a unique name and try again.");
                return;
            }
            // This is an ordinal comparison, so a name differing from the library name only in
            // case passes. It throws if LibraryDefinition was not found during InitializeModel.
            if (ModelDefinition.Name == LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    String.Format("A Web Service cannot be named the same as the Project ({0}).", ModelDefinition.Name),
                    "Enter a different name and try again.");
                return;
            }
            Save();
        }

        /// <summary>
        /// Determines whether this instance [can execute save command].
        /// </summary>
        protected override bool CanExecuteSaveCommand()
        {
            return CanExecuteSaveCommand(false);
        }

        /// <summary>
        /// Properties the changed handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // When Namespace changes, the root and extension fields are re-derived from it.
            // NamespaceRoot and NamespaceExtension are raised again here in case their setters
            // returned early on equal values.
            if (eventArgs.PropertyName == nameof(Namespace))
            {
                SplitNamespace();
                OnPropertyChanged(() => NamespaceRoot);
                OnPropertyChanged(() => NamespaceExtension);
            }
            else if (eventArgs.WasRaisedForProperty(nameof(IsDirty), nameof(IsLocked), nameof(Name), nameof(IsLatestVersion)))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }
            base.PropertyChangedHandler(sender, eventArgs);
        }

        /// <summary>
        ///   Updates this instance with the provided updated model.
        /// </summary>
        /// <param name = "updateFromSource">The updated model.</param>
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            RefreshFromModelDefinition();
        }

        /// <summary>
        /// Updates the selected component.
        /// </summary>
        protected void RefreshSelectedComponentViewModel()
        {
            if (SelectedEditorTabItem != null)
            {
                var componentRegionName = GetSelectedComponentRegionName();
                // Only the first active view in the region that implements the component interface
                // for this model type is refreshed; nothing happens if there is none.
                var activeComponentViewModel = RegionManager.Regions[componentRegionName].ActiveViews.OfType<IServiceReferenceEditorComponentViewModel<TModelDefinition>>().FirstOrDefault();

                if (activeComponentViewModel != null)
                {
                    activeComponentViewModel.Refresh(ModelDefinition);
                }
            }
        }

        /// <summary>
        /// Updates the behavior list tab if the supplied model definition is for this instance and the selected tab is the Behavior List.
        /// </summary>
        /// <param name="savedServiceProcessDefinition">The <see cref="IWebServiceProcessDefinition"/>.</param>
        protected void UpdateBehaviorListTab(IWebServiceProcessDefinition savedServiceProcessDefinition)
        {
            // SelectedEditorTabItem is dereferenced here without a null check, so this must only
            // be called once a tab is selected.
            if (Equals(savedServiceProcessDefinition.ServiceReference, ModelDefinition) && SelectedEditorTabItem.TabItemType == ModelEditorTabItemType.BehaviorList)
            {
                RefreshSelectedComponentViewModel();
            }
        }

        /// <summary>
        /// Splits the namespace.
        /// </summary>
        protected void SplitNamespace()
        {
            NamespaceRoot = ModelDefinition.Namespace.NamespaceRoot;
            NamespaceExtension = ModelDefinition.Namespace.NamespaceExtension;
        }

        /// <summary>
        /// Updates the category tag from the tags of the model definition.
        /// </summary>
        private void UpdateCategoryTag()
        {
            // The first tag of Category type supplies the name; if there is none, the tag becomes
            // null.
            CategoryTag = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category).IfNotNull(tag => tag.TagName, null);
        }

        /// <summary>
        /// Refreshes the values derived from the model definition and the selected component.
        /// </summary>
        private void RefreshFromModelDefinition()
        {
            UpdateCategoryTag();
            RefreshSelectedComponentViewModel();
        }

        #endregion

        #region Property Changed Event Handler Methods

        /// <summary>
        /// Determines whether the supplied data transfer is the one being monitored.
        /// </summary>
        /// <param name="savedDataTransfer">The saved data transfer.</param>
        private void UpdateDataTransferTab(IDataTransferDefinition savedDataTransfer)
        {
            // The refresh happens only when the saved transfer originates from this model and the
            // Data Transfer tab is showing. This also assumes a tab is selected.
            if (Equals(savedDataTransfer.Originator, ModelDefinition) && SelectedEditorTabItem.TabItemType == ModelEditorTabItemType.DataTransfer)
            {
                RefreshSelectedComponentViewModel();
            }
        }

        /// <summary>
        /// Handles the saving of a data transfer.
        /// </summary>
        /// <param name="eventData">The event data.</param>
        private void HandleDataTransferSavedEvent(DataTransferSavedEventData eventData)
        {
            UpdateDataTransferTab(eventData.DataTransfer);
        }
        #endregion

        #region IEditorViewModelArtifact Members

        /// <summary>
        /// Gets or sets a value indicating whether an intrinsic Save action is currently underway.
        /// </summary>
        bool IModelEditorComponentSource<TModelDefinition>.IsSaving
        {
            get { return IsSaving; }
            set { IsSaving = value; }
        }

        /// <summary>
        /// Checks out this model. If this instance does not support checkout, or the model has already been checked out to the current user,
        /// no action is taken.
        /// </summary>
        void IModelEditorComponentSource<TModelDefinition>.CheckOut()
        {
            base.CheckOut();
        }

        #endregion

        #region Auto Cleanup Actions

        private void StartMonitoringForChanges()
        {
            ChangeMonitor = new ChangeMonitor(this);
        }

        private void StopMonitoringForChanges()
        {
            ChangeMonitor.StopMonitoring();
        }

        private void AddPropertyChangedEvents()
        {
            ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent;
        }

        /// <summary>
        /// This detaches from the current ChangeMonitor. If ChangeMonitor were replaced after
        /// construction, the old instance would keep the handler.
        /// </summary>
        private void RemovePropertyChangedEvents()
        {
            ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
        }

        private SubscriptionToken SubscribeToDataTransferSavedEvent()
        {
            return CompositeEventBase<DataTransferSavedEvent, DataTransferSavedEventData>.SubscribeUsing(HandleDataTransferSavedEvent);
        }

        #endregion
    }
}
