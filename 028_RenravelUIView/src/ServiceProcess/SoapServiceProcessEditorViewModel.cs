/*
 * Backs the editor for a SOAP service process definition. It keeps an editable clone of the
 * persisted definition in ModelDefinition and exposes the clone's fields as notifying properties
 * for binding. Choosing a service address fetches the service description in the background, and
 * that description fills the Methods list. Choosing a method copies the method's actions, SOAP
 * version and default address onto the model, generates data transfer definitions for its message
 * types, rebuilds the input and output parameters and shows them in the parameter list editor
 * region. Saving writes the generated data transfers that the parameters use, then the definition,
 * then reloads a fresh clone from persistence. ModelDefinition must be set through InitializeModel
 * before any model-backed property is read, because their getters read it directly.
 */
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.SoapService;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;
using Renravel.UI.View.ServiceProcess.SoapParameterListEditor;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Renravel.UI.View.ServiceProcess
{
    public class SoapServiceProcessEditorViewModel :
        EditorViewModelBase,
        ISoapServiceProcessEditorViewModel,
        IModelEditorComponentSource<ISoapServiceProcessDefinition>
    {
        /// <summary>
        /// Explicit implementation that forwards to the base IsSaving, so callers using the
        /// component-source interface see the same flag that Save sets and clears.
        /// </summary>
        bool IModelEditorComponentSource<ISoapServiceProcessDefinition>.IsSaving
        {
            get { return IsSaving; }
            set { IsSaving = value; }
        }

        /// <summary>
        /// Forwards the interface call to the editor's own CheckOut.
        /// </summary>
        void IModelEditorComponentSource<ISoapServiceProcessDefinition>.CheckOut()
        {
            CheckOut();
        }

        /// <summary>
        /// Raised by Save before anything is written. Subscribers run while IsSaving is already
        /// true.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;
        /// <summary>
        /// Result of the last data transfer generation for the selected method. It is null when no
        /// method is selected and after its definitions were saved. It drives
        /// IsDataTransferGenerationError, both data transfer commands and the extra entries in
        /// AvailableTypes.
        /// </summary>
        private SoapServiceDataTransferGenerationResult generationResult;

        /// <summary>
        /// The larger of the process and data transfer persistence timestamps seen at the last
        /// load. InitializeModel compares it with the current value to detect outside changes.
        /// </summary>
        private long modelLastUpdateTimestamp = 0;
        /// <summary>
        /// Computed on the first read of OperatingContext and then reused. Later changes to
        /// ModelDefinition do not recompute it.
        /// </summary>
        private IOperatingContext editorOperatingContext;
        private ISoapServiceProcessDefinition modelDefinition;
        private SoapMethod selectedMethodInformation;
        private SoapServiceInformation soapServiceInformation;
        /// <summary>
        /// Copy as last read from persistence. The editor never edits it directly but works on a
        /// Clone of it held in ModelDefinition.
        /// </summary>
        private ISoapServiceProcessDefinition loadedModelDefinition;
        private Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges;
        private IEntityDataItem selectedProperty;
        private bool showExpandedTab;
        private ILibraryDefinition libraryDefinition;
        /// <summary>
        /// Method names offered for selection. This instance is cleared and refilled by
        /// SetMethodsCollection, so bindings keep one collection.
        /// </summary>
        private readonly ObservableCollection<string> methods;
        private bool isEditMode;
        private ChangeMonitor changeMonitor;
        private DelegateCommand showNewDataTransfersCommand;
        private DelegateCommand showDataTransfersErrorsCommand;
        private DelegateCommand enableProcessEditCommand;
        private DelegateCommand navigateToOwnerModelCommand;

        /// <summary>
        /// Shared by reference with every parameter list editor, so when RefreshAvailableTypes
        /// refills it in place, those editors update without being handed a new list.
        /// </summary>
        private readonly ObservableCollection<ParameterTypeItem> availableTypes;

        public override string Title => ModelDefinition.Name;
        public override IEditableComponent EditableComponent => ModelDefinition;

        public override IOperatingContext OperatingContext
        {
            get
            {
                if (editorOperatingContext == null)
                {
                    var baseOperatingContext = base.OperatingContext;
                    // An implementation project context is swapped for a library project context
                    // when the definition belongs to a library other than the project's
                    // implementation library. Either context is then wrapped in a
                    // ServiceProcessEditorOperatingContext. If ModelDefinition is still null at
                    // the first read, the base context is wrapped unchanged.
                    if (baseOperatingContext is ImplementationProjectContext && ModelDefinition != null && ModelDefinition.LibraryDefinition != null && !Equals(ProjectDefinition.ImplementationLibrary, ModelDefinition.LibraryDefinition))
                    {
                        baseOperatingContext = new LibraryProjectContext(ProjectDefinition);
                    }
                    editorOperatingContext = new ServiceProcessEditorOperatingContext(baseOperatingContext);
                }
                return editorOperatingContext;
            }
        }

        public ISoapServiceProcessDefinition ModelDefinition
        {
            get { return modelDefinition; }
            // Setting it replaces the edited definition and re-announces every property whose
            // getter reads the definition.
            private set
            {
                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(OperatingContext));
                OnPropertyChanging(nameof(Action));
                OnPropertyChanging(nameof(ConfigurationName));
                OnPropertyChanging(nameof(Name));
                OnPropertyChanging(nameof(ServiceName));
                OnPropertyChanging(nameof(ServiceNamespace));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(Method));
                OnPropertyChanging(nameof(SelectedServiceAddress));
                OnPropertyChanging(nameof(DefaultAddress));
                OnPropertyChanging(nameof(ReplyAction));
                OnPropertyChanging(nameof(SoapVersion));
                OnPropertyChanging(nameof(Description));
                OnPropertyChanging(nameof(ServiceReference));
                OnPropertyChanging(nameof(ModelDefinition));
                // PropertyChanging has already been raised for all of them. For the same instance
                // the setter returns without a matching PropertyChanged.
                if (ReferenceEquals(modelDefinition, value)) { return; }
                // LoadModel only stores the field. InitializeNewService calls it directly to swap
                // the model without these notifications.
                LoadModel(value);
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(OperatingContext));
                OnPropertyChanged(nameof(Action));
                OnPropertyChanged(nameof(ConfigurationName));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(ServiceName));
                OnPropertyChanged(nameof(ServiceNamespace));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(Method));
                OnPropertyChanged(nameof(SelectedServiceAddress));
                OnPropertyChanged(nameof(DefaultAddress));
                OnPropertyChanged(nameof(ReplyAction));
                OnPropertyChanged(nameof(SoapVersion));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ServiceReference));
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get { return modelDefinitionsWithPendingChanges; }
            set
            {
                OnPropertyChanging(nameof(ModelDefinitionsWithPendingChanges));
                // Equality is checked after PropertyChanging, so assigning the current dictionary
                // raises PropertyChanging but not PropertyChanged.
                if (Equals(ModelDefinitionsWithPendingChanges, value)) { return; }
                modelDefinitionsWithPendingChanges = value;
                OnPropertyChanged(nameof(ModelDefinitionsWithPendingChanges));
            }
        }

        public IEntityDataItem SelectedProperty
        {
            get { return selectedProperty; }
            set
            {
                if (Equals(selectedProperty, value)) { return; }
                OnPropertyChanging(nameof(SelectedProperty));
                selectedProperty = value;
                OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        public bool ShowExpandedTab
        {
            get { return showExpandedTab; }
            set
            {
                if (showExpandedTab == value) { return; }
                OnPropertyChanging(nameof(ShowExpandedTab));
                showExpandedTab = value;
                OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }

        public string Action
        {
            get { return ModelDefinition.Action; }
            set
            {
                // Like the other model-backed setters, this raises PropertyChanging before the
                // equality check. Writing the current value therefore raises PropertyChanging with
                // no PropertyChanged after it.
                OnPropertyChanging(nameof(Action));
                if (string.Equals(Action, value)) { return; }
                // Writes straight to the definition. RefreshSelectedMethod also fills it from the
                // selected SOAP method.
                ModelDefinition.Action = value;
                OnPropertyChanged(nameof(Action));
            }
        }

        public string ConfigurationName
        {
            get { return ModelDefinition.ConfigurationName; }
            set
            {
                OnPropertyChanging(nameof(ConfigurationName));
                if (string.Equals(ConfigurationName, value)) { return; }
                ModelDefinition.ConfigurationName = value;
                // CanExecuteSaveCommand requires a non-empty ConfigurationName, so the Save
                // command state is re-evaluated on every change.
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(ConfigurationName));
            }
        }

        public string Name
        {
            get { return ModelDefinition.Name; }
            set
            {
                OnPropertyChanging(nameof(Name));
                if (string.Equals(Name, value)) { return; }
                ModelDefinition.Name = value;
                // The save checks require a non-empty Name, so the Save command state is
                // re-evaluated here too.
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        public string ServiceName
        {
            get { return ModelDefinition.ServiceName; }
            set
            {
                OnPropertyChanging(nameof(ServiceName));
                if (string.Equals(ServiceName, value)) { return; }
                ModelDefinition.ServiceName = value;
                OnPropertyChanged(nameof(ServiceName));
            }
        }

        public string ServiceNamespace
        {
            get { return ModelDefinition.ServiceNamespace; }
            set
            {
                OnPropertyChanging(nameof(ServiceNamespace));
                if (string.Equals(ServiceNamespace, value)) { return; }
                ModelDefinition.ServiceNamespace = value;
                OnPropertyChanged(nameof(ServiceNamespace));
            }
        }

        /// <summary>
        /// Has no setter and is re-announced only when ModelDefinition is replaced.
        /// </summary>
        public string Namespace => ModelDefinition.Namespace.Name;
        /// <summary>
        /// Always the current project. OperatingContext compares its implementation library with
        /// the definition's library.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public ILibraryDefinition LibraryDefinition
        {
            get { return libraryDefinition; }
            private set
            {
                if (Equals(libraryDefinition, value)) { return; }
                OnPropertyChanging(nameof(LibraryDefinition));
                libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        public ObservableCollection<string> Methods => methods;

        public string Method
        {
            get
            {
                return ModelDefinition.Method;
            }
            set
            {
                OnPropertyChanging(nameof(Method));
                if (string.Equals(Method, value)) { return; }
                ModelDefinition.Method = value;
                // Recomputing the method information triggers RefreshSelectedMethod whenever a
                // different SoapMethod results, and that rebuilds the parameters and data
                // transfers.
                SelectedMethodInformation = ComputeSelectedMethodInformation();
                // A name is filled in only while it is empty. For example, choosing method
                // GetQuote with no name sets Name to GetQuote, while an existing name stays
                // unchanged.
                if (string.IsNullOrEmpty(Name))
                {
                    Name = value;
                }
                OnPropertyChanged(nameof(Method));
            }
        }

        public bool IsEditMode
        {
            get { return isEditMode; }
            private set
            {
                if (isEditMode == value) { return; }
                OnPropertyChanging(nameof(IsEditMode));
                isEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        public ChangeMonitor ChangeMonitor
        {
            get { return changeMonitor; }
            set
            {
                if (Equals(changeMonitor, value)) { return; }
                OnPropertyChanging(nameof(ChangeMonitor));
                changeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        public DelegateCommand ShowNewDataTransfersCommand
        {
            get { return showNewDataTransfersCommand; }
            set
            {
                if (Equals(showNewDataTransfersCommand, value)) { return; }
                OnPropertyChanging(nameof(ShowNewDataTransfersCommand));
                showNewDataTransfersCommand = value;
                OnPropertyChanged(nameof(ShowNewDataTransfersCommand));
            }
        }

        public DelegateCommand ShowDataTransfersErrorsCommand
        {
            get { return showDataTransfersErrorsCommand; }
            set
            {
                if (Equals(showDataTransfersErrorsCommand, value)) { return; }
                OnPropertyChanging(nameof(ShowDataTransfersErrorsCommand));
                showDataTransfersErrorsCommand = value;
                OnPropertyChanged(nameof(ShowDataTransfersErrorsCommand));
            }
        }

        public DelegateCommand EnableProcessEditCommand
        {
            get { return enableProcessEditCommand; }
            set
            {
                if (Equals(enableProcessEditCommand, value)) { return; }
                OnPropertyChanging(nameof(EnableProcessEditCommand));
                enableProcessEditCommand = value;
                OnPropertyChanged(nameof(EnableProcessEditCommand));
            }
        }

        public DelegateCommand NavigateToOwnerModelCommand
        {
            get { return navigateToOwnerModelCommand; }
            set
            {
                if (Equals(navigateToOwnerModelCommand, value)) { return; }
                OnPropertyChanging(nameof(NavigateToOwnerModelCommand));
                navigateToOwnerModelCommand = value;
                OnPropertyChanged(nameof(NavigateToOwnerModelCommand));
            }
        }

        public ObservableCollection<ParameterTypeItem> AvailableTypes => availableTypes;

        private ObservableCollection<IServiceAddress> availableServiceAddresses;
        public ObservableCollection<IServiceAddress> AvailableServiceAddresses
        {
            get { return availableServiceAddresses; }
            set
            {
                OnPropertyChanging(nameof(AvailableServiceAddresses));
                if (Equals(AvailableServiceAddresses, value)) { return; }
                availableServiceAddresses = value;
                OnPropertyChanged(nameof(AvailableServiceAddresses));
            }
        }
        public IServiceAddress SelectedServiceAddress
        {
            // Stored on the definition's ServiceAddressProcessReference, not in a field of this
            // class.
            get { return ModelDefinition.ServiceAddressProcessReference.ServiceAddress; }
            set
            {
                OnPropertyChanging(nameof(SelectedServiceAddress));
                if (Equals(SelectedServiceAddress, value)) { return; }
                ModelDefinition.ServiceAddressProcessReference.ServiceAddress = value;
                // Only a non-null address starts the background fetch of the service description.
                // Clearing the address just stores null and leaves the Save state as it was.
                if (value != null)
                {
                    RefreshWebServiceEnvironment();
                    SaveCommand.RaiseCanExecuteChanged();
                }

                OnPropertyChanged(nameof(SelectedServiceAddress));
            }
        }

        public string DefaultAddress
        {
            get { return ModelDefinition.DefaultAddress; }
            set
            {
                OnPropertyChanging(nameof(DefaultAddress));
                if (string.Equals(DefaultAddress, value)) { return; }
                ModelDefinition.DefaultAddress = value;
                OnPropertyChanged(nameof(DefaultAddress));
            }
        }

        public string ReplyAction
        {
            get { return ModelDefinition.ReplyAction; }
            set
            {
                OnPropertyChanging(nameof(ReplyAction));
                if (string.Equals(ReplyAction, value)) { return; }
                ModelDefinition.ReplyAction = value;
                OnPropertyChanged(nameof(ReplyAction));
            }
        }

        public string SoapVersion
        {
            get { return ModelDefinition.SoapVersion; }
            set
            {
                OnPropertyChanging(nameof(SoapVersion));
                if (string.Equals(SoapVersion, value)) { return; }
                ModelDefinition.SoapVersion = value;
                OnPropertyChanged(nameof(SoapVersion));
            }
        }

        /// <summary>
        /// One list instance for the editor's lifetime. PopulateDeclaredDataTypes clears and
        /// refills it.
        /// </summary>
        private readonly IList<ITypeDefinition> declaredDataTypes;
        public IList<ITypeDefinition> DeclaredDataTypes => declaredDataTypes;

        public SoapServiceInformation SoapServiceInformation
        {
            get { return soapServiceInformation; }
            set
            {
                if (Equals(soapServiceInformation, value)) { return; }
                OnPropertyChanging(nameof(SoapServiceInformation));
                soapServiceInformation = value;
                OnPropertyChanged(nameof(SoapServiceInformation));
                // Each new description rebuilds the Methods list from its method names and
                // re-evaluates Save.
                SetMethodsCollection();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public SoapMethod SelectedMethodInformation
        {
            get { return selectedMethodInformation; }
            set
            {
                if (Equals(selectedMethodInformation, value)) { return; }
                OnPropertyChanging(nameof(SelectedMethodInformation));
                selectedMethodInformation = value;
                OnPropertyChanged(nameof(SelectedMethodInformation));
                // Runs only when the value differs, so reassigning the same SoapMethod leaves the
                // parameters untouched.
                RefreshSelectedMethod();
            }
        }

        public bool IsDataTransferGenerationError
        {
            // Looks only at errors, while ShowDataTransfersErrorsCommand is also enabled by
            // warnings.
            get { return generationResult != null && generationResult.Errors.IsNotEmpty(); }
        }

        public string Description
        {
            get { return ModelDefinition.Description; }
            set
            {
                OnPropertyChanging(nameof(Description));
                if (string.Equals(Description, value)) { return; }
                ModelDefinition.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public ISoapServiceReferenceDefinition ServiceReference
        {
            // Returns null when the definition's reference is not a SOAP service reference.
            get { return ModelDefinition.ServiceReference as ISoapServiceReferenceDefinition; }
            set
            {
                OnPropertyChanging(nameof(ServiceReference));
                if (Equals(ServiceReference, value)) { return; }
                ModelDefinition.ServiceReference = value;
                // Reloads the address list from the new reference and tries to keep the current
                // selection.
                RefreshAvailableServiceAddresses();
                OnPropertyChanged(nameof(ServiceReference));
            }
        }

        public SoapServiceProcessEditorViewModel(ISoapServiceProcessEditorView view) : base(view)
        {
            // The three readonly collections are created once here and afterwards only cleared and
            // refilled.
            methods = new ObservableCollection<string>();
            declaredDataTypes = new List<ITypeDefinition>();
            availableTypes = new ObservableCollection<ParameterTypeItem>();
            AvailableServiceAddresses = new ObservableCollection<IServiceAddress>();
            // Creating the change monitor and stopping it are registered as a pair with
            // AutoCleanupAction, and the ChangeDetected subscription below is registered the same
            // way.
            AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this), () => ChangeMonitor.StopMonitoring());
            // Only these seven properties are watched. Method, Action, ReplyAction, SoapVersion
            // and ServiceReference are not among them.
            changeMonitor.MonitorProperties(this, model => model.Name, model => model.ServiceName, model => model.ServiceNamespace, model => model.SelectedServiceAddress, model => model.ConfigurationName, model => model.Description, model => model.DefaultAddress);
            AutoCleanupAction(() => changeMonitor.ChangeDetected += HandleChangeDetectedEvent, () => changeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
        }

        #region InitializeModel-related functions
        public void RefreshModel()
        {
            //Using the loadeModelDefinition when refreshing
            loadedModelDefinition = SoapServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);
            RepopulateView();
            RefreshModelLastUpdateTimestamp();
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            var navigationParameters = new SoapServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            // The library is looked up on every navigation, even when the editor already holds a
            // model.
            LibraryDefinition = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);
            // The first navigation builds or loads the model. Later navigations to this editor
            // reload only when persistence has moved on.
            if (ModelDefinition == null)
            {
                InitializeNewService(navigationParameters);
            }
            else if (modelLastUpdateTimestamp < GetCurrentPersistenceLastUpdateTimestamp() && !IsDirty && !HasNeverBeenSaved)
            {
                // A reload needs a timestamp newer than the one recorded, no unsaved changes and a
                // model that exists in persistence. For example, a recorded 100 against services
                // at 120 and 90 gives 120, so a clean editor reloads. The monitor is paused while
                // the reload rewrites the watched properties.
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }
            // Recorded in every case, including right after a new service is set up.
            RefreshModelLastUpdateTimestamp();
        }

        /// <summary>
        /// Stores the definition without notifications. The ModelDefinition setter calls it between
        /// its Changing and Changed events.
        /// </summary>
        private void LoadModel(ISoapServiceProcessDefinition modelDefinition)
        {
            this.modelDefinition = modelDefinition;
        }

        public void Save()
        {
            using (WaitCursor.StartWait())
            {
                // IsSaving stays true while OnPreSaveEventHandler subscribers run and while both
                // saves happen.
                IsSaving = true;
                OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
                // Generated data transfers used by the parameters are written before the process
                // definition that refers to them.
                SaveDataTransferDefinitions();
                var modelSaveManager = new RefactorableModelSaveHelper(OperatingContext);
                // The helper receives SaveComponent as its callback, and SaveComponent reloads the
                // editor from persistence after the base save.
                modelSaveManager.Save(ModelDefinition, SaveComponent);
                IsSaving = false;
                IsEditMode = false;
            }
        }
        /// <inheritdoc/>
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            if (ignoreDirty)
            {
                // With ignoreDirty set, the check skips IsDirty and the service address
                // requirement of the override below. The lock and non-empty Name, Method and
                // ConfigurationName are still required.
                return !IsLocked && Name.IsNotEmpty() && Method.IsNotEmpty() && ConfigurationName.IsNotEmpty();
            }
            return CanExecuteSaveCommand();
        }
        #endregion

        #region Base Class Overrides
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            NavigateToOwnerModelCommand = new DelegateCommand(NavigateToOwnerModel);
            EnableProcessEditCommand = new DelegateCommand(EnableProcessRetrieval);
            // Enabled only while the last generation produced data transfers.
            // GenerateDataTransferDefinitions and SaveDataTransferDefinitions raise its
            // CanExecuteChanged.
            ShowNewDataTransfersCommand = new DelegateCommand(NotifyDataTransferDefinitionCreated, () => generationResult != null && generationResult.GeneratedDataTransferMap.IsNotEmpty());
            // Enabled by generation errors or warnings, as decided by
            // HasDataTransferErrorsOrWarnings.
            ShowDataTransfersErrorsCommand = new DelegateCommand(NotifyDataTransfersErrors, HasDataTransferErrorsOrWarnings);
        }

        protected override bool TryRefresh()
        {
            loadedModelDefinition = SoapServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);
            // When no definition exists under this Id, it returns false and leaves the editor
            // untouched.
            if (loadedModelDefinition == null) { return false; }

            RepopulateView();
            return true;
        }

        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Merges another definition into the edited one within this editor's context. It then
            // rebuilds the declared and available types and refreshes the parameter editors in the
            // region.
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            RefreshDataTypes();
        }

        protected override bool CanExecuteSaveCommand()
        {
            // Unlike the ignoreDirty variant, this also requires a selected service address, in
            // addition to unsaved changes, no lock and non-empty Name, Method and
            // ConfigurationName.
            return IsDirty && !IsLocked && Name.IsNotEmpty() && Method.IsNotEmpty() && ConfigurationName.IsNotEmpty() && SelectedServiceAddress != null;
        }

        protected override void ExecuteSaveCommand()
        {
            // A duplicate name shows a warning and skips Save, so nothing is written.
            if (IsMemberNameValidForSave())
            {
                Save();
            }
        }

        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var navigationParameters = new SoapServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            // Navigation reuses this editor only when the requested process Id is the one it
            // edits.
            return ModelDefinition.Id == navigationParameters.ServiceProcessId;
        }
        #endregion

        #region Private Methods
        private void RefreshAvailableServiceAddresses()
        {
            // The selection is read before the list is rebuilt and written back after it. The
            // setter returns on an equal value, so the background fetch runs only if the selection
            // changed in between.
            var selectedServiceAddress = SelectedServiceAddress;
            AvailableServiceAddresses.Clear();
            AvailableServiceAddresses.AddRange(ServiceReference.ServiceAddresses);
            SelectedServiceAddress = selectedServiceAddress;
        }

        private bool IsMemberNameValidForSave()
        {
            // The service decides duplicates against other definitions in this editor's operating
            // context.
            if (SoapServiceProcessDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Duplicate name.", "Review and update the duplicate name.");
                return false;
            }
            return true;
        }

        private void InitializeNewService(SoapServiceProcessEditorNavigationParameters navigationParameters)
        {
            var soapServiceProcessId = navigationParameters.ServiceProcessId;
            // The navigation Id may name an existing definition or a new one. A hit means an
            // existing process is being opened.
            loadedModelDefinition = SoapServiceProcessDefinitionService.Current.FindById(soapServiceProcessId);
            if (loadedModelDefinition != null)
            {
                IsEditMode = false;
                // The editor works on a clone, so the loaded copy keeps the persisted state until
                // Save. Edit mode stays off for an existing process.
                LoadModel((SoapServiceProcessDefinition)loadedModelDefinition.Clone());
                PopulateDeclaredDataTypes();
                RefreshAvailableTypes();
                // The parameter editor is shown from the stored parameters right away, and no
                // service description is fetched here.
                NavigateToParameterEditor();

                return;
            }

            var library = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);
            var serviceReference = SoapServiceReferenceDefinitionService.Current.FindById(navigationParameters.ServiceReferenceId);

            // A new process starts in edit mode inside the navigated library, with its namespace
            // built for a data process.
            IsEditMode = true;
            var newModelDefinition = new SoapServiceProcessDefinition(soapServiceProcessId, library.LibraryDco);
            newModelDefinition.Namespace = new NamespaceInfo(library, ModelType.DataProcess);

            LoadModel(newModelDefinition);
            // Set through the property so the address list is filled from the reference.
            ServiceReference = serviceReference;
            PopulateDeclaredDataTypes();
            // A new definition is marked dirty and never saved. CanExecuteSaveCommand can then
            // pass without further edits, and InitializeModel will not try to reload it.
            IsDirty = true;
            HasNeverBeenSaved = true;
        }

        private void RepopulateView()
        {
            // Replaces the model through the property setter, raising its notifications, then
            // rebuilds types and refreshes the parameter editors already in the region.
            ModelDefinition = (ISoapServiceProcessDefinition)loadedModelDefinition.Clone();
            RefreshDataTypes();
        }

        private void RefreshDataTypes()
        {
            // Declared types come first because RefreshAvailableTypes builds from them, and the
            // editors then receive the rebuilt list.
            PopulateDeclaredDataTypes();
            RefreshAvailableTypes();
            RefreshUserControls();
        }

        private void RefreshUserControls()
        {
            var regionName = RegionNames.ServiceParameterRegion;
            // Only views in the service parameter region that implement
            // ISoapParameterListEditorViewModel are refreshed. Other views there are left alone.
            foreach (var editor in RegionManager.Regions[regionName].Views.OfType<ISoapParameterListEditorViewModel>())
            {
                editor.AvailableTypes = AvailableTypes;
                editor.Refresh(ModelDefinition);
            }
        }

        private void RefreshWebServiceEnvironment()
        {
            try
            {
                // On completion CloseInitialDialog ends the wait cursor, and on failure the error
                // callback does. The catch covers a failure to start the task, ends the cursor and
                // rethrows.
                WaitCursor.StartWait();
                BackgroundTaskUtil.ExecuteAsync(BackgroundFetchSoapServiceInformation, CloseInitialDialog, ex => { WaitCursor.EndWait(); IsInitializing = false; });
            }
            catch (Exception)
            {
                WaitCursor.EndWait();
                throw;
            }
        }

        private void BackgroundFetchSoapServiceInformation()
        {
            // Runs as the background part of RefreshWebServiceEnvironment. An address without WSDL
            // content shows a warning and ends early, leaving SoapServiceInformation unchanged.
            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "WSDL Document not found", "Please refresh the service URL in the reference tab");
                return;
            }

            var soapServiceProcessInformation = RetrieveSoapInformation(false);

            // Results are applied through the Dispatcher. IsInitializing is set before
            // SoapServiceInformation, so the methods list rebuild that this triggers happens while
            // the flag is true. CloseInitialDialog sets the flag back to false.
            Dispatcher.ExecAction(() =>
            {
                base.IsInitializing = true;
                SoapServiceInformation = soapServiceProcessInformation;
            });
        }

        private SoapServiceInformation RetrieveSoapInformation(bool bypassActiveProcesses)
        {
            // Fetches the description for the selected address and then drops methods that other
            // process definitions on the same service reference already use, except the one this
            // process uses. For example, with methods A, B and C, another process on B and this
            // one on A, the list keeps A and C. bypassActiveProcesses is false from the background
            // fetch and true from EnableProcessRetrieval.
            var soapServiceProcessInformation = SoapServiceReferenceDefinitionService.Current.RetrieveSoapServiceInformation(ServiceReference, SelectedServiceAddress.Id, SelectedServiceAddress.Content, bypassActiveProcesses);
            var soapEnvironmentNames = SoapServiceProcessDefinitionService.Current.
                RetrieveDefinitions(OperatingContext).
                Where(model => Equals(model.ServiceReference, ServiceReference) && model.Method != Method).
                Select(model => model.Method).
                ToList();
            soapServiceProcessInformation.SoapMethods.RemoveAll(method => soapEnvironmentNames.Contains(method.Name));

            return soapServiceProcessInformation;
        }
        private void CloseInitialDialog()
        {
            // Completion callback of the background fetch. It goes back through the Dispatcher to
            // end the wait cursor and the initializing state.
            Dispatcher.ExecAction(() =>
            {
                WaitCursor.EndWait();
                IsInitializing = false;
            });
        }

        private void SetMethodsCollection()
        {
            // The value read before the list is cleared is written back afterwards. When it still
            // matches, the setter returns without recomputing the method information.
            var currentValue = Method;
            Methods.Clear();

            if (SoapServiceInformation != null)
            {
                // Names are deduplicated and sorted, so methods that share a name appear once.
                var methods = SoapServiceInformation.SoapMethods.Select(soapMethod => soapMethod.Name).Distinct().OrderBy(methodName => methodName);
                Methods.AddRange(methods);
            }
            Method = currentValue;
        }

        private SoapMethod ComputeSelectedMethodInformation()
        {
            // Matches the stored Method by exact name against the current description. It returns
            // null when there is no description or no method of that name, and among duplicate
            // names the first one wins.
            return SoapServiceInformation?.SoapMethods.FirstOrDefault(o => o.Name == ModelDefinition.Method);
        }

        private void EnableProcessRetrieval()
        {
            // Synchronous counterpart of the background fetch, run by EnableProcessEditCommand. It
            // fetches with bypassActiveProcesses true, turns edit mode on and reloads the address
            // list.
            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "WSDL Document not found", "Please refresh the service URL in the reference tab");
                return;
            }

            using (WaitCursor.StartWait())
            {
                SoapServiceInformation = RetrieveSoapInformation(true);
                // The SoapServiceInformation setter rebuilt Methods, but Method itself did not
                // change, so the method information is recomputed here against the new
                // description.
                SelectedMethodInformation = ComputeSelectedMethodInformation();
                IsEditMode = true;
                RefreshAvailableServiceAddresses
                    ();
            }
        }

        private void RefreshSelectedMethod()
        {
            using (WaitCursor.StartWait())
            {
                // Values go through the properties so their notifications fire and the change
                // monitor sees the watched ones. With no description or no method, each becomes
                // null.
                ServiceName = SoapServiceInformation?.Name;
                ServiceNamespace = SoapServiceInformation?.ServiceNamespace;
                Action = SelectedMethodInformation?.Action;
                ReplyAction = SelectedMethodInformation?.ReplyAction;
                ConfigurationName = SelectedMethodInformation?.ConfigurationName;
                DefaultAddress = SelectedMethodInformation?.DefaultAddress;
                SoapVersion = SelectedMethodInformation?.SoapVersion;
                // Operation style and use have no editor property and are written to the
                // definition directly.
                ModelDefinition.OperationStyle = SelectedMethodInformation?.OperationStyle;
                ModelDefinition.OperationUse = SelectedMethodInformation?.OperationUse;
                // Generation must run before the types are refreshed, so new data transfers are
                // already in AvailableTypes when FindAvailableDataType resolves the parameter
                // types.
                GenerateDataTransferDefinitions();
                RefreshAvailableTypes();
                // Both collections are emptied before rebuilding, so parameters of a previously
                // selected method do not remain.
                ModelDefinition.InputParameters.RemoveAll();
                ModelDefinition.OutputParameters.RemoveAll();
                BuildModelInputParameters();
                BuildModelOutputParameters();
                NavigateToParameterEditor();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private void BuildModelInputParameters()
        {
            if (SelectedMethodInformation != null && SelectedMethodInformation.Inputs.IsNotEmpty())
            {
                // The service works out which SoapProperty entries form the inputs from the method
                // and the whole description.
                var inputs = SoapServiceProcessDefinitionService.Current.DetermineInputs(SelectedMethodInformation, SoapServiceInformation);
                AddToModelClassParameters(inputs, ModelDefinition.InputParameters);
            }
            else
            {
                ModelDefinition.InputParameters.RemoveAll();
            }
        }
        private void BuildModelOutputParameters()
        {
            if (SelectedMethodInformation != null && SelectedMethodInformation.Outputs.IsNotEmpty())
            {
                // The outputs are worked out the same way as the inputs.
                var outputs = SoapServiceProcessDefinitionService.Current.DetermineOutputs(SelectedMethodInformation, SoapServiceInformation);
                AddToModelClassParameters(outputs, ModelDefinition.OutputParameters);
            }
            else
            {
                ModelDefinition.OutputParameters.RemoveAll();
            }

            //Add validation output here
            var validationOutputDataType = FindAvailableDataType("ValidationResult");
            // Every rebuild appends a Validations output typed ValidationResult after the service
            // outputs, also when the method has none. Its classification marks it as validation
            // information rather than a SOAP field.
            ModelDefinition.OutputParameters.Add(new SoapServiceProcessParameter(this.ModelDefinition, "Validations")
            {
                ParameterTypeItem = validationOutputDataType,
                DataType = validationOutputDataType.DetermineSanitizedDataType(true, false),
                Classification = VariableClassificationType.ValidationInfo
            });
        }

        private void AddToModelClassParameters(IList<SoapProperty> soapProperties, SoapServiceProcessParameterCollection classParameter)
        {
            // Adds one parameter per SoapProperty in list order, and an empty list adds nothing.
            if (soapProperties.IsNotEmpty())
            {
                foreach (var input in soapProperties)
                {
                    var modelParameter = CreateModelClassParameter(input);
                    classParameter.Add(modelParameter);
                }
            }
        }

        private SoapServiceProcessParameter CreateModelClassParameter(SoapProperty input)
        {
            // The parameter name is the property's VariableName, while ContractName keeps the wire
            // name. For list properties the contract type is the element type resolved by the
            // service, and the list and nullable flags shape the sanitized DataType.
            var nullable = SoapServiceProcessDefinitionService.Current.IsNullableProperty(input);
            var isList = SoapServiceProcessDefinitionService.Current.IsListProperty(input, SoapServiceInformation);
            var matchingType = FindAvailableDataType(input.Type);

            return new SoapServiceProcessParameter(ModelDefinition, input.VariableName)
            {
                ContractName = input.Name,
                ContractType = isList ? SoapServiceProcessDefinitionService.Current.FindInnerPropertyTypeName(input.Type, SoapServiceInformation, ModelDefinition.IsRenravelWebService) : input.Type,
                ParameterTypeItem = matchingType,
                DataType = matchingType.DetermineSanitizedDataType(isList, nullable),
            };
        }
        private ParameterTypeItem FindAvailableDataType(string dataType)
        {
            // Resolves a SOAP type name to an AvailableTypes entry in three steps. It unwraps the
            // name to an inner or simple base type name, maps common primitive names to platform
            // type names, and then matches the result.
            string dataTypeName = dataType;
            // An inner type name found by the service is used as is. Otherwise a matching simple
            // type is replaced by its base: a simple type Percent with base decimal becomes
            // decimal and then Decimal.
            var simpleDataTypeDerivation = SoapServiceProcessDefinitionService.Current.FindInnerPropertyTypeName(dataTypeName, SoapServiceInformation, ModelDefinition.IsRenravelWebService);

            if (simpleDataTypeDerivation.IsNotEmpty())
            {
                dataTypeName = simpleDataTypeDerivation;
            }
            else if (SoapServiceInformation.SoapSimpleTypes.IsNotEmpty())
            {
                var simpleType = SoapServiceInformation.SoapSimpleTypes.FirstOrDefault(soapSimpleType => soapSimpleType.Name == dataTypeName);
                if (simpleType != null)
                {
                    dataTypeName = simpleType.Base;
                }
            }
            // Matching ignores case, so DateTime maps to Date. Names outside this list keep their
            // original spelling.
            switch (dataTypeName.ToLower())
            {
                case "int":
                case "long":
                    dataTypeName = "Integer";
                    break;
                case "string":
                    dataTypeName = "Text";
                    break;
                case "decimal":
                case "double":
                case "float":
                    dataTypeName = "Decimal";
                    break;
                case "date":
                case "datetime":
                    dataTypeName = "Date";
                    break;
                case "bool":
                case "boolean":
                    dataTypeName = "YesNoQuestion";
                    break;
                // Currency and file types map to platform types only when the service is itself a
                // Renravel web service. Otherwise they are matched by their raw name.
                case "currency":
                case "nullablecurrency":
                    if (ModelDefinition.IsRenravelWebService)
                    {
                        dataTypeName = "Currency";
                    }
                    break;
                case "gtcfile":
                    if (ModelDefinition.IsRenravelWebService)
                    {
                        dataTypeName = "ALDENORFile";
                    }
                    break;
            }

            // IsMatchingDataTransfer is tried first, then IsMatchingDataTypeName, then the invalid
            // type entry. The first AvailableTypes entry passing the earlier check wins.
            var matchingType = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTransfer(dataTypeName));
            matchingType ??= AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTypeName(dataTypeName));
            //Handle it as an invalid type
            matchingType ??= AvailableTypes.FirstOrDefault(parameterItem => parameterItem.ParameterType.IsInstanceOf<InvalidTypeDefinition>());

            // Returns null only when no entry passes any of the three checks.
            return matchingType;
        }

        private void RefreshAvailableTypes()
        {
            // Declared types plus the data transfers from the last generation are gathered in a
            // temporary list and sorted by display name.
            List<ParameterTypeItem> availableTypes = new List<ParameterTypeItem>();
            availableTypes.AddRange(DeclaredDataTypes.Select(dataType => new ParameterTypeItem(dataType, dataType.Name, dataType.DisplayName, dataType.Namespace)));
            if (generationResult != null && generationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                foreach (var dataTransfer in generationResult.GeneratedDataTransferMap.Keys)
                {
                    var parameterTypeItem = new ParameterTypeItem(dataTransfer, dataTransfer.Name, dataTransfer.DisplayName, dataTransfer.Namespace);
                    availableTypes.Add(parameterTypeItem);
                }
            }

            // Cleared and refilled rather than replaced, because the parameter editors hold this
            // same instance.
            AvailableTypes.Clear();
            AvailableTypes.AddRange(availableTypes.OrderBy(availableType => availableType.DisplayName));
        }

        private void GenerateDataTransferDefinitions()
        {
            // With no selected method the previous result is dropped. In both cases the error flag
            // and both commands are re-evaluated.
            if (SelectedMethodInformation != null)
            {
                generationResult = SoapServiceProcessDefinitionService.Current
                    .GenerateDataTransferDefinitions(SelectedMethodInformation, ServiceReference, SoapServiceInformation, OperatingContext);
            }
            else
            {
                generationResult = null;
            }

            OnPropertyChanged(nameof(IsDataTransferGenerationError));
            ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
            ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
        }

        private void SaveDataTransferDefinitions()
        {
            if (generationResult != null && generationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                // Collects the types of all input and output parameters, with repeats removed by
                // the set. The service picks the generated definitions to save from this set.
                var usedInputParameters = new HashSet<IIdentifierProvider>();
                usedInputParameters.AddRange(ModelDefinition.InputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));
                usedInputParameters.AddRange(ModelDefinition.OutputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));
                var dataTransfersToSave = SoapServiceProcessDefinitionService.Current.ExtractGeneratedDataTransferDefinitionsInDependencyOrder(usedInputParameters, generationResult);
                if (dataTransfersToSave.IsNotEmpty())
                {
                    DataTransferDefinitionService.Current.SaveAll(dataTransfersToSave, OperatingContext);
                    foreach (var dataTransferDefinition in dataTransfersToSave)
                    {
                        // Each saved definition is registered for version control tracking after
                        // the batch save.
                        EnableVersionControlTracking(dataTransferDefinition);
                    }
                }

                // Cleared even when none of the generated types were used. After the next type
                // refresh, unused generated types are no longer offered.
                generationResult = null;
                ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
                ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsDataTransferGenerationError));
            }
        }
        private void PopulateDeclaredDataTypes()
        {
            // Takes the declarable types of the context minus test and enumeration indicator
            // types. Data transfer types are kept only when their Originator is this definition's
            // service reference, and all other types are kept.
            var dataTypes = TypeDefinitionService.Current.RetrieveDeclarableDataTypes(this.OperatingContext)
                .Where(o =>
                    o is not TestTypeDefinition &&
                    o is not EnumerationIndicatorTypeDefinition &&
                    (o.ModelDefinition is not IDataTransferDefinition dataTransferDefinition || Equals(dataTransferDefinition.Originator, ModelDefinition.ServiceReference))).ToList();

            // An InvalidTypeDefinition is always appended. It is the entry FindAvailableDataType
            // falls back to.
            dataTypes.Add(new InvalidTypeDefinition());
            DeclaredDataTypes.Clear();
            DeclaredDataTypes.AddRange(dataTypes);
        }

        private void RefreshModelLastUpdateTimestamp()
        {
            modelLastUpdateTimestamp = GetCurrentPersistenceLastUpdateTimestamp();
        }

        private long GetCurrentPersistenceLastUpdateTimestamp()
        {
            // Takes the larger of the two services' timestamps, so a change to either process
            // definitions or data transfers counts as newer.
            return Math.Max(SoapServiceProcessDefinitionService.Current.LastUpdateTimestamp, DataTransferDefinitionService.Current.LastUpdateTimestamp);
        }

        private void SaveComponent(Identifier saveModelIdentifier)
        {
            // Callback given to the save helper. After the base save it reloads the definition
            // with the monitor paused, so the editor shows the saved state and the recorded
            // timestamp matches it.
            base.SaveComponent(saveModelIdentifier);
            changeMonitor.Pause();
            RefreshModel();
            changeMonitor.Resume();
        }

        private void NavigateToOwnerModel()
        {
            // Opens the service reference that owns this process, in this editor's operating
            // context.
            ModelNavigationService.Current.Navigate(ModelDefinition.ServiceReference,this.OperatingContext);
        }

        private void NavigateToParameterEditor()
        {
            // Shows the parameter list editor in the service parameter region and hands it this
            // editor, the shared type list and the current definition.
            NavigationService.Current.NavigateTo<ISoapParameterListEditorViewModel>(RegionManager, RegionNames.ServiceParameterRegion, nextEditor =>
            {
                nextEditor.SourceEditor = this;
                nextEditor.AvailableTypes = AvailableTypes;
                nextEditor.Refresh(ModelDefinition);
            });
        }

        private void NotifyDataTransferDefinitionCreated()
        {
            // Lists the names of the generated data transfers in a warning dialog, and does
            // nothing when there are none.
            if (generationResult != null && generationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                var dataTransferNames = generationResult.GeneratedDataTransferMap.Keys.Select(dataTransfer => dataTransfer.Name).ToList();
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contracts were auto-generated", dataTransferNames, null, false);
            }
        }

        private bool HasDataTransferErrorsOrWarnings()
        {
            // True for errors or warnings, unlike IsDataTransferGenerationError, which looks only
            // at errors.
            return generationResult != null && (generationResult.Errors.IsNotEmpty() || generationResult.Warnings.IsNotEmpty());
        }

        private void NotifyDataTransfersErrors()
        {
            if (HasDataTransferErrorsOrWarnings())
            {
                // Errors are listed before warnings in a single dialog.
                var messages = new List<string>();
                if (generationResult.Errors.IsNotEmpty())
                {
                    messages.AddRange(generationResult.Errors);
                }
                if (generationResult.Warnings.IsNotEmpty())
                {
                    messages.AddRange(generationResult.Warnings);
                }
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contract errors were detected", messages, null, false);
            }
        }
        #endregion
    }
}
