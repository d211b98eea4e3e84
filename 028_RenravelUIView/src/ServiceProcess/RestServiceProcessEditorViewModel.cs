/*
 * Edits one REST service process definition: the user picks a service reference and address, then
 * narrows a cascade of REST category, HTTP method and path, each list built from the
 * RestServiceInformation loaded in the background for that address. Picking a path resolves one
 * RestMethod, and that resolution drives everything else: data transfer generation, the list of
 * usable parameter types, the rebuilt input, output and security parameters, and the two parameter
 * sub-views in Prism regions. Edits are made on a clone of the definition held in
 * _sourceDefinition, so a reload is simply a new clone of a fresh copy. Saving writes the
 * generated data transfers that the parameters reference, then the process itself, then reloads it
 * with the ChangeMonitor paused. A combined back-end timestamp decides whether a clean editor
 * reloads when it is navigated to again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa;
using Prism.Commands;
using Prism.Regions;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.Entity;
using MiriRa.Project;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.Common.UserControls;
using MiriRa.DataTransfer;
using Renravel.UI.View.ServiceProcess.RestParameterListEditor;
using MiriRa.WebService;
using MiriRa.Common;
using MiriRa.WebService.Interface;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Common.Extension;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// ModelDefinition is the working copy bound to the view, and _sourceDefinition is the last
    /// copy read from RestServiceProcessDefinitionService; the two are never the same instance
    /// after a load, because every load goes through Clone.
    /// </summary>
    public class RestServiceProcessEditorViewModel : EditorViewModelBase,
                                                     IRestServiceProcessEditorViewModel,
                                                     ILibraryProviderViewModel,
                                                     IProjectProviderViewModel,
                                                     IAcceptsParameters<RestServiceProcessEditorNavigationParameters>,
                                                     IModelEditorComponentSource<IRestServiceProcessDefinition>
    {
        /// <summary>
        /// Raised synchronously inside Save before any data transfer or model is written, so any
        /// change a handler makes to ModelDefinition is included in that save.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;

        /// <summary>
        /// Set by RunDataTransferGeneration each time the selected REST method changes, and set
        /// back to null by SaveDataTransferDefinitions once the needed transfers are written. While
        /// it is set, its map keys appear in AvailableTypes, and its errors and warnings enable the
        /// two show commands.
        /// </summary>
        private RestServiceDataTransferGenerationResult _dataTransferGenerationResult;
        /// <summary>
        /// Holds the larger of the two services' LastUpdateTimestamp values as of the last load;
        /// InitializeModel compares it with the current value to tell whether the stored data moved
        /// on while the editor was away.
        /// </summary>
        private long _lastKnownBackEndUpdateTimestamp;
        /// <summary>
        /// Built on the first read and then kept for the life of the view model; later
        /// ModelDefinition changes raise a change notice for OperatingContext but still return this
        /// same object.
        /// </summary>
        private IOperatingContext _operatingContext;
        /// <summary>
        /// Fresh copy from the service, used only as the source for clones; UpdateModel and
        /// RefreshUiCollections never write to it.
        /// </summary>
        private IRestServiceProcessDefinition _sourceDefinition;

        public override IOperatingContext OperatingContext
        {
            get
            {
                if (_operatingContext == null)
                {
                    IOperatingContext operatingContext = base.OperatingContext;

                    // When the project context is an implementation context but this process
                    // belongs to a library other than the project's ImplementationLibrary, lookups
                    // must run against the library instead, so a LibraryProjectContext for the
                    // current project replaces it. The test reads ModelDefinition, so a first read
                    // made before any model is bound caches the wrapped base context.
                    if (operatingContext is ImplementationProjectContext 
                        && ModelDefinition != null 
                        && ModelDefinition.LibraryDefinition != null 
                        && !Equals(ProjectDefinition.ImplementationLibrary, ModelDefinition.LibraryDefinition))
                    {
                        operatingContext = new LibraryProjectContext(ProjectDefinition);
                    }

                    // Whatever context was chosen is wrapped once, and the wrapper is what every
                    // service call in this class receives.
                    _operatingContext = new ServiceProcessEditorOperatingContext(operatingContext);
                }

                return _operatingContext;
            }
        }

        public override IEditableComponent EditableComponent
        {
            get { return ModelDefinition; }
        }

        public override string Title
        {
            get { return ModelDefinition.Name; }
        }

        private Dictionary<Identifier, IEntityDefinition> _modelDefinitionsWithPendingChanges;

        /// <summary>
        /// Nothing in this class reads or fills this map; it is only exposed for binding and other
        /// components.
        /// </summary>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get
            {
                return _modelDefinitionsWithPendingChanges;
            }
            set
            {
                // The changing notice is raised before the equality test, so assigning the same
                // map still raises PropertyChanging but not PropertyChanged; several setters below
                // follow this same order.
                OnPropertyChanging(nameof(ModelDefinitionsWithPendingChanges));

                if (Equals(ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }

                _modelDefinitionsWithPendingChanges = value;

                OnPropertyChanged(nameof(ModelDefinitionsWithPendingChanges));
            }
        }

        private IEntityDataItem _selectedProperty;

        public IEntityDataItem SelectedProperty
        {
            get
            {
                return _selectedProperty;
            }
            set
            {
                if (Equals(SelectedProperty, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedProperty));

                _selectedProperty = value;
                
                OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        private bool _showExpandedTab = false;

        public bool ShowExpandedTab
        {
            get { return _showExpandedTab; }
            set
            {
                if (_showExpandedTab == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(ShowExpandedTab));
                _showExpandedTab = value;
                OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }

        /// <summary>
        /// Reads the static current project on every access rather than caching it, so it follows
        /// whichever project is open at the time of the call.
        /// </summary>
        public IProjectDefinition ProjectDefinition
        {
            get { return MiriRa.Project.ProjectDefinition.Current; }
        }

        private ILibraryDefinition _libraryDefinition;

        /// <summary>
        /// Reassigned on each InitializeModel from the LibraryId in the navigation parameters, even
        /// when the editor is reused for the same process.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get
            {
                return _libraryDefinition;
            }
            private set
            {
                if (Equals(LibraryDefinition, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(LibraryDefinition));
                _libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        private bool _editMode;

        /// <summary>
        /// False after an existing definition is loaded and after Save; true for a brand-new
        /// definition and after EnableProcessEditCommand has reloaded the service details.
        /// </summary>
        public bool IsEditMode
        {
            get
            {
                return _editMode;
            }
            private set
            {
                if (_editMode == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsEditMode));
                _editMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        private RestServiceInformation _serviceInformation;

        public RestServiceInformation ServiceInformation
        {
            get 
            { 
                return _serviceInformation; 
            }
            // After storing the new information the three choice lists are rebuilt strictly in
            // cascade order, categories, then HTTP methods, then paths, because each rebuild
            // filters on the selections that the previous one restores. Save availability is then
            // rechecked, as the required selections may now be missing from the lists.
            set
            {
                if (Equals(_serviceInformation, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ServiceInformation));
                _serviceInformation = value;
                OnPropertyChanged(nameof(ServiceInformation));

                PopulateAvailableCategories();
                PopulateAvailableHttpMethodsForSelectedRestCategory();
                PopulateAvailableRestPathsForSelectedHttpMethod();

                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private ChangeMonitor _changeMonitor;

        /// <summary>
        /// Created in the constructor and stopped by the paired cleanup action; SaveComponent and
        /// InitializeModel pause it around reloads so that the property changes those reloads make
        /// are not taken as user edits.
        /// </summary>
        public ChangeMonitor ChangeMonitor
        {
            get { return _changeMonitor; }
            set
            {
                if (Equals(_changeMonitor, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ChangeMonitor));
                _changeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        private IRestServiceProcessDefinition _modelDefinition;

        public IRestServiceProcessDefinition ModelDefinition
        {
            get
            {
                return _modelDefinition;
            }
            // Every property derived from the model raises its changing notice first, because all
            // of them read through ModelDefinition and all change together when it is replaced.
            private set
            {
                OnPropertyChanging(nameof(OperatingContext));
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(Name));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(Description));
                OnPropertyChanging(nameof(SelectedReference));
                OnPropertyChanging(nameof(SelectedServiceAddress));
                OnPropertyChanging(nameof(SelectedRestCategory));
                OnPropertyChanging(nameof(SelectedHttpMethod));
                OnPropertyChanging(nameof(SelectedPath));
                OnPropertyChanging(nameof(SelectedMethodName));
                OnPropertyChanging(nameof(SelectedBaseUrl));
                OnPropertyChanging(nameof(IsRenravelWebService));
                OnPropertyChanging(nameof(ModelDefinition));

                // Reference comparison, not value equality: RefreshUiCollections always assigns a
                // fresh clone, so every reload counts as a change and re-notifies all fourteen
                // dependent properties.
                if (ReferenceEquals(_modelDefinition, value))
                {
                    return;
                }

                // Only the field is written here; the setter owns the notifications around it,
                // while InitializeEditor calls BindModelDefinition directly and raises none.
                BindModelDefinition(value);

                OnPropertyChanged(nameof(OperatingContext));
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(SelectedReference));
                OnPropertyChanged(nameof(SelectedServiceAddress));
                OnPropertyChanged(nameof(SelectedRestCategory));
                OnPropertyChanged(nameof(SelectedHttpMethod));
                OnPropertyChanged(nameof(SelectedPath));
                OnPropertyChanged(nameof(SelectedMethodName));
                OnPropertyChanged(nameof(SelectedBaseUrl));
                OnPropertyChanged(nameof(IsRenravelWebService));
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        private DelegateCommand _navigateToOwnerModelCommand;

        public DelegateCommand NavigateToOwnerModelCommand
        {
            get
            {
                return _navigateToOwnerModelCommand;
            }
            set
            {
                if (Equals(NavigateToOwnerModelCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(NavigateToOwnerModelCommand));
                _navigateToOwnerModelCommand = value;
                OnPropertyChanged(nameof(NavigateToOwnerModelCommand));
            }
        }

        private DelegateCommand _refreshDetailsCommand;

        /// <summary>
        /// Backed by _refreshDetailsCommand and wired in ConfigureCommands to
        /// ExecuteRefreshDetailsCommand, which re-reads the service description with retrieval
        /// turned on and then switches the editor into edit mode.
        /// </summary>
        public DelegateCommand EnableProcessEditCommand
        {
            get
            {
                return _refreshDetailsCommand;
            }
            set
            {
                if (Equals(EnableProcessEditCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(EnableProcessEditCommand));
                _refreshDetailsCommand = value;
                OnPropertyChanged(nameof(EnableProcessEditCommand));
            }
        }

        private DelegateCommand _showNewDataTransfersCommand;

        public DelegateCommand ShowNewDataTransfersCommand
        {
            get
            {
                return _showNewDataTransfersCommand;
            }
            set
            {
                if (Equals(ShowNewDataTransfersCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ShowNewDataTransfersCommand));
                _showNewDataTransfersCommand = value;
                OnPropertyChanged(nameof(ShowNewDataTransfersCommand));
            }
        }

        private DelegateCommand _showDataTransfersErrorsCommand;

        public DelegateCommand ShowDataTransfersErrorsCommand
        {
            get
            {
                return _showDataTransfersErrorsCommand;
            }
            set
            {
                if (Equals(ShowDataTransfersErrorsCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ShowDataTransfersErrorsCommand));
                _showDataTransfersErrorsCommand = value;
                OnPropertyChanged(nameof(ShowDataTransfersErrorsCommand));
            }
        }

        /// <summary>
        /// The instance is never replaced, only cleared and refilled by PopulateAvailableTypes, so
        /// anything holding this reference sees each rebuild; FindTypeItem searches it, so it must
        /// be rebuilt before parameters are created.
        /// </summary>
        private readonly ObservableCollection<ParameterTypeItem> _availableTypes = new ObservableCollection<ParameterTypeItem>();

        public ObservableCollection<ParameterTypeItem> AvailableTypes
        {
            get { return _availableTypes; }
        }

        /// <summary>
        /// True only for a non-null generation result with at least one error; a result that has
        /// warnings but no errors reports false here, though ShowDataTransfersErrorsCommand still
        /// enables for it.
        /// </summary>
        public bool IsDataTransferGenerationError
        {
            get { return _dataTransferGenerationResult != null && _dataTransferGenerationResult.Errors.IsNotEmpty(); }
        }

        /// <summary>
        /// Rebuilt in place by PopulateDeclaredDataTypes; after each rebuild its last entry is an
        /// InvalidTypeDefinition, which FindTypeItem falls back to when no real type matches.
        /// </summary>
        private readonly IList<ITypeDefinition> _declaredDataTypes = new List<ITypeDefinition>();

        public IList<ITypeDefinition> DeclaredDataTypes
        {
            get { return _declaredDataTypes; }
        }

        /// <summary>
        /// Reads and writes straight through ModelDefinition, so a model must be bound before this
        /// is used; SelectedMethodName also writes here when the name is still empty.
        /// </summary>
        public string Name
        {
            get { return ModelDefinition.Name; }
            set
            {
                OnPropertyChanging(nameof(Name));

                // Ordinal comparison, so a change of letter case alone counts as a new name and
                // re-enables Save.
                if (string.Equals(Name, value, StringComparison.Ordinal)) 
                {
                    return;
                }

                ModelDefinition.Name = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Namespace
        {
            // Read-only here; the namespace comes from the bound definition and is not editable in
            // this editor.
            get { return ModelDefinition.Namespace.Name; }
        }

        public string Description
        {
            get { return ModelDefinition.Description; }
            set
            {
                OnPropertyChanging(nameof(Description));

                if (string.Equals(Description, value, StringComparison.Ordinal)) 
                {
                    return;
                }

                ModelDefinition.Description = value;
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Description));
            }
        }

        public IRestServiceReferenceDefinition SelectedReference
        {
            // Returns null when the model's ServiceReference is missing or is not a REST
            // reference, since the cast uses as.
            get { return ModelDefinition.ServiceReference as IRestServiceReferenceDefinition; }
            set
            {
                OnPropertyChanging(nameof(SelectedReference));

                if (Equals(SelectedReference, value))
                {
                    return;
                }

                ModelDefinition.ServiceReference = value;
                // A new reference means a new set of addresses, so the address list is rebuilt
                // from it; that step reads SelectedReference.ServiceAddresses and therefore
                // expects the assigned reference to be non-null.
                PerformGeneralReferenceAndAddressModelUpdates();
                OnPropertyChanged(nameof(SelectedReference));
            }
        }

        private ObservableCollection<string> _availableRestCategories;

        public ObservableCollection<string> AvailableRestCategories
        {
            get
            {
                return _availableRestCategories;
            }
            set
            {
                OnPropertyChanging(nameof(AvailableRestCategories));

                if (Equals(AvailableRestCategories, value))
                {
                    return;
                }

                _availableRestCategories = value;
                OnPropertyChanged(nameof(AvailableRestCategories));
            }
        }

        private ObservableCollection<IServiceAddress> _availableServiceAddresses;

        public ObservableCollection<IServiceAddress> AvailableServiceAddresses
        {
            get
            {
                return _availableServiceAddresses;
            }
            set
            {
                OnPropertyChanging(nameof(AvailableServiceAddresses));

                if (Equals(AvailableServiceAddresses, value))
                {
                    return;
                }

                _availableServiceAddresses = value;
                OnPropertyChanged(nameof(AvailableServiceAddresses));
            }
        }

        public IServiceAddress SelectedServiceAddress
        {
            get 
            { 
                // Goes through ServiceAddressProcessReference, so the model must carry that object
                // even before any address is chosen.
                return ModelDefinition.ServiceAddressProcessReference.ServiceAddress; 
            }
            set
            {
                OnPropertyChanging(nameof(SelectedServiceAddress));

                if (Equals(SelectedServiceAddress, value))
                {
                    return;
                }

                ModelDefinition.ServiceAddressProcessReference.ServiceAddress = value;

                // Only a real address starts the background LoadServiceInformation; clearing the
                // address to null stores the null and leaves the loaded lists as they are.
                if (value != null)
                {
                    LoadServiceInformation();
                    SaveCommand.RaiseCanExecuteChanged();
                }

                OnPropertyChanged(nameof(SelectedServiceAddress));
            }
        }

        public string SelectedRestCategory
        {
            get
            {
                return ModelDefinition.RestCategory;
            }
            set
            {
                OnPropertyChanging(nameof(SelectedRestCategory));

                if (String.Equals(SelectedRestCategory, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Changing the category invalidates the HTTP method and path beneath it. For
                // example, going from category A to B rebuilds the methods for B, then setting
                // SelectedHttpMethod to null stores null, empties the path list and clears
                // SelectedPath, which resolves no REST method and clears the parameters. The path
                // list is then rebuilt once more for B with no method, so it stays empty.
                ModelDefinition.RestCategory = value;

                PopulateAvailableHttpMethodsForSelectedRestCategory();
                
                SelectedHttpMethod = null;
                PopulateAvailableRestPathsForSelectedHttpMethod();
                SaveCommand.RaiseCanExecuteChanged();

                OnPropertyChanged(nameof(SelectedRestCategory));
            }
        }

        private ObservableCollection<string> _availableHttpMethodCategories;

        public ObservableCollection<string> AvailableHttpMethods
        {
            get
            {
                return _availableHttpMethodCategories;
            }
            set
            {
                OnPropertyChanging(nameof(AvailableHttpMethods));

                if (Equals(AvailableHttpMethods, value))
                {
                    return;
                }

                _availableHttpMethodCategories = value;
                OnPropertyChanged(nameof(AvailableHttpMethods));
            }
        }

        public string SelectedHttpMethod
        {
            get
            {
                return ModelDefinition.HttpMethod;
            }
            set
            {
                OnPropertyChanging(nameof(SelectedHttpMethod));

                if (String.Equals(SelectedHttpMethod, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The path list is refiltered for the new method, and then the old path is
                // cleared; clearing a previously set path runs FindRestMethod and so resets the
                // resolved method.
                ModelDefinition.HttpMethod = value;

                PopulateAvailableRestPathsForSelectedHttpMethod();
                SelectedPath = null;

                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedHttpMethod));
            }
        }

        private ObservableCollection<string> _availableRestPaths;

        public ObservableCollection<string> AvailableRestPaths
        {
            get
            {
                return _availableRestPaths;
            }
            set
            {
                OnPropertyChanging(nameof(AvailableRestPaths));

                if (Equals(AvailableRestPaths, value))
                {
                    return;
                }

                _availableRestPaths = value;
                OnPropertyChanged(nameof(AvailableRestPaths));
            }
        }

        public string SelectedPath
        {
            get
            {
                return ModelDefinition.Path;
            }
            set
            {
                OnPropertyChanging(nameof(SelectedPath));

                if (String.Equals(SelectedPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The path is the last selection in the cascade, so storing it lets FindRestMethod
                // resolve a RestMethod from ServiceInformation and the model; assigning that
                // result starts the whole parameter regeneration in SelectedRestMethodInformation.
                ModelDefinition.Path = value;
                
                SelectedRestMethodInformation = FindRestMethod();
                
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedPath));
            }
        }

        public string SelectedMethodName
        {
            get
            {
                return ModelDefinition.MethodName;
            }
            set
            {
                OnPropertyChanging(nameof(SelectedMethodName));

                if (String.Equals(SelectedMethodName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Normally set from the resolved RestMethod, not typed by the user.
                ModelDefinition.MethodName = value;
                
                // A process without a name takes the method name, so choosing a path on a fresh
                // definition whose method is named getOrders also sets Name to getOrders; an
                // existing name is left alone.
                if (string.IsNullOrEmpty(Name))
                {
                    Name = value;
                }
                
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedMethodName));
            }
        }

        public string SelectedBaseUrl
        {
            get
            {
                // Copied from ServiceInformation.BaseUrl whenever the resolved method changes, so
                // it follows the loaded description rather than the reference.
                return ModelDefinition.BaseUrl;
            }
            set
            {
                OnPropertyChanging(nameof(SelectedBaseUrl));

                if (String.Equals(SelectedBaseUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.BaseUrl = value;

                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedBaseUrl));
            }
        }

        public bool IsRenravelWebService
        {
            get
            {
                // Stored on the model and set from DetermineIsRenravelWebService before parameters
                // are rebuilt, because FindTypeItem and CreateInputOrOutputParameter read it to
                // choose type mappings and nullability.
                return ModelDefinition.IsRenravelWebService;
            }
            set
            {
                OnPropertyChanging(nameof(IsRenravelWebService));

                if (IsRenravelWebService == value)
                {
                    return;
                }

                ModelDefinition.IsRenravelWebService = value;

                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsRenravelWebService));
            }
        }

        private RestMethod _selectedRestMethodInformation;

        public RestMethod SelectedRestMethodInformation
        {
            get
            {
                return _selectedRestMethodInformation;
            }
            set
            {
                // Equality check first, so re-resolving to an equal method leaves the existing
                // parameters untouched; only a different result regenerates them.
                if (Equals(_selectedRestMethodInformation, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedRestMethodInformation));
                _selectedRestMethodInformation = value;
                OnPropertyChanged(nameof(SelectedRestMethodInformation));

                // Method name, base URL, service flag and operation id are copied first because
                // later steps read them; with a null method the name and operation id become null.
                SelectedMethodName = SelectedRestMethodInformation?.Name;
                SelectedBaseUrl = ServiceInformation?.BaseUrl;
                IsRenravelWebService = DetermineIsRenravelWebService();
                ModelDefinition.OperationId = SelectedRestMethodInformation?.OperationId;

                // Order matters: generation must run before PopulateAvailableTypes so the
                // generated transfers become type items, and the type list must be complete before
                // any parameter is created, since FindTypeItem resolves each parameter's type from
                // it. The three parameter collections are emptied before repopulating, so
                // parameters never accumulate across selections. With a null method the only
                // parameter left is the Validations output that PopulateOutputParameters always
                // adds.
                RunDataTransferGeneration();
                PopulateAvailableTypes();
                ModelDefinition.InputParameters.RemoveAll();
                ModelDefinition.OutputParameters.RemoveAll();
                ModelDefinition.RestSecurityParameters.RemoveAll();
                PopulateInputParameters();
                PopulateOutputParameters();
                PopulateSecurityProperties();
                // The sub-views are navigated to afterwards so they display the freshly rebuilt
                // parameters.
                PopulateParameterSubView();
                PopulateSecurityParametersSubView();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public RestServiceProcessEditorViewModel(IRestServiceProcessEditorView view)
            : base(view)
        {
            // The lists start empty rather than null so the Populate helpers can Clear and
            // AddRange them without null checks.
            AvailableServiceAddresses = new ObservableCollection<IServiceAddress>();
            AvailableRestCategories = new ObservableCollection<string>();
            AvailableHttpMethods = new ObservableCollection<string>();
            AvailableRestPaths = new ObservableCollection<string>();

            // Each AutoCleanupAction pairs a setup with its undo; here creating the monitor is
            // paired with stopping it.
            AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this), () => ChangeMonitor.StopMonitoring());
            // Only these six user selections are monitored; SelectedMethodName, SelectedBaseUrl
            // and IsRenravelWebService are derived from them and are not watched on their own.
            ChangeMonitor.MonitorProperties<RestServiceProcessEditorViewModel>(
                this,
                model => model.Name,
                model => model.Description,
                model => model.SelectedServiceAddress,
                model => model.SelectedRestCategory,
                model => model.SelectedHttpMethod,
                model => model.SelectedPath
            );

            AutoCleanupAction(() => ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent, () => ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            // Called on every navigation to this view, whether the view is new or reused.
            var parameters = new RestServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            LibraryDefinition = LibraryDefinitionService.Current.FindById(parameters.LibraryId);

            // A view that has not yet bound a model loads or creates one; a reused view is
            // reloaded only when the stored data is newer than the last load, the user has no
            // unsaved edits and the process has been saved at least once. For example, a last
            // known timestamp of 100 against a current one of 120, with a clean and previously
            // saved editor, triggers TryRefresh.
            if (ModelDefinition == null)
            {
                InitializeEditor(parameters);        
            } 
            else if (_lastKnownBackEndUpdateTimestamp < GetLatestUpdateTimestamp() && !IsDirty && !HasNeverBeenSaved)
            {
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }

            // Declared types are rebuilt and the timestamp reset on every navigation. A dirty
            // editor therefore records the newer timestamp without reloading, and that update will
            // not trigger a reload on a later visit.
            PopulateDeclaredDataTypes();
            ResetBackEndUpdateTimestamp();
        }

        /// <summary>
        /// Save needs unsaved changes, an unlocked component on its latest version, a non-blank
        /// name and all five service selections: address, category, HTTP method, path and method
        /// name. The base URL and parameters are not checked.
        /// </summary>
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            if (!ignoreDirty && !IsDirty)
            {
                return false;
            }

            if (!IsDirty 
                || IsLocked 
                || String.IsNullOrWhiteSpace(Name) 
                || string.IsNullOrEmpty(SelectedHttpMethod) 
                || string.IsNullOrEmpty(SelectedRestCategory)
                || SelectedServiceAddress == null
                || string.IsNullOrEmpty(SelectedPath)
                || string.IsNullOrEmpty(SelectedMethodName)
                || !IsLatestVersion)
            {
                return false;
            }

            return true;
        }

        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <summary>
        /// Unlike TryRefresh there is no null check here, so the stored definition must exist;
        /// SaveComponent calls this right after the save, when it does.
        /// </summary>
        public void RefreshModel()
        {
            //get fresh copy from DB
            _sourceDefinition = RestServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);

            //replace, then refresh GUI
            RefreshUiCollections();
            // Resetting the timestamp after reloading keeps this editor's own save from looking
            // like an outside change on the next InitializeModel.
            ResetBackEndUpdateTimestamp();
        }

        public void Save()
        {
            // The wait cursor is held for the whole save and released when the using block ends.
            using (WaitCursor.StartWait())
            {
                IsSaving = true;

                OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);

                // Generated data transfers are written before the process that uses them as
                // parameter types; the helper then saves the model and calls SaveComponent, which
                // reloads it.
                SaveDataTransferDefinitions();
                new RefactorableModelSaveHelper(OperatingContext).Save(ModelDefinition, SaveComponent);

                IsSaving = false;
                IsEditMode = false; 
            }
        }

        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var parameters = new RestServiceProcessEditorNavigationParameters(navigationContext.Parameters);
            // Prism reuses this view only for the same process id; the comparison reads
            // ModelDefinition, so a model must already be bound.
            return (ModelDefinition.Id == parameters.ServiceProcessId);
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // note : DelegateCommand defaults to a command which can always be executed.
            NavigateToOwnerModelCommand = new DelegateCommand(ExecuteNavigateToOwnerModelCommand);
            EnableProcessEditCommand = new DelegateCommand(ExecuteRefreshDetailsCommand);
            // Both show commands have can-execute predicates tied to the generation result, so
            // every change to that result is followed by RaiseCanExecuteChanged on them.
            ShowNewDataTransfersCommand = new DelegateCommand(ExecuteShowDataTransferGenerationResult, CanShowDataTransferGenerationResult);
            ShowDataTransfersErrorsCommand = new DelegateCommand(ExecuteShowDataTransferErrors, CanShowDataTransferErrors);
        }

        protected override void ExecuteSaveCommand()
        {
            // A duplicate name shows a warning dialog and stops the save without any other change.
            if (IsUnique())
            {
                Save();
            }
        }

        protected override bool CanExecuteSaveCommand()
        {
            return CanExecuteSaveCommand(false);
        }

        protected override bool TryRefresh()
        {
            //get fresh copy from DB if it exists
            _sourceDefinition = RestServiceProcessDefinitionService.Current.FindById(ModelDefinition.Id);

            if (_sourceDefinition == null)
            {
                return false;
            }

            //replace, then refresh GUI
            RefreshUiCollections();
            return true;
        }

        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Merges the source into the existing working copy in place instead of replacing it,
            // then rebuilds type lists and refreshes the parameter sub-views so they reflect the
            // merged state.
            ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
            PerformGeneralUiUpdatesBasedOnChanges();
        }

        private void BindModelDefinition(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            // Writes the field with no notifications; the ModelDefinition setter raises them
            // around this call, and InitializeEditor uses it before the view shows anything.
            _modelDefinition = restServiceProcessDefinition;
        }

        #region helpers

        private void PerformGeneralReferenceAndAddressModelUpdates()
        {
            // The address list is rebuilt from the selected reference while the stored address is
            // kept. Reassigning it restores the selection if it changed during the refill; when it
            // still equals the model's address the setter returns early and no reload starts.
            var originalSelectedAddress = SelectedServiceAddress;

            AvailableServiceAddresses.Clear();

            AvailableServiceAddresses.AddRange(SelectedReference.ServiceAddresses);

            SelectedServiceAddress = originalSelectedAddress;
        }

        private void SaveComponent(Identifier modelDefinitionId)
        {
            // Called back by RefactorableModelSaveHelper once the model id is known; after the
            // base save the editor reloads the stored copy with the monitor paused, so the reload
            // does not mark it dirty again.
            base.SaveComponent(modelDefinitionId);

            // reset the state of the model
            ChangeMonitor.Pause();

            RefreshModel();

            ChangeMonitor.Resume();
        }

        private void PopulateParameterSubView()
        {
            // Navigating the parameter region passes a setup callback that links the sub-view back
            // to this editor, gives it the current type list and refreshes it from the model.
            NavigationService.Current.NavigateTo<IRestParameterListEditorViewModel>(RegionManager, RegionNames.ServiceParameterRegion,
                model =>
                {
                    model.SourceEditor = this;
                    model.AvailableTypes = AvailableTypes;
                    model.Refresh(ModelDefinition);
                });
        }

        private void PopulateSecurityParametersSubView()
        {
            // Same pattern for the security region; no type list is passed, as security parameters
            // only refer to security definitions by id.
            NavigationService.Current.NavigateTo<IRestProcessSecurityListEditorViewModel>(RegionManager, RegionNames.SecurityListRegion,
                model =>
                {
                    model.SourceEditor = this;
                    model.Refresh(ModelDefinition);
                });
        }

        private void SaveDataTransferDefinitions()
        {
            // Only runs when generation produced at least one transfer; otherwise the result and
            // the commands are left unchanged.
            if (_dataTransferGenerationResult != null
                && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                // Candidates are the parameter types actually used by inputs and outputs; the
                // HashSet keeps each once, so three parameters of one type add a single candidate.
                // The service then picks the generated transfers reachable from them, in an order
                // where dependencies come first.
                var dependencyCandidates = new HashSet<IIdentifierProvider>();
                dependencyCandidates.AddRange(ModelDefinition.InputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));
                dependencyCandidates.AddRange(ModelDefinition.OutputParameters.Select(parameter => parameter.ParameterTypeItem.ParameterType));

                var dataTransfersToSave = RestServiceProcessDefinitionService.Current
                                                                             .ExtractGeneratedDataTransferDefinitionsInDependencyOrder(dependencyCandidates, _dataTransferGenerationResult);

                if (dataTransfersToSave.IsNotEmpty())
                {
                    // Every written transfer is then put under version control tracking one by
                    // one.
                    DataTransferDefinitionService.Current.SaveAll(dataTransfersToSave, OperatingContext, null);

                    foreach (var dataTransfer in dataTransfersToSave)
                    {
                        EnableVersionControlTracking(dataTransfer);
                    }
                }

                // The result is cleared even when nothing needed saving, so unused generated
                // transfers are dropped, and the show commands and error flag are updated to
                // match.
                _dataTransferGenerationResult = null;

                ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
                ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsDataTransferGenerationError));
            }
        }

        private void InitializeEditor(RestServiceProcessEditorNavigationParameters navigationParameters)
        {
            //entity definition not currently bound to the editor, so lets get one loaded
            var serviceProcessId = navigationParameters.ServiceProcessId;

            //see if we already have this entity definition, if not then create a new one
            _sourceDefinition = RestServiceProcessDefinitionService.Current.FindById(serviceProcessId);

            // An existing definition is cloned and opened read-only, with its type lists and both
            // sub-views filled at once; the ModelDefinition setter is bypassed, so no
            // notifications are raised.
            if (_sourceDefinition != null)
            {
                IsEditMode = false;
                BindModelDefinition((IRestServiceProcessDefinition)_sourceDefinition.Clone());

                PopulateDeclaredDataTypes();
                PopulateAvailableTypes();
                PopulateParameterSubView();
                PopulateSecurityParametersSubView();
            }
            else
            {
                // A missing definition means a new one: it is created in the library from the
                // navigation parameters, and its reference is set through SelectedReference so the
                // address list gets filled. Marking it dirty and never saved lets Save enable once
                // the required fields are set, and keeps InitializeModel from trying to reload it.
                var libraryDefinition = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);
                var serviceReference = RestServiceReferenceDefinitionService.Current.FindById(navigationParameters.ServiceReferenceId);

                IsEditMode = true;
                BindModelDefinition(new RestServiceProcessDefinition(null, serviceProcessId, libraryDefinition.LibraryDco));
                SelectedReference = serviceReference;
                IsDirty = true;
                HasNeverBeenSaved = true;
            }
        }

        private void PerformGeneralUiUpdatesBasedOnChanges()
        {
            // Declared types must come first, because PopulateAvailableTypes builds its items from
            // them, and the sub-views need the final type list.
            PopulateDeclaredDataTypes();
            PopulateAvailableTypes();
            RefreshParameterSubViews();
        }

        private void RefreshParameterSubViews()
        {
            var regionName = RegionNames.ServiceParameterRegion;

            // Only parameter list editors already present in the region are updated; the security
            // list sub-view is not refreshed here.
            foreach (var parameterListEditor in RegionManager.Regions[regionName].Views.OfType<IRestParameterListEditorViewModel>())
            {
                parameterListEditor.AvailableTypes = AvailableTypes;
                parameterListEditor.Refresh(ModelDefinition);
            }
        }

        private void ExecuteNavigateToOwnerModelCommand()
        {
            ModelNavigationService.Current.Navigate(ModelDefinition.ServiceReference, OperatingContext);
        }

        private void ExecuteRefreshDetailsCommand()
        {
            // The try block only covers starting the background task; a failure inside the worker
            // is reported through onError, which also releases the wait cursor.
            try
            {
                WaitCursor.StartWait();
                
                BackgroundTaskUtil.ExecuteAsync(

                    backgroundWorker: () =>
                        {
                            // Without downloaded description content there is nothing to parse, so
                            // a warning is shown and the worker ends without changing the editor.
                            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
                            {
                                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                                                                       "Open API Document not found", "Please refresh the service URL in the reference tab");
                                return;
                            }

                            // doRetrieve is true here, unlike LoadServiceInformation; the result
                            // is applied on the UI thread through the dispatcher.
                            var serviceInformation = RetrieveServicesInformation(doRetrieve: true);

                            Dispatcher.ExecAction(
                                () =>
                                    {
                                        // The addresses are rebuilt first, then the new
                                        // information rebuilds the cascade, then the method is
                                        // re-resolved against it; the setter regenerates
                                        // parameters only if that method differs from the current
                                        // one.
                                        PerformGeneralReferenceAndAddressModelUpdates();
                                        ServiceInformation = serviceInformation;
                                        SelectedRestMethodInformation = FindRestMethod();
                                        IsEditMode = true;
                                    });
                        },

                    onSuccess: () => { WaitCursor.EndWait(); },

                    onError: (exception) => { WaitCursor.EndWait(); });
            }
            catch (Exception)
            {
                WaitCursor.EndWait();
                throw;
            }
        }

        private void LoadServiceInformation()
        {
            try
            {
                WaitCursor.StartWait();

                BackgroundTaskUtil.ExecuteAsync(

                    backgroundWorker: () =>
                        {
                            if (string.IsNullOrEmpty(SelectedServiceAddress.Content))
                            {
                                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                                                                       "Open API Document not found", "Please refresh the service URL in the reference tab");
                                return;
                            }

                            // Here doRetrieve is false. Setting ServiceInformation rebuilds the
                            // choice lists but does not re-resolve the REST method, so existing
                            // parameters stay as they are.
                            var serviceInformation = RetrieveServicesInformation(doRetrieve: false);

                            Dispatcher.ExecAction(
                                () =>
                                    {
                                        // IsInitializing is set before the information is applied,
                                        // and it is cleared on the UI thread in onSuccess or
                                        // directly in onError.
                                        IsInitializing = true;
                                        ServiceInformation = serviceInformation;
                                    });
                        },

                    onSuccess: () =>
                        {
                            Dispatcher.ExecAction(
                                () =>
                                    {
                                        WaitCursor.EndWait();
                                        IsInitializing = false;
                                    });
                        },

                    onError: (exception) =>
                        {
                            WaitCursor.EndWait();
                            IsInitializing = false;
                        });
            }
            catch (Exception)
            {
                WaitCursor.EndWait();
                throw;
            }
        }

        private RestServiceInformation RetrieveServicesInformation(bool doRetrieve)
        {
            // Runs on the background worker and reads the current selections; the address supplies
            // both its id and the stored description content.
            var information = RestServiceReferenceDefinitionService.Current.RetrieveRestServiceInformation(
                SelectedReference,
                SelectedServiceAddress.Id,
                SelectedServiceAddress.Content,
                doRetrieve);

            // Operation ids already used by other processes on the same reference are removed from
            // the offer. For example, if process A uses operation x with method getX and this
            // process has method getY, x is removed. This process keeps its own method because its
            // MethodName matches, while a new process with no method name excludes all of them.
            var existingProcesses = RestServiceProcessDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                                                                       .Where(model => Equals(model.ServiceReference, SelectedReference) && model.MethodName != SelectedMethodName)
                                                                       .Select(model => model.OperationId)
                                                                       .ToList();

            information.RestMethods.RemoveAll(method => existingProcesses.Contains(method.OperationId));

            return information;
        }

        private void RunDataTransferGeneration()
        {
            // Without a resolved method there is nothing to generate, so the old result is
            // discarded.
            if (SelectedRestMethodInformation != null)
            {
                _dataTransferGenerationResult = RestServiceProcessDefinitionService.Current.GenerateDataTransferDefinitions(
                                                                SelectedRestMethodInformation,
                                                                SelectedReference,
                                                                ServiceInformation,
                                                                OperatingContext);
            }
            else
            {
                _dataTransferGenerationResult = null;
            }

            // The error flag and both show commands are refreshed after either outcome.
            OnPropertyChanged(nameof(IsDataTransferGenerationError));
            ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
            ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
        }

        private void ResetBackEndUpdateTimestamp()
        {
            _lastKnownBackEndUpdateTimestamp = GetLatestUpdateTimestamp();
        }

        private long GetLatestUpdateTimestamp()
        {
            // Takes the later of the two services' timestamps. For example, 200 for processes and
            // 250 for data transfers gives 250, so a data transfer saved later at 260 also makes
            // the editor stale.
            return Math.Max(RestServiceProcessDefinitionService.Current.LastUpdateTimestamp, DataTransferDefinitionService.Current.LastUpdateTimestamp);
        }

        private void RefreshUiCollections()
        {
            // Assigning a clone through the setter keeps _sourceDefinition unedited and
            // re-notifies every dependent property, since a clone is never the same reference.
            ModelDefinition = (IRestServiceProcessDefinition)_sourceDefinition.Clone();
            PerformGeneralUiUpdatesBasedOnChanges();
        }

        private bool IsUnique()
        {
            var restProcessDefinitionService = RestServiceProcessDefinitionService.Current;
            // The service decides duplication using the model and the operating context; this is
            // checked only when saving, not while typing.
            if (restProcessDefinitionService.IsDuplicateName(ModelDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Duplicate name.",
                                           "Review and update the duplicate name.");
                return false;
            }

            return true;
        }

        private void PopulateDeclaredDataTypes()
        {
            var typeDefinitionService = TypeDefinitionService.Current;

            // Declarable types are filtered by IsInAvailableTypeFilter, and one
            // InvalidTypeDefinition is appended last as the fallback entry for unmatched types.
            var availableDeclarableTypes = typeDefinitionService.RetrieveDeclarableDataTypes(OperatingContext)
                                                                .Where(IsInAvailableTypeFilter)
                                                                .ToList();
            availableDeclarableTypes.Add(new InvalidTypeDefinition());

            DeclaredDataTypes.Clear();
            DeclaredDataTypes.AddRange(availableDeclarableTypes);
        }

        private void PopulateAvailableTypes()
        {
            var availableTypeItems = new List<ParameterTypeItem>();

            // Each declared type becomes an item carrying its name, display name and namespace.
            availableTypeItems.AddRange(DeclaredDataTypes.Select(dataType => new ParameterTypeItem(dataType, dataType.Name, dataType.DisplayName, dataType.Namespace)));

            if (_dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                // Generated but unsaved transfers from the current result are offered too, so
                // parameters can refer to them before they exist in storage.
                foreach (var generatedDataTransfer in _dataTransferGenerationResult.GeneratedDataTransferMap.Keys)
                {
                    var dataTransferAsTypeItem = new ParameterTypeItem(generatedDataTransfer, generatedDataTransfer.Name, generatedDataTransfer.DisplayName, generatedDataTransfer.Namespace);
                    availableTypeItems.Add(dataTransferAsTypeItem);
                }
            }

            AvailableTypes.Clear();
            // The combined list is sorted by display name, so declared and generated types are
            // mixed in one alphabetical list.
            AvailableTypes.AddRange(availableTypeItems.OrderBy(availableType => availableType.DisplayName));
        }

        private void PopulateAvailableCategories()
        {
            // want to have these defaults after we rebind...
            var currentSelectedRestCategory = SelectedRestCategory;
            var currentSelectedHttpMethod = SelectedHttpMethod;
            var currentSelectedPath = SelectedPath;

            AvailableRestCategories.Clear();

            if (ServiceInformation != null)
            {
                // Categories are the distinct categories of all loaded methods, in sorted order;
                // with no information the list stays empty.
                var restCategories = ServiceInformation.RestMethods.Select(restMethod => restMethod.Category).Distinct().OrderBy(restCategory => restCategory);

                AvailableRestCategories.AddRange(restCategories);
            }

            // reset back to the defaults
            SelectedRestCategory = currentSelectedRestCategory;
            SelectedHttpMethod = currentSelectedHttpMethod;
            SelectedPath = currentSelectedPath;
        }

        private void PopulateAvailableHttpMethodsForSelectedRestCategory()
        {
            var currentSelectedHttpMethod = SelectedHttpMethod;
            var currentSelectedPath = SelectedPath;

            AvailableHttpMethods.Clear();

            if (ServiceInformation != null && SelectedRestCategory.IsNotEmpty())
            {
                // HTTP methods are limited to those that occur in the selected category, without
                // duplicates and sorted; an empty category leaves the list empty.
                var restMethods = ServiceInformation.RestMethods.Where(restMethod => restMethod.Category == SelectedRestCategory).Select(restMethod => restMethod.HttpMethod).Distinct().OrderBy(httpMethod => httpMethod);

                AvailableHttpMethods.AddRange(restMethods);
            }

            // reset back to the defaults
            SelectedHttpMethod = currentSelectedHttpMethod;
            SelectedPath = currentSelectedPath;
        }

        private void PopulateAvailableRestPathsForSelectedHttpMethod()
        {
            var currentSelectedPath = SelectedPath;

            AvailableRestPaths.Clear();

            if (ServiceInformation != null && SelectedRestCategory.IsNotEmpty() && SelectedHttpMethod.IsNotEmpty())
            {
                // Paths must match both the selected category and the HTTP method; missing either
                // selection leaves the list empty.
                var restPaths = ServiceInformation.RestMethods.Where(restMethod => restMethod.Category == SelectedRestCategory && restMethod.HttpMethod == SelectedHttpMethod).Select(restMethod => restMethod.Path).Distinct().OrderBy(restPath => restPath);

                AvailableRestPaths.AddRange(restPaths);
            }

            // reset back to the defaults
            SelectedPath = currentSelectedPath;
        }

        private RestMethod FindRestMethod()
        {
            // Resolution is left to the service, which receives the loaded information and the
            // model holding the current category, method and path.
            return RestServiceProcessDefinitionService.Current.FindReferencedRestMethod(ServiceInformation, ModelDefinition);
        }

        private void PopulateOutputParameters()
        {
            ParameterTypeItem validationListParameterType;
            // Outputs are taken from the service only when the method declares some; otherwise any
            // existing outputs are removed.
            if (SelectedRestMethodInformation != null && SelectedRestMethodInformation.Outputs.IsNotEmpty())
            {
                //method get outputs
                var outputs = RestServiceProcessDefinitionService.Current.DetermineOutputs(SelectedRestMethodInformation, ServiceInformation);

                //output getting mapped
                CreateInputsOrOutputsParametersForLambda(outputs, RestProcessParameterType.Output, ModelDefinition.OutputParameters);
            }
            else
            {
                ModelDefinition.OutputParameters.RemoveAll();
            }

            // Every process gets an extra Validations output, a required list of ValidationResult,
            // even when the method has no outputs. A method with two outputs therefore ends up
            // with three output parameters.
            validationListParameterType = FindTypeItem("ValidationResult");

            ModelDefinition.OutputParameters.Add(
                new RestServiceProcessParameter(ModelDefinition, RestProcessParameterType.Output)
                    {
                        Name = "Validations",
                        ParameterTypeItem = validationListParameterType,
                        DataType = validationListParameterType.DetermineSanitizedDataType(true, false),
                        Classification = VariableClassificationType.List,
                        IsOptional = false
                    });
        }

        private void PopulateSecurityProperties()
        {
            // Each security property the method declares is matched by its ContactName against the
            // reference's master security definitions by ContractName. Properties with no matching
            // definition are skipped, and SingleOrDefault throws if more than one definition
            // matches.
            if (SelectedRestMethodInformation != null && SelectedRestMethodInformation.RestSecurityProperties.IsNotEmpty() && SelectedReference != null)
            {
                foreach (var restSecurity in SelectedRestMethodInformation.RestSecurityProperties)
                {
                    var securityDefinition = SelectedReference.MasterRestSecurityDefinitions.SingleOrDefault(security => security.ContractName == restSecurity.ContactName);
                    if (securityDefinition != null)
                    {
                        // The parameter stores only the id of the master definition, linked to
                        // this process.
                        var restSecurityParameter = new RestSecurityParameter(securityDefinition.Id, ModelDefinition);
                        ModelDefinition.RestSecurityParameters.Add(restSecurityParameter);
                    }

                }
            }
        }

        #region create input part

        private void PopulateInputParameters()
        {
            // Inputs are built only when at least one content, form, query or path input exists;
            // header inputs are added only together with one of these.
            if (SelectedRestMethodInformation?.ContentInputs.IsNotEmpty() == true ||
                SelectedRestMethodInformation?.FormInputs.IsNotEmpty() == true ||
                SelectedRestMethodInformation?.QueryInputs.IsNotEmpty() == true ||
                SelectedRestMethodInformation?.PathInputs.IsNotEmpty() == true
            )
            {
                //get method inputs
                CreateAndDisplayInputs(SelectedRestMethodInformation, RestProcessParameterType.Content);
                CreateAndDisplayInputs(SelectedRestMethodInformation, RestProcessParameterType.Form);
                CreateAndDisplayInputs(SelectedRestMethodInformation, RestProcessParameterType.Query);
                CreateAndDisplayInputs(SelectedRestMethodInformation, RestProcessParameterType.Path);
                CreateAndDisplayInputs(SelectedRestMethodInformation, RestProcessParameterType.Header); 
            }
            else
            {
                ModelDefinition.InputParameters.RemoveAll();
            }
        }

        private void CreateAndDisplayInputs(RestMethod restMethod, RestProcessParameterType type)
        {
            IList<RestProperty> inputProperties = RestServiceProcessDefinitionService.Current.DetermineInputs(restMethod, type, ServiceInformation);
            // The Input flag is combined with the kind, so a query input carries Input | Query and
            // keeps both its direction and its source.
            CreateInputsOrOutputsParametersForLambda(inputProperties, RestProcessParameterType.Input | type, ModelDefinition.InputParameters);
        }

        private void CreateInputsOrOutputsParametersForLambda(IList<RestProperty> restProperties, RestProcessParameterType parameterType, RestServiceProcessParameterCollection parameters)
        {
            // One parameter is appended per property, in the order the service returned them.
            foreach (var property in restProperties)
            {
                var rlsPropParameter = CreateInputOrOutputParameter(property, parameterType);
                parameters.Add(rlsPropParameter);
            }
        }

        private RestServiceProcessParameter CreateInputOrOutputParameter(RestProperty property, RestProcessParameterType parameterType)
        {
            var propertyIsNullable = property.IsNullable;

            // On a service detected as a Renravel web service, a NullableCurrency property is
            // treated as nullable even when the description marks it as required.
            if (!propertyIsNullable && IsRenravelWebService && property.Type == "NullableCurrency")
                propertyIsNullable = true;

            // IsList makes the data type a collection, and required properties become non-optional
            // parameters.
            var isCollection = property.IsList;

            var parameterTypeItem = FindTypeItem(property.Type);

            return new RestServiceProcessParameter(ModelDefinition, parameterType)
            {
                Name = property.VariableName,
                ContractName = property.Name,
                ContractType = property.Type,
                ParameterTypeItem = parameterTypeItem,
                DataType = parameterTypeItem.DetermineSanitizedDataType(isCollection, propertyIsNullable),
                IsOptional = !property.IsRequired
            };
        }

        private ParameterTypeItem FindTypeItem(string typeName)
        {
            // Description type names are matched case-insensitively and mapped to the tool's own
            // type names, for example "long" becomes Integer and "bool" becomes YesNoQuestion;
            // currency and file types are mapped only for Renravel web services.
            switch (typeName.ToLower())
            {
                case "int":
                case "long":
                    typeName = "Integer";
                    break;
                case "string":
                    typeName = "Text";
                    break;
                case "decimal":
                case "double":
                    typeName = "Decimal";
                    break;
                case "date":
                case "datetime":
                    typeName = "Date";
                    break;
                case "bool":
                    typeName = "YesNoQuestion";
                    break;
                case "currency":
                case "nullablecurrency":
                    if (IsRenravelWebService)
                    {
                        typeName = "Currency";
                    }
                    break;
                case "gtcfile":
                    if (IsRenravelWebService)
                    {
                        typeName = "ALDENORFile";
                    }
                    break;
            }

            // Lookup order: a generated or declared data transfer matching the name, then a data
            // type matching the name, then the InvalidTypeDefinition entry.
            var typeItem = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTransfer(typeName));

            if (typeItem == null)
            {
                typeItem = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTypeName(typeName));
            }
            if (typeItem == null)
            {
                typeItem = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.ParameterType is InvalidTypeDefinition);
            }

            return typeItem;
        }

        private bool DetermineIsRenravelWebService()
        {
            // False whenever information or method is missing; otherwise the service inspects both
            // to decide.
            return ServiceInformation != null 
                && SelectedRestMethodInformation != null
                && RestServiceProcessDefinitionService.Current.IsRenravelWebServiceDetected(SelectedRestMethodInformation, ServiceInformation);
        }

        private bool IsInAvailableTypeFilter(ITypeDefinition typeDefinition)
        {
            // Test types and enumeration indicator types are never offered as parameter types.
            if (typeDefinition is TestTypeDefinition || typeDefinition is EnumerationIndicatorTypeDefinition)
            {
                return false;
            }

            // Types without a data transfer model pass; a data transfer passes only when its
            // Originator is this process's service reference, so transfers generated for other
            // references are not offered. ModelDefinition must be bound before this filter runs.
            var dataTypeModel = typeDefinition.ModelDefinition as IDataTransferDefinition;
            return dataTypeModel == null || Equals(dataTypeModel.Originator, ModelDefinition.ServiceReference);
        }

        #endregion

        private void ExecuteShowDataTransferGenerationResult()
        {
            if (_dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
            {
                // Lists the name of each generated transfer in a warning dialog.
                var messages = _dataTransferGenerationResult
                                    .GeneratedDataTransferMap
                                    .Keys
                                    .Select(dataTransfer => dataTransfer.Name)
                                    .ToList();

                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contracts were auto-generated", messages, null, false);
            }
        }

        private bool CanShowDataTransferGenerationResult()
        {
            return _dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty();
        }

        private void ExecuteShowDataTransferErrors()
        {
            var errorMessages = new List<string>();

            // Errors come first and warnings after them in a single dialog list.
            if (CanShowDataTransferErrors())
            {
                if (_dataTransferGenerationResult.Errors.IsNotEmpty())
                {
                    errorMessages.AddRange(_dataTransferGenerationResult.Errors);
                }

                if (_dataTransferGenerationResult.Warnings.IsNotEmpty())
                {
                    errorMessages.AddRange(_dataTransferGenerationResult.Warnings);
                }

                ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "The following Data Contract errors were detected", errorMessages, null, false);
            }
        }

        private bool CanShowDataTransferErrors()
        {
            return _dataTransferGenerationResult != null && (_dataTransferGenerationResult.Errors.IsNotEmpty() || _dataTransferGenerationResult.Warnings.IsNotEmpty());
        }

        /// <summary>
        /// Explicit interface members forward to the base editor's IsSaving and CheckOut, so
        /// callers using the interface share the same state.
        /// </summary>
        bool IModelEditorComponentSource<IRestServiceProcessDefinition>.IsSaving
        {
            get { return IsSaving; }
            set { IsSaving = value; }
        }

        void IModelEditorComponentSource<IRestServiceProcessDefinition>.CheckOut()
        {
            base.CheckOut();
        }

        #endregion
    }
}
