/*
 * Edits a gRPC service process definition by binding the UI to a working copy of the stored
 * definition and raising change notifications for each derived property. Choosing a service
 * address loads service information in the background from the address content, and that fills the
 * method list. Choosing a method fills in the service fields, generates data-transfer definitions,
 * rebuilds the available parameter types and the input and output parameters, and then shows the
 * parameter editor region. Save raises a pre-save event, stores the generated data transfers the
 * parameters use, saves the model through a RefactorableModelSaveHelper and reloads it. A
 * ChangeMonitor watches the bound properties, and timestamps from two services decide whether a
 * clean editor reloads when it is navigated to again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Prism.Commands;

namespace Renravel.UI.View.ServiceProcess
{
    using UI.View.ServiceProcess.GrpcParameterListEditor;

    /// <summary>
    /// Implements both the editor interface and IModelEditorComponentSource; the explicit IsSaving
    /// and CheckOut members below only forward to the base class.
    /// </summary>
    public class GrpcServiceProcessEditorViewModel : EditorViewModelBase, IGrpcServiceProcessEditorViewModel, IModelEditorComponentSource<IGrpcServiceProcessDefinition>
    {
        #region Event Handlers
        /// <summary>
        /// Raised synchronously inside Save, before generated data transfers and the model are
        /// saved, and only when at least one handler is attached.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;
        #endregion

        #region Properties And Indexers
        public override string Title
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.Name; }
        }
        public override IEditableComponent EditableComponent
        {
            [DebuggerStepThrough]
            get { return ModelDefinition; }
        }

        /// <summary>
        /// Built lazily on first read and cached in _OperatingContext. Later reads return the
        /// cached wrapper even after ModelDefinition is replaced.
        /// </summary>
        public override IOperatingContext OperatingContext
        {
            [DebuggerStepThrough]
            get
            {
                if (_OperatingContext == null)
                {
                    IOperatingContext operatingContext = base.OperatingContext;

                    // An implementation-project context is swapped for a library context when the
                    // model belongs to a library other than the project's implementation library.
                    // For example, a process that lives in a referenced library is resolved in a
                    // LibraryProjectContext.
                    if (operatingContext is ImplementationProjectContext && ModelDefinition != null && ModelDefinition.LibraryDefinition != null && !Equals(ProjectDefinition.ImplementationLibrary, ModelDefinition.LibraryDefinition))
                    {
                        operatingContext = new LibraryProjectContext(ProjectDefinition);
                    }

                    // Whichever base context was chosen is wrapped, so every caller of
                    // OperatingContext gets a ServiceProcessEditorOperatingContext.
                    _OperatingContext = new ServiceProcessEditorOperatingContext(operatingContext);
                }

                return _OperatingContext;
            }
        }

        public IGrpcServiceProcessDefinition ModelDefinition
        {
            [DebuggerStepThrough]
            get { return _ModelDefinition; }

            [DebuggerStepThrough]
            private set
            {
                // Changing notifications for every property that reads through ModelDefinition are
                // raised before the equality check, so they fire even when the same instance is
                // assigned. Changed notifications fire only after an actual swap.
                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(OperatingContext));

                OnPropertyChanging(nameof(Name));
                OnPropertyChanging(nameof(ServiceName));
                OnPropertyChanging(nameof(GrpcServiceName));
                OnPropertyChanging(nameof(ServiceNamespace));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(Method));
                OnPropertyChanging(nameof(SelectedServiceAddress));
                OnPropertyChanging(nameof(DefaultAddress));
                OnPropertyChanging(nameof(Description));
                OnPropertyChanging(nameof(ServiceReference));
                OnPropertyChanging(nameof(IsRenravelWebService));

                OnPropertyChanging(nameof(ModelDefinition));
                // Compares by reference, so assigning a fresh clone with identical content still
                // counts as a change and raises all the Changed notifications.
                if (ReferenceEquals(_ModelDefinition, value)) { return; }

                _ModelDefinition = value;

                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(OperatingContext));

                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(ServiceName));
                OnPropertyChanged(nameof(GrpcServiceName));
                OnPropertyChanged(nameof(ServiceNamespace));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(Method));
                OnPropertyChanged(nameof(SelectedServiceAddress));
                OnPropertyChanged(nameof(DefaultAddress));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ServiceReference));
                OnPropertyChanged(nameof(IsRenravelWebService));

                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            [DebuggerStepThrough]
            get { return _ModelDefinitionsWithPendingChanges; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(ModelDefinitionsWithPendingChanges));
                // As in most setters here, Changing is raised before the Equals check, so a
                // Changing can occur without a matching Changed.
                if (Equals(ModelDefinitionsWithPendingChanges, value)) { return; }

                _ModelDefinitionsWithPendingChanges = value;
                OnPropertyChanged(nameof(ModelDefinitionsWithPendingChanges));
            }
        }

        public IEntityDataItem SelectedProperty
        {
            [DebuggerStepThrough]
            get { return _SelectedProperty; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_SelectedProperty, value)) { return; }

                OnPropertyChanging(nameof(SelectedProperty));
                _SelectedProperty = value;
                OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        public bool ShowExpandedTab
        {
            [DebuggerStepThrough]
            get { return _ShowExpandedTab; }

            [DebuggerStepThrough]
            set
            {
                if (_ShowExpandedTab == value) { return; }

                OnPropertyChanging(nameof(ShowExpandedTab));
                _ShowExpandedTab = value;
                OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }

        /// <summary>
        /// Name is part of both save checks, so changing it re-evaluates the Save command. The
        /// Method setter also writes it when it is empty.
        /// </summary>
        public string Name
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.Name; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(Name));
                if (string.Equals(Name, value)) { return; }

                ModelDefinition.Name = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Usually filled from the loaded service information by LoadMethodInformation. It is one
        /// of the properties the ChangeMonitor watches.
        /// </summary>
        public string ServiceName
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.ServiceName; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(ServiceName));
                if (string.Equals(ServiceName, value)) { return; }

                ModelDefinition.ServiceName = value;
                OnPropertyChanged(nameof(ServiceName));
            }
        }

        public string GrpcServiceName
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.GrpcServiceName; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(GrpcServiceName));
                if (string.Equals(GrpcServiceName, value)) { return; }

                ModelDefinition.GrpcServiceName = value;
                OnPropertyChanged(nameof(GrpcServiceName));
            }
        }

        public string ServiceNamespace
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.ServiceNamespace; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(ServiceNamespace));
                if (string.Equals(ServiceNamespace, value)) { return; }

                ModelDefinition.ServiceNamespace = value;
                OnPropertyChanged(nameof(ServiceNamespace));
            }
        }

        /// <summary>
        /// Read-only. It changes only when a different ModelDefinition is assigned, whose setter
        /// raises the notification.
        /// </summary>
        public string Namespace
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.Namespace.Name; }
        }

        /// <summary>
        /// Read from the static current project on every access rather than stored, so it always
        /// reflects whichever project is current.
        /// </summary>
        public IProjectDefinition ProjectDefinition
        {
            [DebuggerStepThrough]
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }

        /// <summary>
        /// Set from the library id in the navigation parameters each time InitializeModel runs.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            [DebuggerStepThrough]
            get { return _LibraryDefinition; }

            [DebuggerStepThrough]
            private set
            {
                if (Equals(_LibraryDefinition, value)) { return; }

                OnPropertyChanging(nameof(LibraryDefinition));
                _LibraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        /// <summary>
        /// Filled by PopulateMethodCombo with distinct, sorted method names from every loaded
        /// service.
        /// </summary>
        public ObservableCollection<string> Methods
        {
            get { return _Methods; }
        }

        /// <summary>
        /// Selecting a method looks up its GrpcMethod, and assigning that GrpcMethod rebuilds every
        /// parameter through LoadMethodInformation. When the process has no name yet, it takes the
        /// method name, so picking GetOrder on an unnamed process names it GetOrder.
        /// </summary>
        public string Method
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.Method; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(Method));
                if (string.Equals(Method, value)) { return; }

                ModelDefinition.Method = value;
                // Must follow the write to ModelDefinition.Method, because
                // DetermineSelectedMethodInformation reads the model's Method rather than the
                // incoming value.
                SelectedMethodInformation = DetermineSelectedMethodInformation();

                if (string.IsNullOrEmpty(Name))
                {
                    Name = value;
                }

                OnPropertyChanged(nameof(Method));
            }
        }

        /// <summary>
        /// True for a newly created process and after EnableProcessEdit. False after loading a
        /// stored process and after Save.
        /// </summary>
        public bool IsEditMode
        {
            [DebuggerStepThrough]
            get { return _IsEditMode; }

            [DebuggerStepThrough]
            private set
            {
                if (_IsEditMode == value) { return; }

                OnPropertyChanging(nameof(IsEditMode));
                _IsEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        /// <summary>
        /// Backed by _GrpcTracker. The tracker is created by ConfigureGrpcTracker, which the
        /// constructor registers together with DetachGrpcTracker.
        /// </summary>
        public ChangeMonitor ChangeMonitor
        {
            [DebuggerStepThrough]
            get { return _GrpcTracker; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_GrpcTracker, value)) { return; }

                OnPropertyChanging(nameof(ChangeMonitor));
                _GrpcTracker = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        public DelegateCommand ShowNewDataTransfersCommand
        {
            [DebuggerStepThrough]
            get { return _ShowNewDataTransfersCommand; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_ShowNewDataTransfersCommand, value)) { return; }

                OnPropertyChanging(nameof(ShowNewDataTransfersCommand));
                _ShowNewDataTransfersCommand = value;
                OnPropertyChanged(nameof(ShowNewDataTransfersCommand));
            }
        }

        public DelegateCommand ShowDataTransfersErrorsCommand
        {
            [DebuggerStepThrough]
            get { return _ShowDataTransfersErrorsCommand; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_ShowDataTransfersErrorsCommand, value)) { return; }

                OnPropertyChanging(nameof(ShowDataTransfersErrorsCommand));
                _ShowDataTransfersErrorsCommand = value;
                OnPropertyChanged(nameof(ShowDataTransfersErrorsCommand));
            }
        }

        public DelegateCommand EnableProcessEditCommand
        {
            [DebuggerStepThrough]
            get { return _EnableProcessEditCommand; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_EnableProcessEditCommand, value)) { return; }

                OnPropertyChanging(nameof(EnableProcessEditCommand));
                _EnableProcessEditCommand = value;
                OnPropertyChanged(nameof(EnableProcessEditCommand));
            }
        }

        public DelegateCommand NavigateToOwnerModelCommand
        {
            [DebuggerStepThrough]
            get { return _NavigateToOwnerModelCommand; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_NavigateToOwnerModelCommand, value)) { return; }

                OnPropertyChanging(nameof(NavigateToOwnerModelCommand));
                _NavigateToOwnerModelCommand = value;
                OnPropertyChanged(nameof(NavigateToOwnerModelCommand));
            }
        }

        /// <summary>
        /// The same instance is handed to each parameter list editor, and the field is readonly, so
        /// RefreshAvailableTypes clears and refills it in place.
        /// </summary>
        public ObservableCollection<ParameterTypeItem> AvailableTypes
        {
            [DebuggerStepThrough]
            get { return _AvailableTypes; }
        }

        /// <summary>
        /// Unlike most setters here, the comparison reads the property itself before assigning the
        /// backing field.
        /// </summary>
        public ObservableCollection<IServiceAddress> AvailableServiceAddresses
        {
            [DebuggerStepThrough]
            get { return _AvailableServiceAddresses; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(AvailableServiceAddresses));
                if (Equals(AvailableServiceAddresses, value)) { return; }

                _AvailableServiceAddresses = value;
                OnPropertyChanged(nameof(AvailableServiceAddresses));
            }
        }

        /// <summary>
        /// Reads and writes go through the model's ServiceAddressProcessReference rather than a
        /// field of this class.
        /// </summary>
        public IServiceAddress SelectedServiceAddress
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.ServiceAddressProcessReference.ServiceAddress; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(SelectedServiceAddress));
                if (Equals(SelectedServiceAddress, value)) { return; }

                ModelDefinition.ServiceAddressProcessReference.ServiceAddress = value;

                // A null address is stored without starting a load. A non-null one starts the
                // background retrieval of service information and re-evaluates Save, which
                // requires an address.
                if (value != null)
                {
                    LoadGrpcServiceInformation();
                    SaveCommand.RaiseCanExecuteChanged();
                }

                OnPropertyChanged(nameof(SelectedServiceAddress));
            }
        }

        public string DefaultAddress
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.DefaultAddress; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(DefaultAddress));
                if (string.Equals(DefaultAddress, value)) { return; }

                ModelDefinition.DefaultAddress = value;
                OnPropertyChanged(nameof(DefaultAddress));
            }
        }

        /// <summary>
        /// Filled by UpdateDataTransferDeclarations. It always ends with one InvalidTypeDefinition
        /// entry, which serves as the last-resort type match.
        /// </summary>
        public IList<ITypeDefinition> DeclaredDataTypes
        {
            [DebuggerStepThrough]
            get { return _DeclaredDataTypes; }
        }

        /// <summary>
        /// After notifying, it rebuilds the method list. PopulateMethodCombo writes back the same
        /// Method, so the Method setter returns early and SelectedMethodInformation is not
        /// recomputed here. EnableProcessEdit does that step itself afterwards.
        /// </summary>
        public GrpcServiceInformation GrpcServiceInformation
        {
            [DebuggerStepThrough]
            get { return _GrpcServiceInformation; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_GrpcServiceInformation, value)) { return; }

                OnPropertyChanging(nameof(GrpcServiceInformation));
                _GrpcServiceInformation = value;
                OnPropertyChanged(nameof(GrpcServiceInformation));
                PopulateMethodCombo();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Assigning a method that Equals reports as different starts LoadMethodInformation, which
        /// discards and rebuilds all input and output parameters.
        /// </summary>
        public GrpcMethod SelectedMethodInformation
        {
            [DebuggerStepThrough]
            get { return _SelectedMethodInformation; }

            [DebuggerStepThrough]
            set
            {
                if (Equals(_SelectedMethodInformation, value)) { return; }

                OnPropertyChanging(nameof(SelectedMethodInformation));
                _SelectedMethodInformation = value;
                OnPropertyChanged(nameof(SelectedMethodInformation));
                LoadMethodInformation();
            }
        }

        /// <summary>
        /// Computed rather than stored. It is true only when a generation result has errors, and
        /// warnings alone do not count. Its change notification is raised manually wherever
        /// _LastDataTransferGenerationResult is replaced.
        /// </summary>
        public bool IsDataTransferGenerationError
        {
            [DebuggerStepThrough]
            get { return _LastDataTransferGenerationResult != null && _LastDataTransferGenerationResult.Errors.IsNotEmpty(); }
        }

        public string Description
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.Description; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(Description));
                if (string.Equals(Description, value)) { return; }

                ModelDefinition.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// The getter returns null when the stored reference is not a gRPC service reference.
        /// </summary>
        public IGrpcServiceReferenceDefinition ServiceReference
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.ServiceReference as IGrpcServiceReferenceDefinition; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(ServiceReference));
                if (Equals(ServiceReference, value)) { return; }

                ModelDefinition.ServiceReference = value;
                // Runs after the model holds the new reference, because
                // LoadAvailableServiceAddresses reads the addresses through ServiceReference.
                LoadAvailableServiceAddresses();
                OnPropertyChanged(nameof(ServiceReference));
            }
        }

        /// <summary>
        /// Decides whether currency and file type names are translated in
        /// FindParameterItemForReferenceType, and it is passed to the inner type name lookups.
        /// </summary>
        public bool IsRenravelWebService
        {
            [DebuggerStepThrough]
            get { return ModelDefinition.IsRenravelWebService; }

            [DebuggerStepThrough]
            set
            {
                OnPropertyChanging(nameof(IsRenravelWebService));
                if (IsRenravelWebService == value) { return; }

                ModelDefinition.IsRenravelWebService = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsRenravelWebService));
            }
        }

        bool IModelEditorComponentSource<IGrpcServiceProcessDefinition>.IsSaving
        {
            [DebuggerStepThrough]
            get { return base.IsSaving; }

            [DebuggerStepThrough]
            set { base.IsSaving = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The cleanup pairs are registered in order. The tracker must exist before
        /// MonitorProperties is called on ChangeMonitor, and the change handler is attached to that
        /// same tracker.
        /// </summary>
        [DebuggerStepThrough]
        public GrpcServiceProcessEditorViewModel(IGrpcServiceProcessEditorView view) : base(view)
        {
            _Methods = new ObservableCollection<string>();
            _DeclaredDataTypes = new List<ITypeDefinition>();
            _AvailableTypes = new ObservableCollection<ParameterTypeItem>();
            // Assigned through the property, so unlike the three readonly collections above it
            // raises change notifications.
            AvailableServiceAddresses = new ObservableCollection<IServiceAddress>();

            AutoCleanupAction(ConfigureGrpcTracker, DetachGrpcTracker);
            // Only these seven properties are watched. Method, ServiceReference and
            // IsRenravelWebService are not in the list.
            ChangeMonitor.MonitorProperties(this,
                model => model.Name,
                model => model.ServiceName,
                model => model.GrpcServiceName,
                model => model.ServiceNamespace,
                model => model.SelectedServiceAddress,
                model => model.Description,
                model => model.DefaultAddress);
            AutoCleanupAction(RegisterChangeDetectedHandler, UnregisterChangeDetectedHandler);
        }
        #endregion

        #region Methods/Functions
        /// <summary>
        /// Reloads the stored definition, assigns a clone of it, and records the current timestamp
        /// so the next InitializeModel does not refresh again for the same changes.
        /// </summary>
        [DebuggerStepThrough]
        public void RefreshModel()
        {
            _PersistedModelDefinition = GrpcServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);
            SetModelDetails(_PersistedModelDefinition);
            RecordChangeTimestamp();
        }

        /// <summary>
        /// The first navigation loads or creates the model. Later navigations reload only when
        /// either service reports a newer timestamp, the editor has no unsaved edits and the
        /// process has been saved before. For example, with a stored timestamp of 100, a
        /// data-transfer timestamp of 105 and a process timestamp of 90, the maximum is 105, so a
        /// clean editor reloads.
        /// </summary>
        [DebuggerStepThrough]
        public override void InitializeModel(Prism.Regions.NavigationContext navigationContext)
        {
            var parameters = new GrpcServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            LibraryDefinition = LibraryDefinitionService.Current.FindById(parameters.LibraryId);

            if (ModelDefinition == null)
            {
                LoadFromNavigationParameters(parameters);
            }
            else if (_LastChangeTimestamp < DetermineLatestChangeTimestamp() && IsDirty == false && HasNeverBeenSaved == false)
            {
                // Pause and Resume bracket the reload, so the property writes made by TryRefresh
                // happen while the monitor is paused.
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }

            // Recorded on every path, including first load and no refresh, so later navigations
            // compare against the latest known timestamp.
            RecordChangeTimestamp();
        }

        [DebuggerStepThrough]
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <summary>
        /// With ignoreDirty set, only the lock and the non-empty Name and Method are checked. Both
        /// IsDirty and the selected address requirement are skipped.
        /// </summary>
        [DebuggerStepThrough]
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            if (ignoreDirty)
            {
                return IsLocked == false &&
                    Name.IsNotEmpty() &&
                    Method.IsNotEmpty();
            }

            return CanExecuteSaveCommand();
        }

        /// <summary>
        /// Order matters. The pre-save event runs first, then the generated data transfers the
        /// parameters use are stored, and only then is the model saved. The helper's callback saves
        /// the component and reloads the model with the monitor paused.
        /// </summary>
        [DebuggerStepThrough]
        public void Save()
        {
            using (WaitCursor.StartWait())
            {
                IsSaving = true;

                if (OnPreSaveEventHandler != null)
                {
                    OnPreSaveEventHandler(this, EventArgs.Empty);
                }

                SaveGeneratedDataTransfers();

                var saveHelper = new RefactorableModelSaveHelper(OperatingContext);
                saveHelper.Save(ModelDefinition, e =>
                {
                    SaveComponent(e);
                    ChangeMonitor.Pause();
                    RefreshModel();
                    ChangeMonitor.Resume();
                });

                // Reset after the helper returns. Edit mode ends once saving is done, whether the
                // process was new or an existing one opened for editing.
                IsSaving = false;
                IsEditMode = false;
            }
        }

        [DebuggerStepThrough]
        void IModelEditorComponentSource<IGrpcServiceProcessDefinition>.CheckOut()
        {
            base.CheckOut();
        }
        #endregion

        #region Privates/Internals
        /// <summary>
        /// The two data-transfer commands depend on _LastDataTransferGenerationResult, so their
        /// can-execute state is refreshed by hand wherever that result changes.
        /// </summary>
        [DebuggerStepThrough]
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            NavigateToOwnerModelCommand = new DelegateCommand(NavigateToReference);
            EnableProcessEditCommand = new DelegateCommand(EnableProcessEdit);
            ShowNewDataTransfersCommand = new DelegateCommand(ShowNewDataTransfers, CanShowNewDataTransfers);
            ShowDataTransfersErrorsCommand = new DelegateCommand(ShowDataTransfersErrors, CanShowDataTransfersErrors);
        }

        /// <summary>
        /// Returns false and keeps the current model when the process no longer exists in the
        /// store. Otherwise it replaces the model with a clone of the stored copy.
        /// </summary>
        [DebuggerStepThrough]
        protected override bool TryRefresh()
        {
            _PersistedModelDefinition = GrpcServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);

            if (_PersistedModelDefinition == null) { return false; }

            SetModelDetails(_PersistedModelDefinition);
            return true;
        }

        /// <summary>
        /// Merges the source into the current model within this editor's operating context, then
        /// rebuilds the declared types, available types and nested parameter editors.
        /// </summary>
        [DebuggerStepThrough]
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            RefreshDependentProperties();
        }

        /// <summary>
        /// Requires all five conditions. A model that is dirty but has no selected service address
        /// cannot be saved.
        /// </summary>
        [DebuggerStepThrough]
        protected override bool CanExecuteSaveCommand()
        {
            return IsDirty &&
                IsLocked == false &&
                Name.IsNotEmpty() &&
                Method.IsNotEmpty() &&
                SelectedServiceAddress != null;
        }

        /// <summary>
        /// A duplicate name shows a warning and stops the save, so nothing, including generated
        /// data transfers, is written.
        /// </summary>
        [DebuggerStepThrough]
        protected override void ExecuteSaveCommand()
        {
            if (IsValidForSave())
            {
                Save();
            }
        }

        /// <summary>
        /// The existing editor is reused only when its model id matches the service process id in
        /// the navigation parameters.
        /// </summary>
        [DebuggerStepThrough]
        protected override bool IsNavigationTarget(Prism.Regions.NavigationContext navigationContext)
        {
            var parameters = new GrpcServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            return ModelDefinition.Id == parameters.ServiceProcessId;
        }

        [DebuggerStepThrough]
        private void ConfigureGrpcTracker()
        {
            ChangeMonitor = new ChangeMonitor(this);
        }

        [DebuggerStepThrough]
        private void DetachGrpcTracker()
        {
            ChangeMonitor.StopMonitoring();
        }

        [DebuggerStepThrough]
        private void RegisterChangeDetectedHandler()
        {
            ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent;
        }

        [DebuggerStepThrough]
        private void UnregisterChangeDetectedHandler()
        {
            ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
        }

        /// <summary>
        /// Writes the backing field directly and skips the notifications raised by the
        /// ModelDefinition setter. It is used only while loading from navigation parameters.
        /// </summary>
        [DebuggerStepThrough]
        private void SetModelDefinition(IGrpcServiceProcessDefinition modelDefinition)
        {
            _ModelDefinition = modelDefinition;
        }

        /// <summary>
        /// The current selection is remembered before the list is refilled and then assigned back.
        /// When the address is unchanged, the setter's Equals check returns before any reload.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadAvailableServiceAddresses()
        {
            var selectedService = SelectedServiceAddress;
            AvailableServiceAddresses.Clear();
            AvailableServiceAddresses.AddRange(ServiceReference.ServiceAddresses);
            SelectedServiceAddress = selectedService;
        }

        [DebuggerStepThrough]
        private bool IsValidForSave()
        {
            if (GrpcServiceProcessDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Duplicate name.", "Review and update the duplicate name.");
                return false;
            }

            return true;
        }

        [DebuggerStepThrough]
        private void RecordChangeTimestamp()
        {
            _LastChangeTimestamp = DetermineLatestChangeTimestamp();
        }

        /// <summary>
        /// Takes the larger of the two services' timestamps, so an update to either process
        /// definitions or data-transfer definitions counts as newer.
        /// </summary>
        [DebuggerStepThrough]
        private long DetermineLatestChangeTimestamp()
        {
            return System.Math.Max(GrpcServiceProcessDefinitionService.Current.LastUpdateTimestamp, DataTransferDefinitionService.Current.LastUpdateTimestamp);
        }

        /// <summary>
        /// The editor works on what Clone returns, assigned through the ModelDefinition setter so
        /// bound properties are notified. A result that is not an IGrpcServiceProcessDefinition
        /// becomes null through the as cast.
        /// </summary>
        [DebuggerStepThrough]
        private void SetModelDetails(IGrpcServiceProcessDefinition modelDefinition)
        {
            ModelDefinition = modelDefinition.Clone() as IGrpcServiceProcessDefinition;
            RefreshDependentProperties();
        }

        /// <summary>
        /// Shows the parameter list editor in the service parameter region and configures it
        /// through the callback below.
        /// </summary>
        [DebuggerStepThrough]
        private void PerformServicePropertiesSelection()
        {
            NavigationService.Current.NavigateTo<IGrpcParameterListEditorViewModel>(RegionManager, RegionNames.ServiceParameterRegion, ConfigureServiceProcessParameterPresenter);
        }

        /// <summary>
        /// The source editor and the shared type list are set before Refresh, because Refresh reads
        /// the model's parameters against those types.
        /// </summary>
        [DebuggerStepThrough]
        private void ConfigureServiceProcessParameterPresenter(IGrpcParameterListEditorViewModel parameterEditor)
        {
            parameterEditor.SourceEditor = this;
            parameterEditor.AvailableTypes = AvailableTypes;
            parameterEditor.Refresh(ModelDefinition);
        }

        /// <summary>
        /// Order matters. IsRenravelWebService is set before type lookups that read it, and data
        /// transfers are generated before RefreshAvailableTypes adds them to the types. Types are
        /// refreshed before the parameters that look them up are rebuilt.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadMethodInformation()
        {
            using (WaitCursor.StartWait())
            {
                // These writes go through the public setters, and four of the properties they set
                // are watched by the ChangeMonitor. With no service or method loaded, they write
                // null.
                ServiceName = GrpcServiceInformation?.Name;
                GrpcServiceName = SelectedMethodInformation?.GrpcServiceName;
                ServiceNamespace = GrpcServiceInformation?.ServiceNamespace;
                DefaultAddress = SelectedMethodInformation?.DefaultAddress;
                IsRenravelWebService = DetermineIsRenravelWebService();
                GenerateDataTransferDefinitions();
                RefreshAvailableTypes();
                // Both collections are emptied first, so reselecting a method never keeps
                // parameters from the previous one.
                ModelDefinition.InputParameters.RemoveAll();
                ModelDefinition.OutputParameters.RemoveAll();
                LoadServiceInputParameters();
                LoadServiceOutputParameters();
                PerformServicePropertiesSelection();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Builds one parameter per input member that the service reports for the selected method.
        /// Without a method or an input message, the collection is left empty.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadServiceInputParameters()
        {
            if (SelectedMethodInformation != null && SelectedMethodInformation.Input != null)
            {
                IList<GrpcProperty> grpcDataMembers = GrpcServiceProcessDefinitionService.Current.DetermineInputs(SelectedMethodInformation, GrpcServiceInformation);
                AddServiceParameterInformation(grpcDataMembers, ModelDefinition.InputParameters);
            }
            else
            {
                ModelDefinition.InputParameters.RemoveAll();
            }
        }

        /// <summary>
        /// Same as the input side, except that one extra Validations parameter is always appended
        /// afterwards, even when the method has no output.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadServiceOutputParameters()
        {
            if (SelectedMethodInformation != null && SelectedMethodInformation.Output != null)
            {
                IList<GrpcProperty> grpcDataMembers = GrpcServiceProcessDefinitionService.Current.DetermineOutputs(SelectedMethodInformation, GrpcServiceInformation);
                AddServiceParameterInformation(grpcDataMembers, ModelDefinition.OutputParameters);
            }
            else
            {
                ModelDefinition.OutputParameters.RemoveAll();
            }

            var validationResultsParameterType = FindParameterItemForReferenceType("ValidationResult");
            // Typed by the item found for ValidationResult, with the data type sanitized as a list
            // and not nullable, and marked Public.
            ModelDefinition.OutputParameters.Add(new GrpcServiceProcessParameter(ModelDefinition, "Validations") { ParameterTypeItem = validationResultsParameterType, DataType = validationResultsParameterType.DetermineSanitizedDataType(true, false), Classification = VariableClassificationType.Public });
        }

        /// <summary>
        /// Each member becomes one parameter, added in the order the service returned them.
        /// </summary>
        [DebuggerStepThrough]
        private void AddServiceParameterInformation(IList<GrpcProperty> grpcDataMembers, GrpcServiceProcessParameterCollection parameterCollection)
        {
            if (grpcDataMembers.IsNotEmpty())
            {
                foreach (var dataMember in grpcDataMembers)
                {
                    var newParameter = ObtainServiceParameterInformation(dataMember);
                    parameterCollection.Add(newParameter);
                }
            }
        }

        /// <summary>
        /// The parameter is named after the member's variable name and keeps the member's name as
        /// its contract name. For list members, the contract type is the inner type name and the
        /// data type is marked as a list.
        /// </summary>
        [DebuggerStepThrough]
        private GrpcServiceProcessParameter ObtainServiceParameterInformation(GrpcProperty grpcDataMember)
        {
            var isNullType = GrpcServiceProcessDefinitionService.Current.IsNullableProperty(grpcDataMember);
            var isList = GrpcServiceProcessDefinitionService.Current.IsListProperty(grpcDataMember, GrpcServiceInformation);
            var parameterType = FindParameterItemForReferenceType(grpcDataMember.Type);

            return new GrpcServiceProcessParameter(ModelDefinition, grpcDataMember.VariableName)
            {
                ContractName = grpcDataMember.Name,
                ContractType = isList ? GrpcServiceProcessDefinitionService.Current.FindInnerPropertyTypeName(grpcDataMember.Type, GrpcServiceInformation, ModelDefinition.IsRenravelWebService) : grpcDataMember.Type,
                ParameterTypeItem = parameterType,
                DataType = parameterType.DetermineSanitizedDataType(isList, isNullType)
            };
        }

        /// <summary>
        /// Maps a contract type name to a ParameterTypeItem. First it resolves an inner type name,
        /// then it translates common primitive names, compared case-insensitively, then it searches
        /// the available types. For example, Int becomes Integer and is matched by data type name,
        /// while an unknown name keeps its original casing.
        /// </summary>
        [DebuggerStepThrough]
        private ParameterTypeItem FindParameterItemForReferenceType(string parameterType)
        {
            // An empty inner type name leaves the name as it was passed in.
            var newParameterType = GrpcServiceProcessDefinitionService.Current.FindInnerPropertyTypeName(parameterType, GrpcServiceInformation, ModelDefinition.IsRenravelWebService);
            if (newParameterType.IsNotEmpty()) { parameterType = newParameterType; }

            switch (parameterType.ToLower())
            {
                case "string":
                    parameterType = "Text";
                    break;
                case "int":
                case "long":
                    parameterType = "Integer";
                    break;
                case "decimal":
                case "double":
                case "float":
                    parameterType = "Decimal";
                    break;
                case "date":
                case "datetime":
                    parameterType = "Date";
                    break;
                case "bool":
                case "boolean":
                    parameterType = "YesNoQuestion";
                    break;

                // Currency and file names are translated only for a Renravel web service. For
                // other services they are looked up as written.
                case "currency":
                case "nullablecurrency":
                    if (ModelDefinition.IsRenravelWebService) { parameterType = "Currency"; }
                    break;

                case "gtcfile":
                    if (ModelDefinition.IsRenravelWebService) { parameterType = "ALDENORFile"; }
                    break;
            }

            // Precedence is a data transfer match, then a data type name match, then the
            // InvalidTypeDefinition entry. The result is null only when none of the three matches.
            return _AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTransfer(parameterType)) ??
                _AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTypeName(parameterType)) ??
                _AvailableTypes.FirstOrDefault(parameterItem => parameterItem.ParameterType is InvalidTypeDefinition);
        }

        /// <summary>
        /// Combines the declared types with any freshly generated data transfers and sorts them by
        /// display name. It then refills the shared collection in place.
        /// </summary>
        [DebuggerStepThrough]
        private void RefreshAvailableTypes()
        {
            var parameterTypes = new List<ParameterTypeItem>();
            parameterTypes.AddRange(DeclaredDataTypes.Select(dataType => new ParameterTypeItem(dataType, dataType.Name, dataType.DisplayName, dataType.Namespace)));

            if (_LastDataTransferGenerationResult != null && _LastDataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                foreach(var generatedDataTransfer in _LastDataTransferGenerationResult.GeneratedDataTransferMap.Keys)
                {
                    var parameterTypeItem = new ParameterTypeItem(generatedDataTransfer, generatedDataTransfer.Name, generatedDataTransfer.DisplayName, generatedDataTransfer.Namespace);
                    parameterTypes.Add(parameterTypeItem);
                }
            }

            AvailableTypes.Clear();
            AvailableTypes.AddRange(parameterTypes.OrderBy(availableType => availableType.DisplayName));
        }

        /// <summary>
        /// With no selected method, any previous result is discarded, which disables both
        /// data-transfer commands.
        /// </summary>
        [DebuggerStepThrough]
        private void GenerateDataTransferDefinitions()
        {
            if (SelectedMethodInformation != null)
            {
                _LastDataTransferGenerationResult = GrpcServiceProcessDefinitionService.Current.GenerateDataTransferDefinitions(SelectedMethodInformation, ServiceReference, GrpcServiceInformation, OperatingContext);
            }
            else
            {
                _LastDataTransferGenerationResult = null;
            }

            // Raised by hand because IsDataTransferGenerationError is computed from the result
            // field.
            OnPropertyChanged(nameof(IsDataTransferGenerationError));

            ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
            ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs only when there are generated transfers. It keeps just those the parameters
        /// reference, saves them in dependency order and enables version control tracking for each.
        /// A result holding only errors or warnings is left in place.
        /// </summary>
        [DebuggerStepThrough]
        private void SaveGeneratedDataTransfers()
        {
            if (_LastDataTransferGenerationResult != null && _LastDataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                // A set, so several parameters that share one type contribute it only once.
                var modelIds = new HashSet<IIdentifierProvider>();
                modelIds.AddRange(ModelDefinition.InputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));
                modelIds.AddRange(ModelDefinition.OutputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));

                var saveDataTransfers = GrpcServiceProcessDefinitionService.Current.ExtractGeneratedDataTransferDefinitionsInDependencyOrder(modelIds, _LastDataTransferGenerationResult);

                if (saveDataTransfers.IsNotEmpty())
                {
                    DataTransferDefinitionService.Current.SaveAll(saveDataTransfers, OperatingContext);
                    foreach (var generatedModelDefinition in saveDataTransfers)
                    {
                        EnableVersionControlTracking(generatedModelDefinition);
                    }
                }

                // Cleared after saving so the same generated transfers are not offered or saved
                // again.
                _LastDataTransferGenerationResult = null;
                ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
                ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();

                OnPropertyChanged(nameof(IsDataTransferGenerationError));
            }
        }

        /// <summary>
        /// Filters the declarable types and then appends an InvalidTypeDefinition. That entry is
        /// the final fallback in FindParameterItemForReferenceType.
        /// </summary>
        [DebuggerStepThrough]
        private void UpdateDataTransferDeclarations()
        {
            var parameterTypeDefinitions = TypeDefinitionService.Current.RetrieveDeclarableDataTypes(OperatingContext).Where(typeDefinition => CanDeclareInDataTransfer(typeDefinition)).ToList();
            parameterTypeDefinitions.Add(new InvalidTypeDefinition());

            DeclaredDataTypes.Clear();
            DeclaredDataTypes.AddRange(parameterTypeDefinitions);
        }

        /// <summary>
        /// Test types and enumeration-indicator types are excluded. Data transfers are kept only
        /// when they came from this process's own service reference, and every other kind of type
        /// is allowed.
        /// </summary>
        [DebuggerStepThrough]
        private bool CanDeclareInDataTransfer(ITypeDefinition typeDefinition)
        {
            if (typeDefinition is TestTypeDefinition || typeDefinition is EnumerationIndicatorTypeDefinition) { return false; }

            var dataTransfer = typeDefinition.ModelDefinition as IDataTransferDefinition;
            return dataTransfer == null || Equals(dataTransfer.Originator, ModelDefinition.ServiceReference);
        }

        /// <summary>
        /// A stored process opens read-only, gets its types and shows its parameter editor. An
        /// unknown id creates a new process in edit mode under the library's namespace, marked
        /// dirty and never saved.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadFromNavigationParameters(GrpcServiceProcessEditorNavigationParameters parameters)
        {
            var serviceProcessId = parameters.ServiceProcessId;
            _PersistedModelDefinition = GrpcServiceProcessDefinitionService.Current.FindById(serviceProcessId);
            if (_PersistedModelDefinition != null)
            {
                IsEditMode = false;
                SetModelDefinition(_PersistedModelDefinition.Clone() as IGrpcServiceProcessDefinition);
                UpdateDataTransferDeclarations();
                RefreshAvailableTypes();
                PerformServicePropertiesSelection();
                return;
            }

            var library = LibraryDefinitionService.Current.FindById(parameters.LibraryId);
            var serviceReference = GrpcServiceReferenceDefinitionService.Current.FindById(parameters.ServiceReferenceId);

            IsEditMode = true;
            var modelDefinition = new GrpcServiceProcessDefinition(serviceProcessId, library.LibraryDco);
            modelDefinition.Namespace = new NamespaceInfo(library, ModelType.GrpcServiceProcess);

            // Must come before the ServiceReference assignment, which writes into ModelDefinition
            // and then loads the addresses.
            SetModelDefinition(modelDefinition);
            ServiceReference = serviceReference;
            UpdateDataTransferDeclarations();
            IsDirty = true;
            HasNeverBeenSaved = true;
        }

        [DebuggerStepThrough]
        private void RefreshDependentProperties()
        {
            UpdateDataTransferDeclarations();
            RefreshAvailableTypes();
            RefreshNestedModelInfo();
        }

        /// <summary>
        /// Updates every parameter editor already in the region. With no editors present, nothing
        /// happens.
        /// </summary>
        [DebuggerStepThrough]
        private void RefreshNestedModelInfo()
        {
            var parameterContentPresenterName = RegionNames.ServiceParameterRegion;
            var parameterEditors = base.RegionManager.Regions[parameterContentPresenterName].Views.OfType<IGrpcParameterListEditorViewModel>();

            foreach (var parameterProvider in parameterEditors)
            {
                parameterProvider.AvailableTypes = AvailableTypes;
                parameterProvider.Refresh(ModelDefinition);
            }
        }

        /// <summary>
        /// The background task runs RetrieveServiceContent, and both the completion callback and
        /// the exception-taking callback end the wait cursor. The catch ends it only when
        /// scheduling itself throws, and then rethrows.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadGrpcServiceInformation()
        {
            try
            {
                WaitCursor.StartWait();
                BackgroundTaskUtil.ExecuteAsync(RetrieveServiceContent, CheckForCompileErrors, OnServiceRetrievalFailed);
            }
            catch (Exception)
            {
                WaitCursor.EndWait();
                throw;
            }
        }

        /// <summary>
        /// Resets the busy state without showing the exception.
        /// </summary>
        [DebuggerStepThrough]
        private void OnServiceRetrievalFailed(Exception exception)
        {
            WaitCursor.EndWait();
            IsInitializing = false;
        }

        /// <summary>
        /// Runs as the background work. With no stored proto content, it warns and returns without
        /// touching GrpcServiceInformation. Otherwise the result is applied on the dispatcher with
        /// IsInitializing set first, and HandleServiceRetrievalCompleted clears it later.
        /// </summary>
        [DebuggerStepThrough]
        private void RetrieveServiceContent()
        {
            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "proto document not found", "Please refresh the service URL in the reference tab");
                return;
            }

            var grpcServiceInformation = DetermineGrpcServiceInformation(false);
            Dispatcher.ExecAction(() =>
            {
                IsInitializing = true;
                GrpcServiceInformation = grpcServiceInformation;
            });
        }

        /// <summary>
        /// Removes from every service the methods that other processes on the same reference
        /// already use, keeping this process's own method. For example, if another process uses
        /// GetOrder and this one uses ListOrders, GetOrder is removed and ListOrders stays.
        /// </summary>
        [DebuggerStepThrough]
        private GrpcServiceInformation DetermineGrpcServiceInformation(bool retrieveLatest)
        {
            var grpcServiceInformation = GrpcServiceReferenceDefinitionService.Current.RetrieveGrpcServiceInformation(ServiceReference, SelectedServiceAddress.Id, SelectedServiceAddress.Content, retrieveLatest);

            // Compares by method name, so a process on the same reference with this process's
            // method name does not exclude it.
            var serviceMap = GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(model => Equals(model.ServiceReference, ServiceReference) && model.Method != Method).Select(model => model.Method).ToList();

            foreach (var service in grpcServiceInformation.Services)
            {
                service.Methods.RemoveAll(method => serviceMap.Contains(method.Name));
            }

            return grpcServiceInformation;
        }

        /// <summary>
        /// Only moves the completion handling onto the dispatcher.
        /// </summary>
        [DebuggerStepThrough]
        private void CheckForCompileErrors()
        {
            Dispatcher.ExecAction(HandleServiceRetrievalCompleted);
        }

        [DebuggerStepThrough]
        private void HandleServiceRetrievalCompleted()
        {
            WaitCursor.EndWait();
            IsInitializing = false;
        }

        /// <summary>
        /// Names shared by several services appear once. The previous Method is written back so the
        /// selection survives the refill, and with no service information the list stays empty.
        /// </summary>
        [DebuggerStepThrough]
        private void PopulateMethodCombo()
        {
            var selectedMethod = Method;
            Methods.Clear();
            if (GrpcServiceInformation != null)
            {
                var methodList = GrpcServiceInformation.Services.SelectMany(grpcService => grpcService.Methods.Select(method => method.Name)).Distinct().OrderBy(methodName => methodName);
                Methods.AddRange(methodList);
            }
            Method = selectedMethod;
        }

        /// <summary>
        /// False unless both service information and a selected method are loaded.
        /// </summary>
        [DebuggerStepThrough]
        private bool DetermineIsRenravelWebService()
        {
            return GrpcServiceInformation != null && SelectedMethodInformation != null && GrpcServiceProcessDefinitionService.Current.IsRenravelWebService(GrpcServiceInformation, SelectedMethodInformation);
        }

        /// <summary>
        /// Searches services in order, so when two services declare the same method name, the first
        /// service's method is returned.
        /// </summary>
        [DebuggerStepThrough]
        private GrpcMethod DetermineSelectedMethodInformation()
        {
            // This returns null when no service information is loaded. It also returns null when
            // no service contains the method name.
            return GrpcServiceInformation?.Services.SelectMany(grpcService => grpcService.Methods).FirstOrDefault(method => method.Name == ModelDefinition.Method);
        }

        /// <summary>
        /// Fetches the latest service information synchronously under a wait cursor, unlike the
        /// background path. It then sets the selected method explicitly, which rebuilds the
        /// parameters when the method differs, and reloads the address list.
        /// </summary>
        [DebuggerStepThrough]
        private void EnableProcessEdit()
        {
            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "proto document not found", "Please refresh the service URL in the reference tab");
                return;
            }

            using (WaitCursor.StartWait())
            {
                GrpcServiceInformation = DetermineGrpcServiceInformation(true);
                SelectedMethodInformation = DetermineSelectedMethodInformation();
                IsEditMode = true;
                LoadAvailableServiceAddresses();
            }
        }

        [DebuggerStepThrough]
        private void NavigateToReference()
        {
            ModelNavigationService.Current.Navigate(ModelDefinition.ServiceReference, OperatingContext);
        }

        /// <summary>
        /// Enabled only while a generation result holds at least one generated data transfer.
        /// </summary>
        [DebuggerStepThrough]
        private bool CanShowNewDataTransfers()
        {
            return _LastDataTransferGenerationResult != null && _LastDataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty();
        }

        [DebuggerStepThrough]
        private void ShowNewDataTransfers()
        {
            if (_LastDataTransferGenerationResult != null && _LastDataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                var newParameterTypeNames = _LastDataTransferGenerationResult.GeneratedDataTransferMap.Keys.Select(dataTransfer => dataTransfer.Name).ToList();
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contracts were auto-generated", newParameterTypeNames, null);
            }
        }

        /// <summary>
        /// Enabled when the result has either errors or warnings, which is broader than
        /// IsDataTransferGenerationError.
        /// </summary>
        [DebuggerStepThrough]
        private bool CanShowDataTransfersErrors()
        {
            return _LastDataTransferGenerationResult != null && (_LastDataTransferGenerationResult.Errors.IsNotEmpty() || _LastDataTransferGenerationResult.Warnings.IsNotEmpty());
        }

        /// <summary>
        /// Errors are listed before warnings in one dialog.
        /// </summary>
        [DebuggerStepThrough]
        private void ShowDataTransfersErrors()
        {
            if (CanShowDataTransfersErrors())
            {
                var messages = new List<string>();
                if (_LastDataTransferGenerationResult.Errors.IsNotEmpty()) { messages.AddRange(_LastDataTransferGenerationResult.Errors); }
                if (_LastDataTransferGenerationResult.Warnings.IsNotEmpty()) { messages.AddRange(_LastDataTransferGenerationResult.Warnings); }

                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contract errors were detected", messages, null);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// The stored definition as last read from the service. The editor edits a clone of it.
        /// </summary>
        private IGrpcServiceProcessDefinition _PersistedModelDefinition;
        /// <summary>
        /// The larger of the two service timestamps when the model was last loaded, refreshed or
        /// initialized.
        /// </summary>
        private long _LastChangeTimestamp;
        private IOperatingContext _OperatingContext;

        private IGrpcServiceProcessDefinition _ModelDefinition;
        private GrpcMethod _SelectedMethodInformation;
        private GrpcServiceInformation _GrpcServiceInformation;
        private Dictionary<Identifier, IEntityDefinition> _ModelDefinitionsWithPendingChanges;
        /// <summary>
        /// The latest data-transfer generation for the selected method. It is null when no method
        /// is selected or after its transfers have been saved.
        /// </summary>
        private GrpcServiceDataTransferGenerationResult _LastDataTransferGenerationResult;

        private IEntityDataItem _SelectedProperty;
        private bool _ShowExpandedTab;

        private ILibraryDefinition _LibraryDefinition;
        /// <summary>
        /// Backs the ChangeMonitor property.
        /// </summary>
        private ChangeMonitor _GrpcTracker;
        private bool _IsEditMode;

        private readonly ObservableCollection<string> _Methods;
        private readonly IList<ITypeDefinition> _DeclaredDataTypes;
        private readonly ObservableCollection<ParameterTypeItem> _AvailableTypes;
        private ObservableCollection<IServiceAddress> _AvailableServiceAddresses;

        private DelegateCommand _ShowNewDataTransfersCommand;
        private DelegateCommand _ShowDataTransfersErrorsCommand;
        private DelegateCommand _EnableProcessEditCommand;
        private DelegateCommand _NavigateToOwnerModelCommand;
        #endregion
    }
}
