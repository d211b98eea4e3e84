/*
 * Lists a project's service endpoints as either REST categories or gRPC owner models, switching
 * between the two kinds on command. InitializeModel loads data under a wait cursor. LoadData then
 * picks the REST or gRPC loader from IsRestService. Each loader rebuilds its collection only when
 * the collection is null or the process definition service reports a newer update timestamp than
 * the one recorded for that kind, and it then selects the first item. ChangeServiceTypeCommand
 * flips IsRestService, and HandlePropertyChanged reacts to that change by queuing a reload, so
 * both lists are built lazily and cached per kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Build;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View.ServiceExplorer
{
    public class ServiceExplorerViewModel : ViewModelBase, IServiceExplorerViewModel
    {
        /// <summary>
        /// Process definition service timestamp taken at the last REST rebuild; starting at zero,
        /// it lets a switch back to REST reuse the existing collection unless definitions changed
        /// since.
        /// </summary>
        private long _lastRestModelUpdateTimestamp;
        /// <summary>
        /// Kept separate from the REST timestamp so each kind tracks its own freshness; a REST
        /// rebuild does not mark the gRPC list as current.
        /// </summary>
        private long _lastGrpcModelUpdateTimestamp;
        private GrpcServiceOwnerModelViewItem _selectedGrpcServiceOwnerItem;
        private RestServiceCategoryViewItem _selectedRestServiceCategoryItem;
        private DelegateCommand<IProcessDefinition> _navigateToBehaviorCommand;
        private DelegateCommand _changeServiceTypeCommand;
        private ObservableCollection<GrpcServiceOwnerModelViewItem> _grpcServiceOwnerItems;
        private ObservableCollection<RestServiceCategoryViewItem> _restServiceCategoryItems;
        /// <summary>
        /// Defaults to false, so the first load after navigation shows gRPC endpoints.
        /// </summary>
        private bool _isRestService;

        public override string Title => "Services";

        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public GrpcServiceOwnerModelViewItem SelectedGrpcServiceOwnerItem
        {
            get => _selectedGrpcServiceOwnerItem;
            set
            {
                // Assigning the current selection returns before any notification, so bindings see
                // no spurious change.
                if (Equals(_selectedGrpcServiceOwnerItem, value))
                {
                    return;
                }

                OnPropertyChanging();
                _selectedGrpcServiceOwnerItem = value;
                OnPropertyChanged();
            }
        }

        public RestServiceCategoryViewItem SelectedRestServiceCategoryItem
        {
            get => _selectedRestServiceCategoryItem;
            set
            {
                if (Equals(_selectedRestServiceCategoryItem, value))
                {
                    return;
                }

                OnPropertyChanging();
                _selectedRestServiceCategoryItem = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IProcessDefinition> NavigateToBehaviorCommand
        {
            get => _navigateToBehaviorCommand;
            set
            {
                OnPropertyChanging();

                if (Equals(_navigateToBehaviorCommand, value))
                {
                    return;
                }

                _navigateToBehaviorCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ChangeServiceTypeCommand
        {
            get => _changeServiceTypeCommand;
            set
            {
                if (Equals(_changeServiceTypeCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _changeServiceTypeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text for the kind currently shown; for example, with IsRestService false this is "gRPC"
        /// and OtherServiceType is "REST".
        /// </summary>
        public string ServiceType => IsRestService ? "REST" : "gRPC";

        public string OtherServiceType => IsRestService ? "gRPC" : "REST";

        public ObservableCollection<GrpcServiceOwnerModelViewItem> GrpcServiceOwnerItems
        {
            get => _grpcServiceOwnerItems;
            set
            {
                OnPropertyChanging();

                if (Equals(_grpcServiceOwnerItems, value))
                {
                    return;
                }

                _grpcServiceOwnerItems = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<RestServiceCategoryViewItem> RestServiceCategoryItems
        {
            get => _restServiceCategoryItems;
            set
            {
                OnPropertyChanging();

                if (Equals(_restServiceCategoryItems, value))
                {
                    return;
                }

                _restServiceCategoryItems = value;
                OnPropertyChanged();
            }
        }

        public bool IsRestService
        {
            get => _isRestService;
            set
            {
                // Returning before the notifications also keeps HandlePropertyChanged from queuing
                // a reload when the value is unchanged.
                if (_isRestService == value)
                {
                    return;
                }

                // ServiceType and OtherServiceType are computed from _isRestService and have no
                // setters, so their notifications are raised here around the field write; without
                // them, bindings would keep the old text.
                OnPropertyChanging(nameof(ServiceType));
                OnPropertyChanging(nameof(OtherServiceType));
                OnPropertyChanging();
                _isRestService = value;
                OnPropertyChanged(nameof(ServiceType));
                OnPropertyChanged(nameof(OtherServiceType));
                OnPropertyChanged();
            }
        }

        public ServiceExplorerViewModel(IServiceExplorerView view) : base(view)
        {
            // The subscription and its matching removal are passed together to AutoCleanupAction,
            // so the self-subscription to PropertyChanged is paired with its undo.
            AutoCleanupAction(() => PropertyChanged += HandlePropertyChanged,
                              () => PropertyChanged -= HandlePropertyChanged);
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Commands are assigned through their setters so that bindings receive change
            // notifications for them.
            ChangeServiceTypeCommand = new DelegateCommand(ChangeServiceType);
            NavigateToBehaviorCommand = new DelegateCommand<IProcessDefinition>(NavigateToBehavior);
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            // Disposing the wait handle in a using block ends the wait even if loading throws.
            using (WaitCursor.StartWait())
            {
                LoadData();
            }
        }

        private GrpcServiceBehaviorViewItem CreateGrpcServiceBehaviorViewItem(IProcessDefinition processDefinition)
        {
            // Input and output variables become parameter items in the order the process
            // definition returns them.
            var grpcBehaviorItem = new GrpcServiceBehaviorViewItem(processDefinition);
            var inputItems = RetrieveViewItems(processDefinition.RetrieveInputVariables());
            grpcBehaviorItem.InputParameters.AddRange(inputItems);
            var outputItems = RetrieveViewItems(processDefinition.RetrieveOutputVariables());
            grpcBehaviorItem.OutputParameters.AddRange(outputItems);

            return grpcBehaviorItem;
        }

        private void LoadData()
        {
            // Only the list for the current kind is loaded; the other kind's collection stays as
            // it was, possibly null.
            if (IsRestService)
            {
                LoadRestEndpoints();
            }
            else
            {
                LoadGrpcEndpoints();
            }
        }

        private IList<ServiceParameterViewItem> RetrieveViewItems(IEnumerable<IVariableDefinition> parameters)
        {
            // Each variable definition yields one item built from its MemberName and DataType; an
            // empty input gives an empty list.
            var viewItems = new List<ServiceParameterViewItem>();
            foreach (var type in parameters)
            {
                var item = new ServiceParameterViewItem(type.MemberName, type.DataType);
                viewItems.Add(item);
            }
            return viewItems;
        }

        private void LoadGrpcEndpoints()
        {
            // Rebuild rule: with a recorded 0 and a service timestamp of 5, the list is rebuilt
            // and 5 is stored; a later call while the service is still at 5 skips the query and
            // keeps the same collection instance.
            if (GrpcServiceOwnerItems == null || 
                _lastGrpcModelUpdateTimestamp < ProcessDefinitionService.Current.LastUpdateTimestamp)
            {
                var processDefinitions = ProcessDefinitionService.Current.FindGrpcServiceEndpoints(OperatingContext).ToList();
                // A hash set removes duplicate owners so each owner model gets one item, ordered
                // by DisplayName.
                var ownerModelDefinitions = processDefinitions.Select(
                        processDefinition => processDefinition.Owner)
                    .ToHashSet()
                    .ToList()
                    .OrderBy(modelDefinition => modelDefinition.DisplayName);

                // Resolved once per rebuild and shared by every owner item; it is null when no
                // default environment exists.
                var serviceUrl = RetrieveDefaultWebsiteUrl();

                var ownerViewItems = new List<GrpcServiceOwnerModelViewItem>();
                foreach (var ownerModelDefinition in ownerModelDefinitions)
                {
                    var ownerModelViewItem = CreateGrpcServiceOwnerModelViewItem(ownerModelDefinition, processDefinitions, serviceUrl);
                    ownerViewItems.Add(ownerModelViewItem);
                }
                GrpcServiceOwnerItems = ownerViewItems.ToObservable();
                // The timestamp is recorded only after the new collection is assigned.
                _lastGrpcModelUpdateTimestamp = ProcessDefinitionService.Current.LastUpdateTimestamp;
            }
            // The selection is reset to the first owner on every call, even without a rebuild; it
            // is null when the list is empty.
            SelectedGrpcServiceOwnerItem = GrpcServiceOwnerItems.FirstOrDefault();
        }

        private string RetrieveDefaultWebsiteUrl()
        {
            // A missing default environment yields null; callers test IsNotEmpty before building
            // URIs, so ServiceUrl is then left unset.
            var deploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();

            return deploymentEnvironment == null
                ? null
                : DeploymentEnvironmentService.Current.RetrieveWebsiteUrl(deploymentEnvironment);
        }

        private void LoadRestEndpoints()
        {
            if (RestServiceCategoryItems == null ||
                _lastRestModelUpdateTimestamp < ProcessDefinitionService.Current.LastUpdateTimestamp)
            {
                var processDefinitions = ProcessDefinitionService.Current.FindRestServiceEndpoints(OperatingContext).ToList();
                var serviceUrl = RetrieveDefaultWebsiteUrl();

                // Endpoints are grouped by their Category string. Categories are sorted by name
                // afterwards, while the methods inside each category keep the order from
                // FindRestServiceEndpoints.
                var categoryDictionary = new Dictionary<string, RestServiceCategoryViewItem>();
                foreach (var processDefinition in processDefinitions)
                {
                    AddProcessDefinitionToCategory(processDefinition, categoryDictionary, serviceUrl);
                }
                RestServiceCategoryItems = categoryDictionary.Values
                                                             .OrderBy(categoryItem => categoryItem.Category)
                                                             .ToObservable();
                _lastRestModelUpdateTimestamp = ProcessDefinitionService.Current.LastUpdateTimestamp;
            }
            // As with gRPC, the first category is selected on every call, including when the
            // cached list was reused.
            SelectedRestServiceCategoryItem = RestServiceCategoryItems.FirstOrDefault();
        }

        private void AddProcessDefinitionToCategory(
            IProcessDefinition processDefinition,
            Dictionary<string, RestServiceCategoryViewItem> categoryDictionary,
            string serviceUrl)
        {
            var endpoint = processDefinition.RestServiceEndpointDefinition;
            // The first endpoint of a category creates its item and the rest only append. For
            // example, endpoints in categories "A", "B" and "A" produce two categories, with two
            // methods under A.
            if (!categoryDictionary.TryGetValue(endpoint.Category, out var category))
            {
                category = new RestServiceCategoryViewItem(endpoint.Category);
                // The documents URI is derived only from the base URL, not from the endpoint, so
                // every category receives the same value.
                if (serviceUrl.IsNotEmpty())
                {
                    category.ServiceUrl = RenravelParserUtility.RetrieveRestApiDocumentsUri(serviceUrl);
                }
                categoryDictionary.Add(endpoint.Category, category);
            }
            var restServiceMethodViewItem = CreateRestServiceMethodViewItem(processDefinition, endpoint);
            category.Methods.Add(restServiceMethodViewItem);
        }

        private RestServiceMethodViewItem CreateRestServiceMethodViewItem(
            IProcessDefinition processDefinition,
            IRestServiceEndpointDefinition endpoint)
        {
            // Method, URI template and description come from the endpoint definition; the process
            // definition is kept for navigation.
            var restServiceMethodViewItem =
                new RestServiceMethodViewItem(endpoint.Method,
                                              endpoint.UriTemplate,
                                              endpoint.Description,
                                              processDefinition);

            var inputItems = RetrieveViewItems(processDefinition.RetrieveInputVariables());
            restServiceMethodViewItem.InputParameters.AddRange(inputItems);
            var outputItems = RetrieveViewItems(processDefinition.RetrieveOutputVariables());
            restServiceMethodViewItem.OutputParameters.AddRange(outputItems);

            return restServiceMethodViewItem;
        }

        private GrpcServiceOwnerModelViewItem CreateGrpcServiceOwnerModelViewItem(
            IPropertiesProviderModelDefinition ownerModelDefinition,
            IList<IProcessDefinition> processDefinitions,
            string serviceUrl)
        {
            var ownerModelViewItem = new GrpcServiceOwnerModelViewItem(ownerModelDefinition);
            // Matching uses Equals on Owner, the same identity the hash set used for grouping. The
            // whole list is scanned once per owner.
            var ownerEndpoints = processDefinitions
                                .Where(processDefinition => Equals(processDefinition.Owner, ownerModelDefinition))
                                .OrderBy(processDefinition => processDefinition.DisplayName).ToList();
            // An owner without endpoints keeps an empty behavior list and no ServiceUrl.
            if (ownerEndpoints.IsNotEmpty())
            {
                foreach (var processDefinition in ownerEndpoints)
                {
                    var behaviorViewItem = CreateGrpcServiceBehaviorViewItem(processDefinition);
                    ownerModelViewItem.ServiceBehaviorItems.Add(behaviorViewItem);
                }

                if (serviceUrl.IsNotEmpty())
                {
                    // The service URI is derived from the owner's first endpoint after sorting,
                    // which is the one with the lowest DisplayName.
                    var processDefinition = ownerEndpoints.FirstOrDefault();
                    ownerModelViewItem.ServiceUrl = RenravelParserUtility.RetrieveGrpcServiceUri(serviceUrl, processDefinition);
                }
            }

            return ownerModelViewItem;
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;

            // The property name is resolved through an expression rather than a string literal, so
            // renaming IsRestService keeps this check in step.
            if (propertyName == PropertyUtil.GetNameFor<ServiceExplorerViewModel>(this, viewModel => viewModel.IsRestService))
            {
                // The reload is queued rather than run inside the notification, and it shows its
                // own wait cursor.
                Dispatcher.QueueAction(LoadDataWithWaitCursor);
            }
        }

        private void NavigateToBehavior(IProcessDefinition processDefinition)
        {
            // Navigation uses the view model's current OperatingContext with the process
            // definition passed as the command parameter.
            ModelNavigationService.Current.Navigate(processDefinition, OperatingContext);
        }

        private void ChangeServiceType()
        {
            // No direct load is needed here: the setter's PropertyChanged triggers
            // HandlePropertyChanged, which queues the reload.
            IsRestService = !IsRestService;
        }

        /// <summary>
        /// Same wait-and-load sequence as InitializeModel, used for reloads after the service kind
        /// is toggled.
        /// </summary>
        private void LoadDataWithWaitCursor()
        {
            using (WaitCursor.StartWait())
            {
                LoadData();
            }
        }
    }
}
