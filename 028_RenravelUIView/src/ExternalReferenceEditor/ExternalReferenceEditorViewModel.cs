/*
 * Edits one external reference definition in a tabbed editor. Navigation parameters either load an
 * existing definition from the service as a cloned working copy, or build a new one from the
 * library, namespace extension and category they carry. The bound Name, Namespace,
 * NamespaceExtension and Description properties write straight through to that working copy, and
 * save availability is recomputed from dirty, lock, name and version state. Selecting a tab
 * navigates a child editor into its region and hands it the definition. Reloads, saves and
 * behavior or data-transfer events refresh whichever child is active, and the service's
 * last-update timestamp decides when InitializeModel reloads.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ExternalReferenceEditor.ExternalBehaviorListEditor;
using Renravel.UI.View.ExternalReferenceEditor.ReferenceDetailEditor;
using Renravel.UI.View.ExternalReferenceEditor.TagListEditor;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Renravel.UI.View.ExternalReferenceEditor
{
    public class ExternalReferenceEditorViewModel : EditorViewModelBase,
        IExternalReferenceEditorViewModel,
        IAcceptsParameters<ExternalReferenceEditorNavigationParameters>,
        IExternalReferenceEditorComponentSource
    {
        #region Fields
        /// <summary>
        /// Working copy edited by the view; every bound property except the namespace split fields
        /// reads and writes through it, so those getters require it to be set.
        /// </summary>
        private IExternalReferenceDefinition m_modelDefinition;
        /// <summary>
        /// Service last-update timestamp seen at the last load or save; InitializeModel compares it
        /// with the service's current value to decide whether to reload.
        /// </summary>
        private long m_sourceLastModifiedTimestamp;

        /// <summary>
        /// Namespace extension as shown in the editor, kept with a leading "." by the
        /// NamespaceExtension setter.
        /// </summary>
        private string m_namespaceExtension;
        /// <summary>
        /// Cached namespace root; the getter falls back to the library name when this is empty.
        /// </summary>
        private string m_namespaceRoot;

        /// <summary>
        /// Definition most recently fetched from the service by id; the working copy is made by
        /// cloning it, and it stays null while the definition is new.
        /// </summary>
        private IExternalReferenceDefinition m_sourceModel;

        private ILibraryDefinition m_libraryDefinition;
        private ChangeMonitor m_changeMonitor;
        private Dictionary<Identifier, IEntityDefinition> m_modelDefinitionsWithPendingChanges;
        private IEntityDataItem m_selectedProperty;
        /// <summary>
        /// Mirrors the name of the definition's first Category tag, recomputed whenever the working
        /// copy is replaced.
        /// </summary>
        private bool m_showExpandedTab;
        private string m_categoryTag;
        private ModelEditorTabItem m_selectedEditorTabItem;
        #endregion

        #region Constructors
        public ExternalReferenceEditorViewModel(IExternalReferenceEditorView view) : base(view)
        {
            // AutoCleanupAction pairs the setup with its teardown, so the monitor is created here
            // and StopMonitoring runs on cleanup.
            AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this), () => ChangeMonitor.StopMonitoring());

            // Only these three properties are watched; Namespace changes reach the monitor through
            // NamespaceExtension, which rebuilds the namespace.
            ChangeMonitor.MonitorProperties(this, model => model.Name, model => model.Description, model => model.NamespaceExtension);

            // The subscription is registered with its matching unsubscription so the handler is
            // detached during cleanup.
            AutoCleanupAction(() => ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent, () => ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised by Save just before SaveComponent, giving subscribers a chance to push their
        /// pending state into the definition first.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;
        #endregion

        #region Public Properties

        public override IEditableComponent EditableComponent
        {
            get { return ModelDefinition; }
        }

        public override string Title
        {
            get { return ModelDefinition.Name; }
        }

        public IExternalReferenceDefinition ModelDefinition
        {
            get
            {
                return m_modelDefinition;
            }
            private set
            {
                // Title, Name, Namespace, Description and EditableComponent all read through
                // ModelDefinition, so their notifications are raised together around the swap.
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(Name));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(Description));

                OnPropertyChanging(nameof(ModelDefinition));
                // Returns before InternalSetModelDefinition when the same instance is assigned, so
                // the child views are not refreshed.
                if (Equals(m_modelDefinition, value))
                {
                    return;
                }

                // Stores the field and resynchronises the category tag and the active child tab.
                InternalSetModelDefinition(value);

                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get
            {
                return m_modelDefinitionsWithPendingChanges;
            }
            set
            {
                OnPropertyChanging(nameof(ModelDefinitionsWithPendingChanges));
                if (Equals(ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }

                m_modelDefinitionsWithPendingChanges = value;

                OnPropertyChanged(nameof(ModelDefinitionsWithPendingChanges));
            }
        }

        public IEntityDataItem SelectedProperty
        {
            get
            {
                return m_selectedProperty;
            }
            set
            {
                if (Equals(m_selectedProperty, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedProperty));
                m_selectedProperty = value;
                OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        public bool ShowExpandedTab
        {
            get
            {
                return m_showExpandedTab;
            }

            set
            {
                if (m_showExpandedTab == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(ShowExpandedTab));
                m_showExpandedTab = value;
                OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }
        #endregion

        #region Properties Bound To View
        public string Name
        {
            // Reads the working copy directly, so there is no separate backing field to keep in
            // sync.
            get => ModelDefinition.Name;
            set
            {
                OnPropertyChanging(nameof(Name));
                // Ordinal comparison means a change in letter case alone still counts as an edit
                // and re-evaluates Save.
                if (string.Equals(Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.Name = value;
                // Name is one of the inputs of CanExecuteSaveCommand, so the command is re-queried
                // after each change.
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        public NamespaceInfo Namespace
        {
            get => ModelDefinition.Namespace;
            set
            {
                OnPropertyChanging(nameof(Namespace));
                // Compared with ==, so whether two NamespaceInfo values count as equal depends on
                // how NamespaceInfo defines that operator.
                if (Namespace == value)
                {
                    return;
                }

                ModelDefinition.Namespace = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Namespace));
            }
        }

        public IProjectDefinition ProjectDefinition
        {
            // Always reflects whatever project is current at the moment of reading; nothing is
            // cached.
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }

        public ILibraryDefinition LibraryDefinition
        {
            get { return m_libraryDefinition; }
            private set
            {
                // Assigning the same library does nothing; a different one also re-notifies
                // NamespaceRoot and DisplayNamespaceRoot, since the root getter falls back to the
                // library name.
                if (object.Equals(m_libraryDefinition, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(NamespaceRoot));
                OnPropertyChanging(nameof(DisplayNamespaceRoot));
                OnPropertyChanging(nameof(LibraryDefinition));

                m_libraryDefinition = value;

                OnPropertyChanged(nameof(NamespaceRoot));
                OnPropertyChanged(nameof(DisplayNamespaceRoot));
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        public string NamespaceRoot
        {
            get
            {
                // Lazily fills the root from the library name on first read. For example, with an
                // empty cache and a library named "Core", this returns "Core" and keeps it cached.
                if (m_namespaceRoot.IsEmpty() && LibraryDefinition != null)
                {
                    m_namespaceRoot = LibraryDefinition.Name;
                }
                return m_namespaceRoot;
            }
            set
            {
                if (string.Equals(m_namespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(DisplayNamespaceRoot));
                OnPropertyChanging(nameof(NamespaceRoot));
                m_namespaceRoot = value;
                OnPropertyChanged(nameof(DisplayNamespaceRoot));
                OnPropertyChanged(nameof(NamespaceRoot));
            }
        }

        public string DisplayNamespaceRoot
        {
            get
            {
                // Plain alias of NamespaceRoot, notified alongside it.
                return NamespaceRoot;
            }
        }

        public string NamespaceExtension
        {
            get
            {
                return m_namespaceExtension;
            }
            set
            {
                // Check for an early return
                if (string.Equals(m_namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The raw value is stored and announced first, and the model's namespace is
                // rebuilt from that raw value before any prefixing.
                OnPropertyChanging(nameof(NamespaceExtension));
                m_namespaceExtension = value;
                OnPropertyChanged(nameof(NamespaceExtension));
                // Replaces the working copy's namespace from the extension, the current library
                // and the model's own type, so editing the extension changes what is saved.
                ModelDefinition.Namespace = new NamespaceInfo(
                    m_namespaceExtension,
                    LibraryDefinition,
                    ModelDefinition.ModelType);

                // Normalises the shown value to start with ".". For example, "Sensors" becomes
                // ".Sensors" with a second change notification, while ".Sensors" is left as is.
                if (!m_namespaceExtension.StartsWith("."))
                {
                    OnPropertyChanging(nameof(NamespaceExtension));
                    m_namespaceExtension = "." + m_namespaceExtension;
                    OnPropertyChanged(nameof(NamespaceExtension));
                }
                // Rebuilding the namespace is an edit, so save availability is re-queried.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string CategoryTag
        {
            get
            {
                return m_categoryTag;
            }
            set
            {
                // Ordinal comparison; the value is set only by UpdateCategoryTag in this class,
                // but the public setter allows the view to write it too.
                if (string.Equals(m_categoryTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(CategoryTag));
                m_categoryTag = value;
                OnPropertyChanged(nameof(CategoryTag));
            }
        }

        public string Description
        {
            get => ModelDefinition.Description;
            set
            {
                // Unlike Name and Namespace, a description change does not re-query SaveCommand
                // here.
                OnPropertyChanging(nameof(Description));
                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public ModelEditorTabItem SelectedEditorTabItem
        {
            get
            {
                return m_selectedEditorTabItem;
            }

            set
            {
                // Setting the same tab item is ignored, so no notification is raised.
                if (Equals(m_selectedEditorTabItem, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedEditorTabItem));
                m_selectedEditorTabItem = value;
                OnPropertyChanged(nameof(SelectedEditorTabItem));
            }
        }

        /// <summary>
        /// Created in the constructor; Save and InitializeModel pause and resume it around reloads.
        /// </summary>
        public ChangeMonitor ChangeMonitor
        {
            get { return m_changeMonitor; }
            set
            {
                if (Equals(m_changeMonitor, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ChangeMonitor));
                m_changeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        #endregion

        #region Public Methods

        public override void InitializeModel(NavigationContext navigationContext)
        {
            // Wraps the raw navigation parameters to read the library id, the external reference
            // id, the namespace extension and the category name.
            var navigationParameters = new ExternalReferenceEditorNavigationParameters(navigationContext.Parameters);
            // The library is resolved on every navigation, including returns to an already loaded
            // tab, which re-notifies the namespace root when it differs.
            LibraryDefinition = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);

            // If there is no stored external reference definition yet then use the parameters to create a new instance
            if (ModelDefinition == null)
            {
                // First visit: builds the working copy from an existing stored definition or from
                // the parameters.
                IninitializeForNewModel(navigationParameters);
            }
            // Otherwise; if the stored external reference was refreshed since the last time the tab was in focus then just
            // refresh the editor
            else if (m_sourceLastModifiedTimestamp < ExternalReferenceDefinitionService.Current.LastUpdateTimestamp && IsDirty == false && HasNeverBeenSaved == false)
            {
                // The refresh raises property changes for the monitored fields, so it runs while
                // monitoring is paused; Resume must follow to re-enable it.
                ChangeMonitor.Pause();
                // The boolean result is ignored; when the service no longer has the id, the
                // working copy is left unchanged.
                TryRefresh();
                ChangeMonitor.Resume();
            }

            // Track the external reference definition's last update timestamp so that the editor can refresh itself when
            // the newly selected tab is an instance of the external reference editor
            m_sourceLastModifiedTimestamp = ExternalReferenceDefinitionService.Current.LastUpdateTimestamp;
        }

        /// <summary>
        /// Per <seealso cref="IExternalReferenceEditorViewModel"/>: Handler for when tab control selection changes
        /// </summary>
        /// <param name="selectedTabItem"></param>
        public void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
        {
            // Set before navigating so GetRegionName and UpdateCurrentlyActiveTabItem see the new
            // tab during later refreshes.
            SelectedEditorTabItem = selectedTabItem;

            // The wait cursor lasts until the switch finishes, because disposing the result of
            // StartWait ends it.
            using (WaitCursor.StartWait())
            {
                // Handle each tab item type appropriately
                switch (selectedTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.BehaviorList:
                        // Each branch navigates the matching child editor into its region, then
                        // links it back to this editor and loads the current working copy into it.
                        NavigationService.Current.NavigateTo<IExternalReferenceBehaviorListEditorViewModel>(
                            RegionManager,
                            RegionNames.ModelEditorBehaviorListTabRegion,
                            viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(ModelDefinition);
                            });
                        break;

                    case ModelEditorTabItemType.TagList:
                        NavigationService.Current.NavigateTo<IExternalReferenceTagListEditorViewModel>(
                            RegionManager,
                            RegionNames.ModelEditorTagListTabRegion,
                            viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(ModelDefinition);
                            });
                        break;

                    case ModelEditorTabItemType.Reference:
                        NavigationService.Current.NavigateTo<IExternalReferenceDetailEditorViewModel>(
                            RegionManager,
                            RegionNames.ExternalReferenceEditorReferenceTabRegion,
                            viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(ModelDefinition);
                            });
                        break;

                    case ModelEditorTabItemType.DataTransfer:
                        NavigationService.Current.NavigateTo<IExternalReferenceDataTransferListEditorViewModel>(
                            RegionManager,
                            RegionNames.ExternalReferenceEditorDataTransferTabRegion,
                            viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(ModelDefinition);
                            });
                        // Tab types without a case navigate nothing; GetRegionName's mapping must
                        // stay consistent with these four cases.
                        break;
                }
            }
        }

        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            // Validate that the DCO has been modified
            if (ignoreDirty == false && !IsDirty)
            {
                return false;
            }

            // Validate that the DCO has been modified, is not locked, that the name is not empty, and that we have the latest version
            if (!IsDirty || IsLocked || String.IsNullOrWhiteSpace(Name) || IsLatestVersion == false)
            {
                return false;
            }

            return true;
        }

        public void RefreshModel()
        {
            // Re-fetches the stored definition by the working copy's id and rebuilds the working
            // copy from it.
            m_sourceModel = ExternalReferenceDefinitionService.Current.FindById(ModelDefinition.Id);
            RefreshEditableComponent();
            // Records the service timestamp so the next InitializeModel does not reload this same
            // state again.
            m_sourceLastModifiedTimestamp = ExternalReferenceDefinitionService.Current.LastUpdateTimestamp;
        }

        public void Save()
        {
            // Duplicate names are rejected before anything is written, and only a dialog is shown.
            if (IsDuplicateName())
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    $"An External Reference named {ModelDefinition.Name} already exists.",
                    "Enter a unique name and try again.");
                return;
            }

            using (WaitCursor.StartWait())
            {
                // Marks the editor as saving for the whole save and reload sequence.
                IsSaving = true;

                // Invoke the instance to pre save event handler
                OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);

                // The actual save is done by the base class after the pre-save subscribers have
                // run.
                SaveComponent();

                // Reloading the saved definition is not a user edit, so monitoring is paused for
                // it.
                ChangeMonitor.Pause();
                RefreshModel();
                ChangeMonitor.Resume();

                IsSaving = false;
            }

        }

        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        #endregion

        #region Protected Methods

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // Each subscription is registered with its unsubscription so all four are detached
            // during cleanup.
            AutoCleanupAction(() => ExternalBehaviorAddedEvent.SubscribeUsing(HandleExternalBehaviorAddedEvent), ExternalBehaviorAddedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => ExternalBehaviorDeletedEvent.SubscribeUsing(HandleExternalBehaviorDeletedEvent), ExternalBehaviorDeletedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => ExternalBehaviorUpdatedEvent.SubscribeUsing(HandleExternalBehaviorUpdatedEvent), ExternalBehaviorUpdatedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => DataTransferSavedEvent.SubscribeUsing(HandleDataTransferSavedEvent), DataTransferSavedEvent.UnsubscribeFrom);
        }

        protected override void PropertyChangedHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            // A namespace change re-splits it into root and extension and re-notifies both, so the
            // two editor fields follow the namespace.
            if (eventArgs.PropertyName == nameof(Namespace))
            {
                UpdateNamespaceEditorComponents();
                OnPropertyChanged(nameof(NamespaceRoot));
                OnPropertyChanged(nameof(NamespaceExtension));
            }
            else if (eventArgs.WasRaisedForProperty(nameof(IsDirty), nameof(IsLocked), nameof(Name), nameof(IsLatestVersion)))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }

            // The base handler runs after this class's handling for every property.
            base.PropertyChangedHandler(sender, eventArgs);
        }

        protected override void ExecuteSaveCommand()
        {
            // Leverage the GUI specific Save method within the children
            Save();
        }
        protected override bool CanExecuteSaveCommand()
        {
            // Normal command path: an unmodified definition is never saveable.
            return CanExecuteSaveCommand(false);
        }
        protected override bool TryRefresh()
        {
            // Returns false without touching the working copy when the id is no longer found;
            // otherwise it rebuilds the working copy from the fetched definition.
            m_sourceModel = ExternalReferenceDefinitionService.Current.FindById(ModelDefinition.Id);
            if (m_sourceModel == null)
            {
                return false;
            }

            RefreshEditableComponent();
            return true;
        }
        /// <inheritdoc cref="EditorViewModelBase.UpdateModel" />
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Merges the given definition into the existing working copy within the current
            // operating context, instead of replacing it, then refreshes the category tag and the
            // active child tab.
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            UpdateAllChildViews();
        }

        #endregion

        #region Private Methods

        private void InternalSetModelDefinition(IExternalReferenceDefinition modelDefinition)
        {
            // Raises no notifications itself; the ModelDefinition setter and
            // RefreshEditableComponent raise them around this call.
            m_modelDefinition = modelDefinition;

            UpdateAllChildViews();
        }

        private void IninitializeForNewModel(ExternalReferenceEditorNavigationParameters navigationParameters)
        {
            // Check whether an external reference definition with the given id already exists
            var id = navigationParameters.ExternalReferenceId;
            m_sourceModel = ExternalReferenceDefinitionService.Current.FindById(id);

            // If it does, then use that as a base for the new external reference definition (This can occur in the case of an accidental tab close, the GUI makes note of the id).
            if (m_sourceModel != null)
            {
                // An existing definition is opened from a clone and is not marked dirty, so Save
                // stays disabled until the user edits it.
                InternalSetModelDefinition((IExternalReferenceDefinition) m_sourceModel.Clone());
                UpdateNamespaceEditorComponents();
                return;
            }

            // Otherwise, use the passed information to create a new external reference definition
            var libraryDefinition = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);
            // A new definition gets a namespace built from the parameter extension and the
            // library's DCO, typed as an external reference.
            var namespaceInfo = new NamespaceInfo(navigationParameters.NamespaceExtension, new LazyLibraryDefinition(libraryDefinition.LibraryDco), ModelType.ExternalReference);

            var externalReferenceDefinition = new ExternalReferenceDefinition(null, id, libraryDefinition.LibraryDco, namespaceInfo);

            // Add the behavior category tag given by the navigation parameters
            externalReferenceDefinition.Tags.Add(new Tag(navigationParameters.CategoryName, TagType.Category));

            InternalSetModelDefinition(externalReferenceDefinition);
            // Marked dirty so Save is enabled at once, and never saved so InitializeModel will not
            // try to reload it from the service.
            IsDirty = true;
            HasNeverBeenSaved = true;
        }

        private void RefreshEditableComponent()
        {
            // Raises the same notifications as the ModelDefinition setter but skips its equality
            // check, since the clone is always a new instance.
            OnPropertyChanging(nameof(EditableComponent));
            OnPropertyChanging(nameof(Title));
            OnPropertyChanging(nameof(Name));
            OnPropertyChanging(nameof(Namespace));
            OnPropertyChanging(nameof(Description));
            OnPropertyChanging(nameof(ModelDefinition));
            // Works on the result of Clone rather than the instance the service returned.
            InternalSetModelDefinition((IExternalReferenceDefinition)m_sourceModel.Clone());
            // Split fields are refreshed inside the notification bracket so the view sees matching
            // values once the changed events fire.
            UpdateNamespaceEditorComponents();
            OnPropertyChanged(nameof(EditableComponent));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Namespace));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ModelDefinition));
        }

        private void UpdateNamespaceEditorComponents()
        {
            // Populate the namespace root from the external reference
            NamespaceRoot = ModelDefinition.Namespace.NamespaceRoot;
            NamespaceExtension = ModelDefinition.Namespace.NamespaceExtension;
        }

        #region Child View Synchronization

        private void UpdateAllChildViews()
        {
            // The category tag is recomputed first, then the visible child editor is reloaded with
            // the current working copy.
            UpdateCategoryTag();
            UpdateCurrentlyActiveTabItem();
        }

        private void UpdateCurrentlyActiveTabItem()
        {
            // Case for cached but not loaded tab
            if (SelectedEditorTabItem == null)
            {
                // No tab has been selected yet, so no child region has a view to refresh.
                return;
            }

            var regionName = GetRegionName();
            // Takes the first active view in the tab's region that is an external reference editor
            // component; when there is none, the refresh below is skipped.
            var externalReferenceEditorComponentViewModel = this.RegionManager.Regions[regionName].ActiveViews.OfType<IExternalReferenceEditorComponentViewModel>().FirstOrDefault();
            externalReferenceEditorComponentViewModel?.Refresh(ModelDefinition);
        }

        /// <summary>
        /// Gets the name of the external reference editor's region that is responsible for displaying the currently non-null <see cref="SelectedEditorTabItem"/>.
        /// </summary>
        /// <returns>The name of the external reference editor's region that is responsible for displaying the currently non-null <see cref="SelectedEditorTabItem"/>.</returns>
        private string GetRegionName()
        {
            switch (SelectedEditorTabItem.TabItemType)
            {
                case ModelEditorTabItemType.TagList: return RegionNames.ModelEditorTagListTabRegion;
                case ModelEditorTabItemType.Reference: return RegionNames.ExternalReferenceEditorReferenceTabRegion;
                case ModelEditorTabItemType.BehaviorList: return RegionNames.ModelEditorBehaviorListTabRegion;
                case ModelEditorTabItemType.DataTransfer: return RegionNames.ExternalReferenceEditorDataTransferTabRegion;
                // Any other tab type has no region and yields null.
                default: return null;
            }
        }

        /// <summary>
        /// Updates <see cref="CategoryTag"/> based on the current value of the <see cref="ModelDefinition"/>.
        /// </summary>
        private void UpdateCategoryTag()
        {
            // Uses the first Category tag; a definition without one sets CategoryTag to null.
            CategoryTag = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category)?.TagName;
        }
        #endregion

        private void HandleExternalBehaviorEvent(IExternalProcessDefinition o)
        {
            // Check for an early return
            if (!Equals(o.ExternalReference, ModelDefinition) || SelectedEditorTabItem?.TabItemType != ModelEditorTabItemType.BehaviorList)
            {
                return;
            }

            UpdateCurrentlyActiveTabItem();
        }

        private void HandleDataTransferEvent(IDataTransferDefinition o)
        {
            // Same filter for data transfers: the originator must be this definition and the data
            // transfer tab must be selected.
            if (!Equals(o.Originator, ModelDefinition) || SelectedEditorTabItem?.TabItemType != ModelEditorTabItemType.DataTransfer)
            {
                return;
            }

            UpdateCurrentlyActiveTabItem();
        }

        /// <summary>
        /// The service compares the working copy's name against other stored definitions within
        /// this editor's operating context.
        /// </summary>
        private bool IsDuplicateName() => ExternalReferenceDefinitionService.Current.IsDuplicateName(ModelDefinition, this.OperatingContext);
        #endregion

        #region Explicit Interface Implementations

        /// <summary>
        /// The interface's IsSaving and CheckOut both forward to the base members, so child editors
        /// share this editor's saving state.
        /// </summary>
        bool IModelEditorComponentSource<IExternalReferenceDefinition>.IsSaving
        {
            get { return IsSaving; }
            set { IsSaving = value; }
        }

        void IModelEditorComponentSource<IExternalReferenceDefinition>.CheckOut()
        {
            base.CheckOut();
        }

        #endregion

        #region Event Handlers

        private void HandleExternalBehaviorUpdatedEvent(ExternalBehaviorUpdatedEventData eventData)
        {
            // The added, updated and deleted handlers all unwrap the behavior and apply the same
            // filter, so any of the three refreshes the behavior list in the same way.
            HandleExternalBehaviorEvent(eventData.ExternalBehavior);
        }
        private void HandleDataTransferSavedEvent(DataTransferSavedEventData eventData)
        {
            // Unwraps the saved data transfer and refreshes the data transfer tab only when the
            // shared filter passes.
            HandleDataTransferEvent(eventData.DataTransfer);
        }
        private void HandleExternalBehaviorAddedEvent(ExternalBehaviorAddedEventData eventData)
        {
            HandleExternalBehaviorEvent(eventData.ExternalBehavior);
        }
        private void HandleExternalBehaviorDeletedEvent(ExternalBehaviorDeletedEventData eventData)
        {
            HandleExternalBehaviorEvent(eventData.ExternalBehavior);
        }
        #endregion
    }
}
