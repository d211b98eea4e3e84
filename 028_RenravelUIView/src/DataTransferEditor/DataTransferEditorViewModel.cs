/*
 * Edits one data transfer definition through a working object obtained by calling Clone() on the
 * definition fetched from DataTransferDefinitionService, and saves it through a save helper.
 * Navigation calls InitializeModel, which either loads or builds the working definition, or
 * reloads it when the service's update timestamp has advanced and there are no local edits.
 * Bindable properties read from and write to the working definition, and a ChangeMonitor watches a
 * fixed set of them plus the definition's property collection. The monitor is paused around
 * reloads. Tab selection navigates child editor view models into regions and hands them this
 * editor and the working definition, and every replacement of the working definition refreshes the
 * active tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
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
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    /// Derived classes supply IsTargetNamespaceAvailable. Everything else about loading,
    /// validating, saving and tab routing is implemented here.
    /// </summary>
    public abstract class DataTransferEditorViewModel
        : EditorViewModelBase,
        IDataTransferEditorViewModel,
        IAcceptsParameters<DataTransferEditorNavigationParameters>,
        IDataTransferEditorComponentSource
    {
        /// <summary>
        /// Raised before saving. It is invoked in Save and again in PerformEditorSaveOperation,
        /// which runs when the save helper calls back.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;

        /// <summary>
        /// Decided by each derived class. Nothing in this class reads it.
        /// </summary>
        public abstract bool IsTargetNamespaceAvailable { get; }

        /// <summary>
        /// Hands the base class the working definition rather than _modelDefinitionSource, so base
        /// operations act on the object the user is editing.
        /// </summary>
        public override IEditableComponent EditableComponent
        {
            get { return ModelDefinition; }
        }
        public override string Title
        {
            get { return ModelDefinition.Name; }
        }
        /// <summary>
        /// Read from the static current project on every access. It is not cached.
        /// </summary>
        public IProjectDefinition ProjectDefinition
        {
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }
        /// <summary>
        /// Assigned in InitializeModel on every navigation, from the LibraryId carried in the
        /// navigation parameters.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get { return _libraryDefinition; }
            private set
            {
                if (Equals(_libraryDefinition, value)) return;
                OnPropertyChanging(nameof(LibraryDefinition));
                _libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }
        public ChangeMonitor ChangeMonitor
        {
            get { return _changeMonitor; }
            set
            {
                if (Equals(_changeMonitor, value)) return;
                OnPropertyChanging(nameof(ChangeMonitor));
                _changeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }
        /// <summary>
        /// Every wrapper property below reads through ModelDefinition. The setter therefore raises
        /// changing and changed notices for all of them, plus EditableComponent and Title, around
        /// the replacement.
        /// </summary>
        public IDataTransferDefinition ModelDefinition
        {
            get { return _modelDefinition; }
            private set
            {
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(Title));

                OnPropertyChanging(nameof(BaseDataTransferDefinition));
                OnPropertyChanging(nameof(BaseDataTransferDefinitions));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(Name));
                OnPropertyChanging(nameof(ContractName));
                OnPropertyChanging(nameof(TargetNamespace));
                OnPropertyChanging(nameof(Description));
                OnPropertyChanging(nameof(Originator));
                OnPropertyChanging(nameof(ModelDefinition));

                if (Equals(_modelDefinition, value)) return;
                // Stores the new value and recomputes CategoryTag, IsDerived and the active tab
                // before the changed notices go out, so listeners read the updated state.
                InitializeModelDefinition(value);

                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(BaseDataTransferDefinition));
                OnPropertyChanged(nameof(BaseDataTransferDefinitions));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(ContractName));
                OnPropertyChanged(nameof(TargetNamespace));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Originator));
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }
        /// <summary>
        /// Held for other components. This class only stores the dictionary and never reads it.
        /// </summary>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get { return _modelDefinitionsWithPendingChanges; }
            set
            {
                OnPropertyChanging(nameof(ModelDefinitionsWithPendingChanges));
                if (Equals(ModelDefinitionsWithPendingChanges, value)) return;
                _modelDefinitionsWithPendingChanges = value;
                OnPropertyChanged(nameof(ModelDefinitionsWithPendingChanges));
            }
        }
        public IEntityDataItem SelectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                if (Equals(_selectedProperty, value)) return;
                OnPropertyChanging(nameof(SelectedProperty));
                _selectedProperty = value;
                OnPropertyChanged(nameof(SelectedProperty));
            }
        }
        public bool ShowExpandedTab
        {
            get { return _showExpandedTab; }
            set
            {
                if (_showExpandedTab == value) return;
                OnPropertyChanging(nameof(ShowExpandedTab));
                _showExpandedTab = value;
                OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }
        /// <summary>
        /// Created in ConfigureCommands and bound to NavigateToOriginatorModel.
        /// </summary>
        public DelegateCommand NavigateToOriginatorModelCommand
        {
            get { return _navigateToOriginatorModelCommand; }
            set
            {
                if (Equals(_navigateToOriginatorModelCommand, value)) return;
                OnPropertyChanging(nameof(NavigateToOriginatorModelCommand));
                _navigateToOriginatorModelCommand = value;
                OnPropertyChanged(nameof(NavigateToOriginatorModelCommand));
            }
        }
        /// <summary>
        /// Selecting a base writes BasedOn on the working definition. RefreshProperties runs before
        /// the changed notice so the definition's properties are recomputed against the new base
        /// first.
        /// </summary>
        public IDataTransferDefinition BaseDataTransferDefinition
        {
            get { return ModelDefinition.BasedOn; }
            set
            {
                OnPropertyChanging(nameof(BaseDataTransferDefinition));
                if (Equals(BaseDataTransferDefinition, value)) return;
                ModelDefinition.BasedOn = value;
                ModelDefinition.RefreshProperties();
                OnPropertyChanged(nameof(BaseDataTransferDefinition));
            }
        }
        /// <summary>
        /// Built on first read and cached in the field from then on. Candidates come from the
        /// definitions the service finds for the current originator, queried with the working
        /// definition and OperatingContext.
        /// </summary>
        public ObservableCollection<IDataTransferDefinition> BaseDataTransferDefinitions
        {
            get
            {
                return _baseDataTransferDefinitions
                    ?? (_baseDataTransferDefinitions = DataTransferDefinitionService.Current
                        .FindDefinitionsForOriginator(ModelDefinition.Originator, ModelDefinition, OperatingContext)
                        .ToObservable());
            }
        }
        /// <summary>
        /// Namespace, Name, ContractName and TargetNamespace re-evaluate the save command after
        /// writing. Description and Originator do not.
        /// </summary>
        public NamespaceInfo Namespace
        {
            get { return ModelDefinition.Namespace; }
            set
            {
                OnPropertyChanging(nameof(Namespace));
                if (Namespace == value) return;
                ModelDefinition.Namespace = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Namespace));
            }
        }
        /// <summary>
        /// Comparison is ordinal, so changing "order" to "Order" counts as a change. A blank or
        /// whitespace-only Name makes CanExecuteSaveCommand return false.
        /// </summary>
        public string Name
        {
            get { return ModelDefinition.Name; }
            set
            {
                OnPropertyChanging(nameof(Name));
                if (string.Equals(Name, value, StringComparison.Ordinal)) return;
                ModelDefinition.Name = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Name));
            }
        }
        public string ContractName
        {
            get { return ModelDefinition.ContractName; }
            set
            {
                OnPropertyChanging(nameof(ContractName));
                if (string.Equals(ContractName, value, StringComparison.Ordinal)) return;
                ModelDefinition.ContractName = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(ContractName));
            }
        }
        public string TargetNamespace
        {
            get { return ModelDefinition.ServiceTargetNamespace; }
            set
            {
                OnPropertyChanging(nameof(TargetNamespace));
                if (string.Equals(TargetNamespace, value, StringComparison.Ordinal)) return;
                ModelDefinition.ServiceTargetNamespace = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(TargetNamespace));
            }
        }
        /// <summary>
        /// Kept only in this view model. Nothing here writes it back to the definition's tags. It
        /// is filled by UpdateModelCategoryTags and watched by the ChangeMonitor.
        /// </summary>
        public string CategoryTag
        {
            get { return _categoryTag; }
            set
            {
                if (string.Equals(_categoryTag, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(CategoryTag));
                _categoryTag = value;
                OnPropertyChanged(nameof(CategoryTag));
            }
        }
        /// <summary>
        /// Turning this off strips inherited properties from the definition and then clears the
        /// base through BaseDataTransferDefinition, which refreshes properties and raises its
        /// notices. Turning it on changes nothing else, because the base is chosen separately.
        /// </summary>
        public bool IsDerived
        {
            get { return _isDerived; }
            set
            {
                if (_isDerived == value) return;
                OnPropertyChanging(nameof(IsDerived));
                _isDerived = value;
                OnPropertyChanged(nameof(IsDerived));

                // Removing the inherited properties must happen before the base is cleared, while
                // BasedOn still identifies which properties were inherited.
                if (_isDerived) return;
                ModelDefinition.Properties.RemoveInheritedProperties();
                BaseDataTransferDefinition = null;
            }
        }
        public string Description
        {
            get { return ModelDefinition.Description; }
            set
            {
                OnPropertyChanging(nameof(Description));
                if (string.Equals(Description, value, StringComparison.Ordinal)) return;
                ModelDefinition.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        /// <summary>
        /// Changes the owner of the definition without re-evaluating the save command.
        /// </summary>
        public IDataTransferOriginatorDefinition Originator
        {
            get { return ModelDefinition.Originator; }
            set
            {
                OnPropertyChanging(nameof(Originator));
                if (Equals(Originator, value)) return;
                ModelDefinition.Originator = value;
                OnPropertyChanged(nameof(Originator));
            }
        }
        /// <summary>
        /// UpdateModelTab uses the selected tab to find the region whose view must be refreshed.
        /// While it is null, no tab refresh happens.
        /// </summary>
        public ModelEditorTabItem SelectedEditorTabItem
        {
            get { return _selectedTabItem; }
            set
            {
                if (Equals(_selectedTabItem, value)) return;
                OnPropertyChanging(nameof(SelectedEditorTabItem));
                _selectedTabItem = value;
                OnPropertyChanged(nameof(SelectedEditorTabItem));
            }
        }

        /// <summary>
        /// The first AutoCleanupAction call must leave ChangeMonitor created, because the next
        /// statement uses it. Subscription to ChangeDetected is registered last, after the
        /// monitored properties are listed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTransferEditorViewModel(IDataTransferEditorView view)
            : base(view)
        {
            AutoCleanupAction(CreateChangeMonitor, StopChangeMonitor);
            // Seven properties are watched, each named by an expression lambda. Namespace and
            // Originator are not in the list.
            ChangeMonitor.MonitorProperties(this,
                m => m.Name,
                m => m.Description,
                m => m.ContractName,
                m => m.TargetNamespace,
                m => m.IsDerived,
                m => m.BaseDataTransferDefinition,
                m => m.CategoryTag);
            AutoCleanupAction(SubscribeToChangeMonitor, UnsubscribeFromChangeMonitor);
        }
        /// <summary>
        /// Handles three cases. On first navigation, _modelDefinition is null and the definition is
        /// loaded or built. On a later navigation, it is reloaded only if the service's
        /// LastUpdateTimestamp is newer than the recorded one and the editor is neither dirty nor
        /// unsaved. For example, with a recorded 5 and a service value of 7, a clean and saved
        /// editor reloads, but a dirty one keeps the user's edits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InitializeModel(NavigationContext navigationContext)
        {
            var parameters = new DataTransferEditorNavigationParameters(navigationContext.Parameters);
            LibraryDefinition = LibraryDefinitionService.Current.FindById(parameters.LibraryId);

            if (_modelDefinition == null)
            {
                InitializeModelDefinitionFromParameters(parameters);
            }
            else if (_modelDefinitionTimestamp < DataTransferDefinitionService.Current.LastUpdateTimestamp
                && !IsDirty && !HasNeverBeenSaved)
            {
                // The reload happens with the monitor paused, in the same way that
                // PerformEditorSaveOperation wraps RefreshModel.
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }

            // Runs after any load or reload, so it targets the Properties collection of the
            // current working definition.
            ChangeMonitor.MonitorCollection(ModelDefinition.Properties);
            // Snapshots the service timestamp, so the next navigation reloads only if something
            // newer has been stored.
            RecordModelDefinitionTimestamp();
        }
        /// <summary>
        /// Returns true only when the editor is dirty, not locked, has a non-blank Name and
        /// IsLatestVersion holds. For example, a dirty and unlocked editor with Name "  " returns
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            if (!ignoreDirty && !IsDirty) return false;
            if (!IsDirty || IsLocked || string.IsNullOrWhiteSpace(Name) || !IsLatestVersion) return false;
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }
        /// <summary>
        /// Fetches the stored definition again by the working definition's Id and replaces the
        /// working definition with its clone. It then records the timestamp, so InitializeModel
        /// does not reload the same data again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshModel()
        {
            _modelDefinitionSource = DataTransferDefinitionService.Current.FindById(ModelDefinition.Id);
            RefreshModelDefinitionFromSource();
            RecordModelDefinitionTimestamp();
        }
        /// <summary>
        /// Two checks run before anything is written: a name clash with another definition of the
        /// same originator, and properties whose type is missing or invalid. Either one shows a
        /// warning and returns without saving.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            if (CheckForNameDuplicate())
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                    string.Format("A Data Contract named {0} already exists.", ModelDefinition.Name),
                    "Enter a unique name and try again.");
                return;
            }

            // A property blocks the save if its DataType is null or an InvalidTypeDefinition.
            if (ModelDefinition.Properties.DataTransferProperties.Any(p => p.DataType == null || p.DataType.IsInstanceOf<InvalidTypeDefinition>()))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Review properties.", "Review and update the types as some are not valid.");
                return;
            }

            using (WaitCursor.StartWait())
            {
                // IsSaving stays true while the helper runs, including the
                // PerformEditorSaveOperation callback.
                IsSaving = true;

                OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
                // The helper receives the working definition and calls PerformEditorSaveOperation
                // with a user data service id to do the actual write.
                new RefactorableModelSaveHelper(OperatingContext)
                    .Save(ModelDefinition, PerformEditorSaveOperation);

                IsSaving = false;
            }
        }
        /// <summary>
        /// Records the selection before navigating, so later UpdateModelTab calls know which region
        /// to refresh. Each known tab type loads its child view model into a region, sets this
        /// editor as SourceEditor, and refreshes it with the working definition. Other tab types
        /// only update the selection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
        {
            SelectedEditorTabItem = selectedTabItem;
            using (WaitCursor.StartWait())
            {
                switch (selectedTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.PropertyList:
                        NavigationService.Current.NavigateTo(
                            RegionManager, RegionNames.ModelEditorPropertyListTabRegion,
                            (IDataTransferPropertyListEditorViewModel editorViewModel) =>
                            {
                                editorViewModel.SourceEditor = this;
                                editorViewModel.DisplayAsTab = true;
                                editorViewModel.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.BehaviorList:
                        NavigationService.Current.NavigateTo(
                            RegionManager, RegionNames.ModelEditorBehaviorListTabRegion,
                            (IDataTransferBehaviorListEditorViewModel editorViewModel) =>
                            {
                                editorViewModel.SourceEditor = this;
                                editorViewModel.DisplayTemplateProcesses = false;
                                editorViewModel.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.Diagram:
                        // The Diagram tab uses the NavigateTo overload that takes no
                        // RegionManager.
                        NavigationService.Current.NavigateTo(RegionNames.DataTransferEditorDiagramTabRegion,
                            (IDataTransferDetailDiagramViewModel editorViewModel) =>
                            {
                                editorViewModel.SourceEditor = this;
                                editorViewModel.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.TagList:
                        NavigationService.Current.NavigateTo(
                            RegionManager, RegionNames.ModelEditorTagListTabRegion,
                            (IDataTransferTagListEditorViewModel editorViewModel) =>
                            {
                                editorViewModel.SourceEditor = this;
                                editorViewModel.Refresh(ModelDefinition);
                            });
                        break;
                }
            }
        }

        /// <summary>
        /// The base commands are configured first, then the originator navigation command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            NavigateToOriginatorModelCommand = new DelegateCommand(NavigateToOriginatorModel);
        }
        /// <summary>
        /// Each subscription is paired with its unsubscribe. All three behavior events end in
        /// RefreshModelTabOnParentBehaviorChange.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            AutoCleanupAction(() => BehaviorAddedEvent.SubscribeUsing(HandleBehaviorAddedEvent), BehaviorAddedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => BehaviorDeletedEvent.SubscribeUsing(HandleBehaviorDeletedEvent), BehaviorDeletedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => BehaviorUpdatedEvent.SubscribeUsing(HandleBehaviorUpdatedEvent), BehaviorUpdatedEvent.UnsubscribeFrom);
        }
        /// <summary>
        /// These four names are the inputs of CanExecuteSaveCommand, so a change to any of them
        /// re-evaluates the save button before the base handler runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PropertyChangedHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.WasRaisedForProperty(new[]
            {
                nameof(IsDirty),
                nameof(IsLocked),
                nameof(Name),
                nameof(IsLatestVersion)
            }))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }

            base.PropertyChangedHandler(sender, eventArgs);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ExecuteSaveCommand()
        {
            Save();
        }
        /// <summary>
        /// The save button uses the overload with ignoreDirty set to false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CanExecuteSaveCommand()
        {
            return CanExecuteSaveCommand(false);
        }
        /// <summary>
        /// Returns false, leaving the working definition untouched, when the service no longer
        /// finds the Id. In that case _modelDefinitionSource is left null. Otherwise the working
        /// definition is replaced with a fresh clone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool TryRefresh()
        {
            _modelDefinitionSource = DataTransferDefinitionService.Current.FindById(ModelDefinition.Id);
            if (_modelDefinitionSource == null) return false;
            RefreshModelDefinitionFromSource();
            return true;
        }
        /// <summary>
        /// Merges the given source into the existing working definition, then recomputes the
        /// category tag, IsDerived and the active tab. It does not go through the ModelDefinition
        /// setter, so the wrapper properties raise no notices here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            UpdateModelDependencies();
        }

        /// <summary>
        /// Explicit interface members forward to the base class implementations.
        /// </summary>
        bool IModelEditorComponentSource<IDataTransferDefinition>.IsSaving
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return base.IsSaving;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.IsSaving = value;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IModelEditorComponentSource<IDataTransferDefinition>.CheckOut()
        {
            base.CheckOut();
        }

        /// <summary>
        /// Writes the field directly, bypassing the setter's notices. It is shared by the setter
        /// and by the first load from parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeModelDefinition(IDataTransferDefinition model)
        {
            _modelDefinition = model;
            UpdateModelDependencies();
        }
        /// <summary>
        /// Runs the same originator query as BaseDataTransferDefinitions, but fresh rather than
        /// cached. Names are compared with ==, which is ordinal and case-sensitive, so an existing
        /// "Order" does not clash with "order".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckForNameDuplicate()
        {
            return DataTransferDefinitionService.Current
                .FindDefinitionsForOriginator(ModelDefinition.Originator, ModelDefinition, OperatingContext)
                .Any(o => o.Name == ModelDefinition.Name);
        }
        /// <summary>
        /// Called by the save helper. It writes the component, then reloads the stored definition
        /// with the monitor paused. RefreshModel also records the new timestamp.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformEditorSaveOperation(Identifier userDataServiceId)
        {
            OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
            SaveComponent(userDataServiceId);
            ChangeMonitor.Pause();
            RefreshModel();
            ChangeMonitor.Resume();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshModelDefinitionFromSource()
        {
            // Assigns through the ModelDefinition setter, so all wrapper properties raise notices
            // and the dependent state is recomputed.
            ModelDefinition = (IDataTransferDefinition)_modelDefinitionSource.Clone();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateModelDependencies()
        {
            // Category tags are updated first. This also sets IsDerived, which can strip inherited
            // properties before the tab is refreshed.
            UpdateModelCategoryTags();
            UpdateModelTab();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateModelTab()
        {
            if (SelectedEditorTabItem != null)
            {
                // The active tab's region name selects the view to refresh. Only the first active
                // view in that region that implements IDataTransferEditorComponentViewModel is
                // refreshed, and an empty region is skipped.
                var modelRegionName = GetModelRegionNameForTabType(SelectedEditorTabItem.TabItemType);
                var viewModel = RegionManager.Regions[modelRegionName].ActiveViews.OfType<IDataTransferEditorComponentViewModel>().FirstOrDefault();
                viewModel?.Refresh(ModelDefinition);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetModelRegionNameForTabType(ModelEditorTabItemType tabType)
        {
            // Maps each of the four tab types to the region that
            // HandleTabControlOnSelectionChanged navigates into. Any other value yields null.
            switch (tabType)
            {
                case ModelEditorTabItemType.PropertyList: return RegionNames.ModelEditorPropertyListTabRegion;
                case ModelEditorTabItemType.Diagram: return RegionNames.DataTransferEditorDiagramTabRegion;
                case ModelEditorTabItemType.TagList: return RegionNames.ModelEditorTagListTabRegion;
                case ModelEditorTabItemType.BehaviorList: return RegionNames.ModelEditorBehaviorListTabRegion;
                default: return null;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateModelCategoryTags()
        {
            // Takes the name of the first tag whose type is Category. For example, tags Domain
            // "X", Category "Billing" and Category "Sales" give "Billing".
            CategoryTag = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category).IfNotNull(tag => tag.TagName);
            // If BasedOn is null while IsDerived was true, this assignment runs the IsDerived
            // setter's removal of inherited properties.
            IsDerived = ModelDefinition.BasedOn != null;
        }
        /// <summary>
        /// If the Id already exists in the service, the stored definition is cloned and the editor
        /// stays clean. Otherwise a new definition is built from the parameters and marked dirty
        /// and never saved. This enables the save command and keeps InitializeModel from reloading
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeModelDefinitionFromParameters(DataTransferEditorNavigationParameters parameters)
        {
            var dataTransferId = parameters.DataTransferId;
            _modelDefinitionSource = DataTransferDefinitionService.Current.FindById(dataTransferId);

            if (_modelDefinitionSource != null)
            {
                InitializeModelDefinition((IDataTransferDefinition)_modelDefinitionSource.Clone());
                return;
            }

            var library = LibraryDefinitionService.Current.FindById(parameters.LibraryId);
            var basedOnDto = parameters.BasedOnDataTransferId;

            IDataTransferDefinition basedOn = null;
            if (basedOnDto != null)
            {
                basedOn = DataTransferDefinitionService.Current.FindById(basedOnDto);
                // Set before the model exists. InitializeModelDefinition later recomputes
                // IsDerived from BasedOn. If FindById returned null, IsDerived flips back to false
                // and the inherited-property removal runs on the new definition.
                IsDerived = true;
            }

            // The new entity shares the DataTransferId of the definition being created and uses
            // the library's LibraryDco.
            var dcoEntity = new DataTransferEntityDefinition(null, parameters.DataTransferId, library.LibraryDco);
            // The `as` cast leaves originator null when the found model is not an
            // IDataTransferOriginatorDefinition.
            var originator = ModelDefinitionServicesUtil.FindModelById(parameters.OriginatorId) as IDataTransferOriginatorDefinition;

            var newModel = new DataTransferDefinition(parameters.DataTransferName, dataTransferId, originator, dcoEntity, library.LibraryDco)
            {
                BasedOn = basedOn
            };

            // The category tag is added here so UpdateModelCategoryTags can read it back into
            // CategoryTag during InitializeModelDefinition.
            newModel.Tags.Add(new Tag(parameters.CategoryName, TagType.Category));

            newModel.Refresh();

            InitializeModelDefinition(newModel);

            // Set after InitializeModelDefinition, so the initial property updates cannot reset
            // these flags.
            IsDirty = true;
            HasNeverBeenSaved = true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecordModelDefinitionTimestamp()
        {
            _modelDefinitionTimestamp = DataTransferDefinitionService.Current.LastUpdateTimestamp;
        }
        /// <summary>
        /// Behavior events change only what the behavior list shows, so other tabs are left alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshModelTabOnParentBehaviorChange()
        {
            if (SelectedEditorTabItem != null && SelectedEditorTabItem.TabItemType == ModelEditorTabItemType.BehaviorList)
            {
                UpdateModelTab();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NavigateToOriginatorModel()
        {
            // Does nothing when the definition has no originator.
            if (ModelDefinition.Originator != null)
            {
                ModelNavigationService.Current.Navigate(ModelDefinition.Originator, OperatingContext);
            }
        }
        /// <summary>
        /// The three behavior handlers ignore their event data and react the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleBehaviorUpdatedEvent(BehaviorUpdatedEventData eventData)
        {
            RefreshModelTabOnParentBehaviorChange();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleBehaviorAddedEvent(BehaviorAddedEventData eventData)
        {
            RefreshModelTabOnParentBehaviorChange();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleBehaviorDeletedEvent(BehaviorDeletedEventData eventData)
        {
            RefreshModelTabOnParentBehaviorChange();
        }
        /// <summary>
        /// The monitor is given this view model as its owner. Its lifetime is bound to the
        /// AutoCleanupAction registered in the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateChangeMonitor()
        {
            ChangeMonitor = new ChangeMonitor(this);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopChangeMonitor()
        {
            ChangeMonitor.StopMonitoring();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SubscribeToChangeMonitor()
        {
            // Routes detected changes to HandleChangeDetectedEvent. The unsubscribe below is
            // paired with it through AutoCleanupAction.
            ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnsubscribeFromChangeMonitor()
        {
            ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
        }

        /// <summary>
        /// _modelDefinition is the working definition being edited. _modelDefinitionSource is the
        /// object last fetched from the service and cloned. The timestamp is the service's
        /// LastUpdateTimestamp at the last load or save.
        /// </summary>
        private IDataTransferDefinition _modelDefinition;
        private IDataTransferDefinition _modelDefinitionSource;
        private long _modelDefinitionTimestamp;

        private ILibraryDefinition _libraryDefinition;
        private ChangeMonitor _changeMonitor;
        private Dictionary<Identifier, IEntityDefinition> _modelDefinitionsWithPendingChanges;
        private IEntityDataItem _selectedProperty;
        private bool _showExpandedTab;
        private DelegateCommand _navigateToOriginatorModelCommand;
        /// <summary>
        /// Filled lazily by BaseDataTransferDefinitions and never reset in this class.
        /// </summary>
        private ObservableCollection<IDataTransferDefinition> _baseDataTransferDefinitions;
        private string _categoryTag;
        private bool _isDerived;
        private ModelEditorTabItem _selectedTabItem;
    }
}
