/*
 * Drives a diagram of a library's namespace tree, plus a side panel that lists the models declared
 * in the selected namespace, filtered by model type. InitializeModel resolves the library from the
 * navigation id. On the first visit, OnNavigatedTo builds a NamespaceViewItem tree through
 * CreateRootNamespace and GetNamespaces. The first view load then turns that tree into diagram
 * nodes and connections, collapses it and lays it out. Later navigations, project reloads,
 * committed moves and finished delete refactorings call RefreshDiagram, which rebuilds the tree
 * and reconciles the existing diagram in place. SelectedNamespace and FilteredModelType together
 * decide SelectedNamespaceModels and the count labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using MiriRa.Utility;
using MiriRa.View;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.DataTransferCreator;
using Renravel.UI.View.Diagramming;
using Renravel.UI.View.EntityCreator;
using Renravel.UI.View.ExternalReferenceEditor;
using Renravel.UI.View.Home;
using Renravel.UI.View.LocalizationEditor;
using Renravel.UI.View.Refactoring;
using Renravel.UI.View.ResourceEditor;
using Renravel.UI.View.ServiceReferenceCreator;
using Renravel.UI.View.ViewEditorCommon;
using Renravel.UI.View.ViewElementCompatibilityEditor;
using Renravel.UI.View.ViewElementCreator;
using Renravel.UI.View.ViewElementPackEditor;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.NamespaceExplorer
{
    /// <summary>
    /// Members used here but not declared in this class, such as DiagramModel, LayoutAlgorithm,
    /// ToggleCollapseNodeCommand and AreAllNodesExpanded, come from HierarchicalDiagramViewModel.
    /// This class fills in its tree building, sorting, layout and navigation hooks for
    /// NamespaceNode diagrams.
    /// </summary>
    public class NamespaceExplorerViewModel : HierarchicalDiagramViewModel<NamespaceNode>, INamespaceExplorerViewModel
    {
        private readonly double _horizontalSpacing;
        private readonly ILibraryDefinitionService _libraryDefinitionService;

        private readonly double _namespaceNodeHeight;
        private readonly double _namespaceNodeWidth;
        /// <summary>
        /// The root sizes are used only for nodes created with isRoot true. The layout algorithm
        /// itself is always given the ordinary node size.
        /// </summary>
        private readonly double _namespaceRootNodeHeight;
        private readonly double _namespaceRootNodeWidth;
        /// <summary>
        /// Supplies the child namespaces of a namespace for GetNamespaces, which calls it once per
        /// tree level.
        /// </summary>
        private readonly NamespaceProcessor _namespaceProcessor;
        private readonly double _verticalSpacing;

        /// <summary>
        /// Service reference kinds are never stored here. The FilteredModelType setter turns SOAP,
        /// REST and gRPC into ModelType.ServiceReference.
        /// </summary>
        private ModelType _filteredModelType;

        /// <summary>
        /// Set only by MapInheritance once diagram nodes exist. OnViewInitiallyLoaded skips
        /// rebuilding when it is set, and OnNavigatedTo switches from a first build to a refresh.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Diagram node of the root namespace, assigned in MapInheritance. It is the starting point
        /// for collapse, expand and the RefreshDiagram reconciliation.
        /// </summary>
        private NamespaceNode _rootNode;

        /// <summary>
        /// Null means nothing is selected. Outside a refresh, a null value hides the side panel.
        /// </summary>
        private NamespaceInfo _selectedNamespace;

        /// <summary>
        /// The panel binds to this instance. RefreshNamespaceModelsCollection clears and refills it
        /// in place rather than replacing it.
        /// </summary>
        private ObservableCollection<IModelDefinition> _selectedNamespaceModels;

        private ILibraryDefinition _libraryDefinition;

        private DelegateCommand _addLocalizationLibraryCommand;
        private DelegateCommand<IModelDefinition> _navigateToModelCommand;
        private DelegateCommand<ModelType?> _changeFilteredModelTypesCommand;
        private DelegateCommand _addEntityCommand;
        private DelegateCommand _addEnumerationCommand;
        private DelegateCommand _editLocalizationCommand;
        private DelegateCommand _editViewElementCompatibilitiesCommand;
        private DelegateCommand _addViewElementCommand;
        private DelegateCommand _addElementPackCommand;
        private DelegateCommand _addServiceReferenceCommand;
        private DelegateCommand _addExternalReferenceCommand;
        private DelegateCommand _addDataTransferCommand;
        private DelegateCommand<IModelDefinition> _editModelNamespaceCommand;
        private DelegateCommand<IModelDefinition> _deleteModelCommand;
        /// <summary>
        /// Backing field of HideEntityPanelCommand; the field and property names differ.
        /// </summary>
        private DelegateCommand _showOrHideEntityDetailsCommand;
        private DelegateCommand _addViewResourceCommand;

        /// <summary>
        /// Holds the DisplayName copied from the clicked node in UpdateSelectedNamespace.
        /// RefreshDiagram does not recompute it.
        /// </summary>
        private string _selectedNamespaceName;

        private bool _isEntityPanelVisible;
        /// <summary>
        /// Root of the NamespaceViewItem tree. CreateRootNamespace replaces it on every rebuild.
        /// </summary>
        private NamespaceViewItem _rootNamespace;

        /// <summary>
        /// True only during the first half of RefreshDiagram(Identifier), while the previous
        /// selection is restored. This keeps the SelectedNamespace setter from toggling the panel
        /// during that window.
        /// </summary>
        private bool _isRefreshActive;

        /// <summary>
        /// Reads Application.Current.Resources, so it must run after the WPF application and its
        /// resource dictionaries are loaded.
        /// </summary>
        public NamespaceExplorerViewModel(INamespaceExplorerView view, ILibraryDefinitionService libraryDefinitionService)
            : base(view)
        {
            _horizontalSpacing = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceNodeHorizontalSpacing"]);
            _namespaceNodeHeight = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceNodeHeight"]);
            _namespaceNodeWidth = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceNodeWidth"]);
            _namespaceRootNodeHeight = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceRootNodeHeight"]);
            _namespaceRootNodeWidth = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceRootNodeWidth"]);
            _verticalSpacing = Convert.ToDouble(System.Windows.Application.Current.Resources["NamespaceNodeVerticalSpacing"]);
            _libraryDefinitionService = libraryDefinitionService;
            _namespaceProcessor = new NamespaceProcessor();
            _selectedNamespaceModels = new ObservableCollection<IModelDefinition>();
            // Assigned through the property rather than the field, so the setter's normalisation
            // and change notifications apply to the starting filter.
            FilteredModelType = ModelType.Entity;
        }

        /// <summary>
        /// Reads the context of the current project definition on every access, with null passed as
        /// the fallback. All definition-service queries below pass this value.
        /// </summary>
        public override IOperatingContext OperatingContext => ProjectDefinition.IfNotNull(projectDefinition => projectDefinition.Context, null);

        /// <summary>
        /// Reads LibraryDefinition.Name, so it needs the library that InitializeModel assigns.
        /// </summary>
        public override string Title => LibraryDefinition.Name;

        public bool IsLibraryEditable => !LibraryDefinition.IsReadOnly;

        public ILibraryDefinition LibraryDefinition
        {
            get => _libraryDefinition;
            set
            {
                // Title and IsLibraryEditable are derived from the library, so their notifications
                // are raised around the swap as well.
                if (Equals(_libraryDefinition, value)) { return; }

                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(IsLibraryEditable));
                OnPropertyChanging(nameof(LibraryDefinition));

                _libraryDefinition = value;

                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsLibraryEditable));
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        /// <summary>
        /// Not cached: each read goes to the static current project. After a project reload it
        /// reflects whatever project is current at that moment.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        /// <summary>
        /// Each command property raises change notifications so that bindings pick up the instances
        /// created in ConfigureCommands. Setters with an equality test skip the notifications when
        /// the same instance is assigned again.
        /// </summary>
        public DelegateCommand AddLocalizationLibraryCommand
        {
            get => _addLocalizationLibraryCommand;
            set
            {
                if (Equals(_addLocalizationLibraryCommand, value)) { return; }

                OnPropertyChanging(nameof(AddLocalizationLibraryCommand));
                
                _addLocalizationLibraryCommand = value;
                
                OnPropertyChanged(nameof(AddLocalizationLibraryCommand));
            }
        }

        public DelegateCommand<IModelDefinition> NavigateToModelCommand
        {
            get => _navigateToModelCommand;
            set
            {
                OnPropertyChanging(nameof(NavigateToModelCommand));

                if (Equals(NavigateToModelCommand, value)) { return; }

                _navigateToModelCommand = value;

                OnPropertyChanged(nameof(NavigateToModelCommand));
            }
        }

        public DelegateCommand<ModelType?> ChangeFilteredModelTypesCommand
        {
            get => _changeFilteredModelTypesCommand;
            set
            {
                OnPropertyChanging(nameof(ChangeFilteredModelTypesCommand));

                if (Equals(ChangeFilteredModelTypesCommand, value)) { return; }

                _changeFilteredModelTypesCommand = value;

                OnPropertyChanged(nameof(ChangeFilteredModelTypesCommand));
            }
        }

        public DelegateCommand AddEntityCommand
        {
            get => _addEntityCommand;
            set
            {
                if (Equals(_addEntityCommand, value)) { return; }

                OnPropertyChanging(nameof(AddEntityCommand));

                _addEntityCommand = value;

                OnPropertyChanged(nameof(AddEntityCommand));
            }
        }

        public DelegateCommand AddEnumerationCommand
        {
            get => _addEnumerationCommand;
            set
            {
                if (Equals(_addEnumerationCommand, value)) { return; }

                OnPropertyChanging(nameof(AddEnumerationCommand));

                _addEnumerationCommand = value;

                OnPropertyChanged(nameof(AddEnumerationCommand));
            }
        }

        public DelegateCommand EditLocalizationCommand
        {
            get => _editLocalizationCommand;
            set
            {
                if (Equals(_editLocalizationCommand, value)) { return; }

                OnPropertyChanging(nameof(EditLocalizationCommand));

                _editLocalizationCommand = value;

                OnPropertyChanged(nameof(EditLocalizationCommand));
            }
        }

        public DelegateCommand EditViewElementCompatibilitiesCommand
        {
            get => _editViewElementCompatibilitiesCommand;
            set
            {
                if (Equals(_editViewElementCompatibilitiesCommand, value)) { return; }

                OnPropertyChanging(nameof(EditViewElementCompatibilitiesCommand));

                _editViewElementCompatibilitiesCommand = value;

                OnPropertyChanged(nameof(EditViewElementCompatibilitiesCommand));
            }
        }

        public DelegateCommand AddViewElementCommand
        {
            get => _addViewElementCommand;
            set
            {
                if (Equals(_addViewElementCommand, value)) { return; }

                OnPropertyChanging(nameof(AddViewElementCommand));

                _addViewElementCommand = value;

                OnPropertyChanged(nameof(AddViewElementCommand));
            }
        }

        public DelegateCommand AddElementPackCommand
        {
            get => _addElementPackCommand;
            set
            {
                if (Equals(_addElementPackCommand, value)) { return; }

                OnPropertyChanging(nameof(AddElementPackCommand));

                _addElementPackCommand = value;

                OnPropertyChanged(nameof(AddElementPackCommand));
            }
        }

        public DelegateCommand AddServiceReferenceCommand
        {
            get => _addServiceReferenceCommand;
            set
            {
                if (Equals(_addServiceReferenceCommand, value)) { return; }

                OnPropertyChanging(nameof(AddServiceReferenceCommand));

                _addServiceReferenceCommand = value;

                OnPropertyChanged(nameof(AddServiceReferenceCommand));
            }
        }

        public DelegateCommand AddExternalReferenceCommand
        {
            get => _addExternalReferenceCommand;
            set
            {
                if (Equals(_addExternalReferenceCommand, value)) { return; }

                OnPropertyChanging(nameof(AddExternalReferenceCommand));

                _addExternalReferenceCommand = value;

                OnPropertyChanged(nameof(AddExternalReferenceCommand));
            }
        }

        public DelegateCommand AddDataTransferCommand
        {
            get => _addDataTransferCommand;
            set
            {
                if (Equals(_addDataTransferCommand, value)) { return; }

                OnPropertyChanging(nameof(AddDataTransferCommand));

                _addDataTransferCommand = value;

                OnPropertyChanged(nameof(AddDataTransferCommand));
            }
        }

        public DelegateCommand<IModelDefinition> EditModelNamespaceCommand
        {
            get => _editModelNamespaceCommand;
            set
            {
                OnPropertyChanging(nameof(EditModelNamespaceCommand));

                if (Equals(EditModelNamespaceCommand, value)) { return; }

                _editModelNamespaceCommand = value;

                OnPropertyChanged(nameof(EditModelNamespaceCommand));
            }
        }

        public DelegateCommand<IModelDefinition> DeleteModelCommand
        {
            get => _deleteModelCommand;
            set
            {
                OnPropertyChanging(nameof(DeleteModelCommand));

                if (Equals(DeleteModelCommand, value)) { return; }

                _deleteModelCommand = value;

                OnPropertyChanged(nameof(DeleteModelCommand));
            }
        }

        /// <summary>
        /// Bound as HideEntityPanelCommand but wired to ExecuteShowOrHideEntityDetailsCommand,
        /// which hides the panel by clearing the selection.
        /// </summary>
        public DelegateCommand HideEntityPanelCommand
        {
            get => _showOrHideEntityDetailsCommand;
            set
            {
                if (Equals(_showOrHideEntityDetailsCommand, value)) { return; }

                OnPropertyChanging(nameof(HideEntityPanelCommand));

                _showOrHideEntityDetailsCommand = value;

                OnPropertyChanged(nameof(HideEntityPanelCommand));
            }
        }

        public DelegateCommand AddViewResourceCommand
        {
            get => _addViewResourceCommand;
            set
            {
                if (Equals(_addViewResourceCommand, value)) { return; }

                OnPropertyChanging(nameof(AddViewResourceCommand));

                _addViewResourceCommand = value;

                OnPropertyChanged(nameof(AddViewResourceCommand));
            }
        }

        public NamespaceInfo SelectedNamespace
        {
            get => _selectedNamespace;
            set
            {
                // When the same value is assigned, nothing below runs, including the model reload.
                // This is why RefreshDiagram calls RefreshNamespaceModelsCollection itself after
                // restoring the selection.
                if (_selectedNamespace == value) { return; }

                // Every count label and the root flag are computed from the selection. All of them
                // are announced around the change so bound labels re-read their counts.
                OnPropertyChanging(nameof(SelectedNamespaceIsRoot));
                OnPropertyChanging(nameof(EntityModelCountDescription));
                OnPropertyChanging(nameof(SelectedModelTypeDescription));

                OnPropertyChanging(nameof(ServiceReferenceModelCountDescription));
                OnPropertyChanging(nameof(ExternalReferenceModelCountDescription));
                OnPropertyChanging(nameof(DataTransferModelCountDescription));
                OnPropertyChanging(nameof(ElementPackModelCountDescription));
                OnPropertyChanging(nameof(ViewElementModelCountDescription));
                OnPropertyChanging(nameof(SelectedNamespace));

                _selectedNamespace = value;

                OnPropertyChanged(nameof(SelectedNamespaceIsRoot));
                OnPropertyChanged(nameof(EntityModelCountDescription));
                OnPropertyChanged(nameof(SelectedModelTypeDescription));

                OnPropertyChanged(nameof(ServiceReferenceModelCountDescription));
                OnPropertyChanged(nameof(ExternalReferenceModelCountDescription));
                OnPropertyChanged(nameof(DataTransferModelCountDescription));
                OnPropertyChanged(nameof(ElementPackModelCountDescription));
                OnPropertyChanged(nameof(ViewElementModelCountDescription));

                OnPropertyChanged(nameof(SelectedNamespace));

                // Reloads the panel list for the new namespace using the filter in force at this
                // moment.
                RefreshNamespaceModelsCollection();

                // Outside a refresh, the panel shows exactly when something is selected. During
                // RefreshDiagram the panel is left alone, and that method sets it at its end once
                // it knows the namespace still has a node.
                if (!IsRefreshActive) { IsEntityPanelVisible = _selectedNamespace != null; }
            }
        }

        /// <summary>
        /// Dereferences RootNamespace, so it can only be read after CreateRootNamespace has
        /// assigned the root item.
        /// </summary>
        public bool SelectedNamespaceIsRoot => SelectedNamespace == RootNamespace.Namespace;

        public string SelectedNamespaceName
        {
            get => _selectedNamespaceName;
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(_selectedNamespaceName, value, StringComparison.Ordinal)) { return; }

                OnPropertyChanging(nameof(SelectedNamespaceName));

                _selectedNamespaceName = value;

                OnPropertyChanged(nameof(SelectedNamespaceName));
            }
        }

        public bool IsEntityPanelVisible
        {
            get => _isEntityPanelVisible;
            set
            {
                if (_isEntityPanelVisible == value) { return; }

                OnPropertyChanging(nameof(IsEntityPanelVisible));

                _isEntityPanelVisible = value;

                OnPropertyChanged(nameof(IsEntityPanelVisible));
            }
        }

        /// <summary>
        /// The constructor already creates the collection. The lazy branch only matters if the
        /// field is ever null.
        /// </summary>
        public ObservableCollection<IModelDefinition> SelectedNamespaceModels => _selectedNamespaceModels ??
                                                                                 (_selectedNamespaceModels = new ObservableCollection<IModelDefinition>());

        /// <summary>
        /// Counts every model in the selected namespace whatever the current filter. Each label
        /// calls GetSelectedNamespaceModels, which runs eight service queries, so refreshing all
        /// six labels performs those queries six times.
        /// </summary>
        public string EntityModelCountDescription
        {
            get
            {
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.Entity);

                return $"Entities ({nsModelCount})";
            }
        }

        public string ServiceReferenceModelCountDescription
        {
            get
            {
                // The three service reference kinds share one label, matching the single
                // ServiceReference filter. For example, one SOAP and two REST references in the
                // namespace give "Web Services (3)".
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.SoapServiceReference ||
                                                                               model.ModelType == ModelType.RestServiceReference ||
                                                                               model.ModelType == ModelType.GrpcServiceReference);

                return $"Web Services ({nsModelCount})";
            }
        }

        public string ExternalReferenceModelCountDescription
        {
            get
            {
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.ExternalReference);

                return $"External References ({nsModelCount})";
            }
        }

        public string DataTransferModelCountDescription
        {
            get
            {
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.DataTransfer);

                return $"Data Contracts ({nsModelCount})";
            }
        }

        public string ElementPackModelCountDescription
        {
            get
            {
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.ViewElementPack);

                return $"Element Packs ({nsModelCount})";
            }
        }

        public string ViewElementModelCountDescription
        {
            get
            {
                var nsModelCount = GetSelectedNamespaceModels().Count(model => model.ModelType == ModelType.ViewElement);

                return $"View Elements ({nsModelCount})";
            }
        }

        /// <summary>
        /// The ServiceReference case is reachable because the FilteredModelType setter normalises
        /// the three service kinds to it. A filter with no case here, such as ModelType.None,
        /// yields the error text.
        /// </summary>
        public string SelectedModelTypeDescription
        {
            get
            {
                switch (FilteredModelType)
                {
                    case ModelType.Entity:
                        return EntityModelCountDescription;
                    case ModelType.ViewElementPack:
                        return ElementPackModelCountDescription;
                    case ModelType.ViewElement:
                        return ViewElementModelCountDescription;
                    case ModelType.ExternalReference:
                        return ExternalReferenceModelCountDescription;
                    case ModelType.ServiceReference:
                        return ServiceReferenceModelCountDescription;
                    case ModelType.DataTransfer:
                        return DataTransferModelCountDescription;
                    default:
                        return "Error, Invalid Model Type Selected.";
                }
            }
        }

        public ModelType FilteredModelType
        {
            get => _filteredModelType;
            set
            {
                if (_filteredModelType == value) { return; }

                // Any service reference kind is stored as ModelType.ServiceReference; for example,
                // assigning RestServiceReference stores ServiceReference. The equality test above
                // uses the raw value, so assigning a service kind while ServiceReference is stored
                // still re-raises the notifications, with the stored value unchanged.
                if (value == ModelType.SoapServiceReference ||
                    value == ModelType.RestServiceReference ||
                    value == ModelType.GrpcServiceReference)
                {
                    OnPropertyChanging(nameof(SelectedModelTypeDescription));
                    OnPropertyChanging(nameof(FilteredModelType));

                    _filteredModelType = ModelType.ServiceReference;

                    OnPropertyChanged(nameof(SelectedModelTypeDescription));
                    OnPropertyChanged(nameof(FilteredModelType));
                }
                else
                {
                    OnPropertyChanging(nameof(SelectedModelTypeDescription));
                    OnPropertyChanging(nameof(FilteredModelType));

                    // This setter only stores the filter and does not reload
                    // SelectedNamespaceModels. Callers such as ExecuteChangeModelFilterTypeCommand
                    // and UpdateSelectedNamespace reload it afterwards.
                    _filteredModelType = value;

                    OnPropertyChanged(nameof(SelectedModelTypeDescription));
                    OnPropertyChanged(nameof(FilteredModelType));
                }
            }
        }

        public NamespaceViewItem RootNamespace
        {
            get => _rootNamespace;
            set
            {
                if (Equals(_rootNamespace, value)) { return; }

                // SelectedNamespaceIsRoot compares against this item's namespace, so replacing the
                // root changes its value.
                OnPropertyChanging(nameof(SelectedNamespaceIsRoot));
                OnPropertyChanging(nameof(RootNamespace));

                _rootNamespace = value;

                OnPropertyChanged(nameof(SelectedNamespaceIsRoot));
                OnPropertyChanged(nameof(RootNamespace));
            }
        }

        public bool IsRefreshActive
        {
            get => _isRefreshActive;
            set
            {
                if (_isRefreshActive == value) { return; }

                OnPropertyChanging(nameof(IsRefreshActive));

                _isRefreshActive = value;

                OnPropertyChanged(nameof(IsRefreshActive));
            }
        }

        /// <summary>
        /// Called with the diagram node the user picked. It selects that node's namespace and then
        /// chooses the filter showing the largest group of models.
        /// </summary>
        public void UpdateSelectedNamespace(NamespaceNode selectedNode)
        {
            // A null node leaves the current selection and filter untouched. Clearing the
            // selection is done through HideEntityPanelCommand instead.
            if (selectedNode == null) { return; }
            
            // Assigning the namespace already reloads the list with the old filter. The reload at
            // the end of this method replaces that list with one for the filter chosen below.
            SelectedNamespace = selectedNode.Namespace;
            SelectedNamespaceName = selectedNode.DisplayName;

            // Entity is the starting candidate, so it wins unless some other kind has strictly
            // more models.
            FilteredModelType = ModelType.Entity;

            // Scans the model types in enum order and switches whenever a type has more models
            // than the current filter. Ties therefore keep the earlier choice. Example: with 2
            // entities and 5 data contracts, Entity counts 2, DataTransfer's 5 beats it and
            // becomes the filter, and later types with 5 or fewer leave it there.
            foreach (var currentModelType in Enum.GetValues(typeof(ModelType)).Cast<ModelType>())
            {
                // Recomputed on each pass because FilterNamespaceModels reads the filter, which
                // may have changed in the previous pass. Each pass queries the services twice
                // through GetSelectedNamespaceModels.
                var nsCount = GetSelectedNamespaceModels().Count(FilterNamespaceModels);

                if (!(GetSelectedNamespaceModels().Count(model => model.ModelType == currentModelType) >
                      nsCount)) { continue; }

                FilteredModelType = currentModelType;
            }

            // Fills the panel for the filter chosen by the scan.
            RefreshNamespaceModelsCollection();
        }

        /// <summary>
        /// Runs the base initialisation first, then resolves the library from the id carried in the
        /// navigation parameters.
        /// </summary>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            var parameters = new NamespaceExplorerNavigationParameters(navigationContext.Parameters);

            LibraryDefinition = _libraryDefinitionService.FindById(parameters.LibraryId);
        }

        /// <summary>
        /// Builds diagram nodes from RootNamespace, starting with a null parent so that the root
        /// node is created too, then lays them out. Nodes are added without clearing DiagramModel,
        /// so this runs once per diagram, which _isInitialized records.
        /// </summary>
        public void MapInheritance()
        {
            MapInheritance(null, RootNamespace);

            ApplyLayoutAlgorithm();

            _isInitialized = true;
        }

        /// <summary>
        /// Relies on RootNamespace having been built by CreateRootNamespace during the first
        /// OnNavigatedTo.
        /// </summary>
        protected override void OnViewInitiallyLoaded()
        {
            if (_isInitialized) { return; }

            using (WaitCursor.StartWait())
            {
                MapInheritance();

                // The tree starts collapsed below the root. The layout runs a second time so that
                // positions reflect the collapsed state rather than the layout done inside
                // MapInheritance.
                CollapseNode(_rootNode);

                ApplyLayoutAlgorithm();
            }
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            NavigateToModelCommand = new DelegateCommand<IModelDefinition>(ExecuteNavigateToModelCommand);

            HideEntityPanelCommand = new DelegateCommand(ExecuteShowOrHideEntityDetailsCommand);

            // The CanExecute predicates dereference the model, so they expect a non-null command
            // parameter.
            EditModelNamespaceCommand = new DelegateCommand<IModelDefinition>(ExecuteEditModelNamespaceCommand,
                                                                              CanExecuteEditModelNamespaceCommand);

            DeleteModelCommand =
                new DelegateCommand<IModelDefinition>(ExecuteDeleteModelCommand, CanExecuteDeleteModelCommand);

            AddEntityCommand = new DelegateCommand(ExecuteAddEntityCommand);

            AddLocalizationLibraryCommand = new DelegateCommand(ExecuteAddLocalizationLibraryCommand);

            AddEnumerationCommand = new DelegateCommand(ExecuteAddEnumerationCommand);

            EditLocalizationCommand = new DelegateCommand(ExecuteEditLocalizationCommand);

            EditViewElementCompatibilitiesCommand = new DelegateCommand(ExecuteEditViewElementCompatibilitiesCommand);

            AddElementPackCommand = new DelegateCommand(ExecuteAddElementPackCommand);

            AddViewElementCommand = new DelegateCommand(ExecuteAddViewElementCommand);

            AddServiceReferenceCommand = new DelegateCommand(ExecuteAddServiceReferenceCommand);

            AddExternalReferenceCommand = new DelegateCommand(ExecuteAddExternalReferenceCommand);

            AddDataTransferCommand = new DelegateCommand(ExecuteAddDataTransferCommand);

            // Prism's DelegateCommand<T> needs a reference or nullable type for T, hence
            // ModelType?. A null parameter is ignored by the handler.
            ChangeFilteredModelTypesCommand = new DelegateCommand<ModelType?>(ExecuteChangeModelFilterTypeCommand);

            AddViewResourceCommand = new DelegateCommand(ExecuteAddViewResourceCommand);
        }

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // Pairs the subscription to ProjectReloadEndEvent with its unsubscribe call, so that
            // the handler is removed when this view model is cleaned up.
            AutoCleanupAction(() => CompositeEventBase<ProjectReloadEndEvent, ProjectReloadEndEventData>.SubscribeUsing(ExecuteProjectReloadEndEvent),
                              CompositeEventBase<ProjectReloadEndEvent, ProjectReloadEndEventData>.UnsubscribeFrom);
        }

        /// <summary>
        /// Removes a whole subtree depth-first. Child nodes go first, then every connection
        /// attached to this node (including the one from its parent), then the node itself.
        /// </summary>
        private void RemoveNamespaceNode(NamespaceNode nsNode)
        {
            foreach (var descendant in nsNode.Descendants.OfType<NamespaceNode>())
            {
                RemoveNamespaceNode(descendant);
            }

            // The connection list is materialised first, because removing items from
            // DiagramModel.Connections can change the collections being enumerated.
            foreach (var connection in nsNode.ConnectionPoints.SelectMany(point => point.Connections).ToList())
            {
                DiagramModel.Connections.Remove(connection);
            }

            DiagramModel.Nodes.Remove(nsNode);
        }

        /// <summary>
        /// Orders sibling nodes by their NamespaceInfo using its default comparer.
        /// ConfigureLayoutAlgorithm hands this method to the layout as SortNodesFunction.
        /// </summary>
        protected override IEnumerable<NamespaceNode> SortNodes(IEnumerable<NamespaceNode> unsortedNodes) =>
            unsortedNodes.OrderBy(node => node.Namespace);

        protected override void ExecuteToggleCollapseAllCommand()
        {
            // Collapsing is reached only when every node is expanded. CollapseNode relies on this,
            // because it toggles nodes without checking their state.
            if (AreAllNodesExpanded)
            {
                CollapseNode(_rootNode);
            }
            else
            {
                ExpandNode(_rootNode);
            }
        }

        protected override void ApplyLayoutAlgorithm()
        {
            // Does nothing until ConfigureLayoutAlgorithm has assigned LayoutAlgorithm.
            LayoutAlgorithm?.Run(DiagramModel);
        }

        protected override void ConfigureLayoutAlgorithm()
        {
            // Lays the tree out left to right, matching connections that run from a parent's right
            // point to a child's left point. Every node, the root included, is spaced using the
            // ordinary node size.
            LayoutAlgorithm = new HorizontalHierarchyLayoutAlgorithm<NamespaceNode>(_namespaceNodeWidth,
                                                                                    _namespaceNodeHeight,
                                                                                    _horizontalSpacing,
                                                                                    _verticalSpacing)
            {
                SortNodesFunction = SortNodes
            };
        }

        protected override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The first visit only builds the NamespaceViewItem tree; diagram nodes are created
            // when the view first loads. Because _isInitialized is set only by MapInheritance, any
            // navigation before that load rebuilds the tree again.
            if (!_isInitialized)
            {
                CreateRootNamespace();
            }
            else
            {
                // Later visits rebuild the namespace tree and reconcile the existing diagram under
                // a wait cursor, keeping the current nodes.
                using (WaitCursor.StartWait())
                {
                    RefreshDiagram(null);
                }
            }
        }

        /// <summary>
        /// An existing instance is reused only when the request names the same library id. Any
        /// other id makes navigation create a separate view for that library.
        /// </summary>
        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var parameters = new NamespaceExplorerNavigationParameters(navigationContext.Parameters);

            return LibraryDefinition.Id == parameters.LibraryId;
        }

        /// <summary>
        /// Only nodes that have children are considered. Collapsed ones are toggled open, and the
        /// method recurses into every such child, so the whole subtree ends up expanded. The node
        /// passed in is never toggled itself.
        /// </summary>
        private void ExpandNode(HierarchicalNode node)
        {
            foreach (var child in node.Descendants.Where(child => child.Descendants.Any()))
            {
                if (child.IsCollapsed)
                {
                    ToggleCollapseNode(child);
                }

                ExpandNode(child);
            }
        }

        /// <summary>
        /// Toggles each child that has children and then recurses into it, leaving the passed node,
        /// normally the root, open so its direct children stay visible.
        /// </summary>
        private void CollapseNode(HierarchicalNode node)
        {
            foreach (var child in node.Descendants.Where(child => child.Descendants.Any()))
            {
                ToggleCollapseNode(child);

                CollapseNode(child);
            }
        }

        private void MapInheritance(NamespaceNode parent, NamespaceViewItem node)
        {
            // The parent is null only on the top-level call, where the starting item gets a node
            // of its own, sized as a root.
            if (parent == null)
            {
                parent = CreateDeclaringNamespaceNode(node, true);

                // When the starting item is RootNamespace, its node is remembered as _rootNode for
                // later collapse, expand and refresh calls.
                if (node == RootNamespace)
                {
                    parent.IsRoot = true;

                    _rootNode = parent;
                }
            }

            foreach (var subNode in node.ChildNamespaces)
            {
                var currentNode = CreateDeclaringNamespaceNode(subNode, false);

                // Links the parent's right connection point to the child's left one, the direction
                // HorizontalHierarchyLayoutAlgorithm lays out.
                var nodeConnection = new HierarchicalNodeConnection(parent.RightConnectionPoint, currentNode.LeftConnectionPoint);

                DiagramModel.Connections.Add(nodeConnection);

                // Depth-first: each child's whole subtree is mapped before its next sibling.
                MapInheritance(currentNode, subNode);
            }
        }

        private NamespaceNode CreateDeclaringNamespaceNode(NamespaceViewItem namespaceItem, bool isRoot)
        {
            // Bounds start at the origin with only a size set, because the layout algorithm
            // assigns positions later. The root node gets the root size and the fixed label "Root"
            // instead of the namespace's display name.
            var currentNode = new NamespaceNode
            {
                Bounds = new Rect(0, 0, isRoot ? _namespaceRootNodeWidth : _namespaceNodeWidth,
                                  isRoot ? _namespaceRootNodeHeight : _namespaceNodeHeight),
                CollapseCommand = ToggleCollapseNodeCommand,
                CollapseAllCommand = ToggleCollapseAllCommand,
                NavigateToCommand = NavigateToNodeCommand,
                Namespace = namespaceItem.Namespace,
                DisplayName = isRoot ? "Root" : namespaceItem.DisplayName,
                IsRoot = isRoot
            };

            // The node is added to DiagramModel here, so callers only have to add the connection
            // to its parent.
            DiagramModel.Nodes.Add(currentNode);

            return currentNode;
        }

        private void CreateRootNamespace()
        {
            // The root item is built from the library itself with ModelType.None. Assigning it
            // replaces any previous tree and re-raises SelectedNamespaceIsRoot.
            RootNamespace = new NamespaceViewItem(new NamespaceInfo(LibraryDefinition, ModelType.None));

            // Fills the whole tree below the root; recursion stops where the processor returns no
            // child namespaces.
            GetNamespaces(RootNamespace);
        }

        private void GetNamespaces(NamespaceViewItem parentNsViewItem)
        {
            var childNsViewItems = new List<NamespaceViewItem>();

            var childNamespaces = _namespaceProcessor.GetChildNamespaces(parentNsViewItem.Namespace, OperatingContext);
            foreach (var linkedLib in LibraryDefinition.LocalizationLibraries.Values)
            {
                // Union keeps only the first occurrence of items that compare equal, so a
                // namespace returned more than once is listed once.
                childNamespaces = childNamespaces.Union(_namespaceProcessor.GetChildNamespaces(parentNsViewItem.Namespace, OperatingContext));
            }

            foreach (var childNamespace in childNamespaces)
            {
                // Copy The Namespace Item To Remove The Object Reference. Otherwise This May Cause A StackOverflow Due To It Always Being Treated As The Already Mapped Version.
                var childNsViewItem = new NamespaceViewItem(new NamespaceInfo(childNamespace.NamespaceExtension, childNamespace.LibraryDefinition, childNamespace.ModelType));

                // Each child's subtree is filled before the child is added, so the parent receives
                // complete items.
                GetNamespaces(childNsViewItem);

                childNsViewItems.Add(childNsViewItem);
            }

            // The child list is assigned in one step after all children are built. The display
            // name is set last, once the item is otherwise complete.
            parentNsViewItem.ChildNamespaces = childNsViewItems;

            SetCurrentNamespaceDisplayName(parentNsViewItem);
        }

        /// <summary>
        /// The Identifier parameter is not read. It exists so the method fits
        /// PostRefactoringAction, and other callers pass null.
        /// </summary>
        private void RefreshDiagram(Identifier identifier)
        {
            // While set, the SelectedNamespace setter leaves panel visibility alone.
            IsRefreshActive = true;

            var persistedNamespace = SelectedNamespace;

            // The selection is still the previous value at this point, which is why it was saved
            // before the tree is rebuilt.
            CreateRootNamespace();

            // persistedNamespace is the value still held, so this assignment does not run the
            // setter's body. The explicit reload on the next line refreshes the panel against the
            // new definitions.
            SelectedNamespace = persistedNamespace;
            RefreshNamespaceModelsCollection();

            // Cleared before the diagram is reconciled, so later selection changes in this method
            // update the panel normally.
            IsRefreshActive = false;

            // Reconciles the existing diagram against the rebuilt tree, starting at the root node
            // kept from the first build.
            RefreshDiagram(_rootNode, RootNamespace);

            // If no remaining node has a namespace equal to the selection, for example because its
            // last model was deleted, the selection is dropped. When nothing was selected, it
            // simply stays null.
            if (DiagramModel.Nodes.OfType<NamespaceNode>().All(n => !n.Namespace.Equals(SelectedNamespace)))
            {
                SelectedNamespace = null;
            }

            // The panel follows the final selection, since the setter was suppressed earlier.
            IsEntityPanelVisible = SelectedNamespace != null;
        }

        /// <summary>
        /// Brings the children of one diagram node into line with one tree item in two passes. The
        /// first pass removes nodes whose namespace has gone; the second adds nodes for new
        /// namespaces. Matching subtrees are handled recursively.
        /// </summary>
        private void RefreshDiagram(NamespaceNode parentNsNode, NamespaceViewItem parentNsViewItem)
        {
            var nodesRemoved = false;

            // The snapshot keeps the loop stable while RemoveNamespaceNode edits the diagram.
            foreach (var currentNsNode in parentNsNode.Descendants.OfType<NamespaceNode>().ToList())
            {
                // Nodes and tree items are matched by Namespace equality, not by reference,
                // because the tree is rebuilt with new items on each refresh.
                var found = parentNsViewItem.ChildNamespaces.FirstOrDefault(childNamespace => childNamespace.Namespace.Equals(currentNsNode.Namespace));

                if (found != null)
                {
                    RefreshDiagram(currentNsNode, found);
                }
                else
                {
                    nodesRemoved = true;

                    // Drops the node's whole subtree and its connections, then refreshes the
                    // parent node.
                    RemoveNamespaceNode(currentNsNode);

                    parentNsNode.Refresh();
                }
            }

            // Runs over the child list as it stood after the first pass. Children matched in the
            // first pass are found again here and reconciled a second time.
            foreach (var childNamespace in parentNsViewItem.ChildNamespaces.ToList())
            {
                var found = parentNsNode.Descendants.OfType<NamespaceNode>().FirstOrDefault(childNode => childNode.Namespace.Equals(childNamespace.Namespace));

                if (found != null)
                {
                    RefreshDiagram(found, childNamespace);
                }
                else
                {
                    // Despite its name, the flag is also set when a node is added, so any
                    // structural change triggers a layout pass at this level.
                    nodesRemoved = true;

                    // A new node has no descendants yet, so the recursive call below builds its
                    // entire subtree through the adding pass.
                    var currentNode = CreateDeclaringNamespaceNode(childNamespace, false);

                    var nodeConnection = new HierarchicalNodeConnection(parentNsNode.RightConnectionPoint,
                                                                        currentNode.LeftConnectionPoint);

                    DiagramModel.Connections.Add(nodeConnection);

                    RefreshDiagram(currentNode, childNamespace);

                    parentNsNode.Refresh();
                }
            }

            // Each level that changed runs its own layout pass, so a refresh that touches several
            // levels lays the diagram out several times.
            if (nodesRemoved) { ApplyLayoutAlgorithm(); }
        }

        private void RefreshNamespaceModelsCollection()
        {
            // Cleared in place so the bound collection instance stays the same.
            SelectedNamespaceModels.Clear();

            var namespaceModels = new List<IModelDefinition>();

            // Only the services matching the filter are queried. A filter with no branch here,
            // such as ModelType.None, leaves the list empty.
            if (FilteredModelType == ModelType.Entity)
            {
                namespaceModels.AddRange(EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(entity => entity.Namespace.Equals(SelectedNamespace)));
            }

            if (FilteredModelType == ModelType.ViewElement)
            {
                namespaceModels.AddRange(ViewElementDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(element => element.Namespace.Equals(SelectedNamespace)));
            }

            if (FilteredModelType == ModelType.ViewElementPack)
            {
                namespaceModels.AddRange(ViewElementPackDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(pack => pack.Namespace.Equals(SelectedNamespace)));
            }

            if (FilteredModelType == ModelType.ExternalReference)
            {
                namespaceModels.AddRange(ExternalReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));
            }

            // The ServiceReference filter merges SOAP, REST and gRPC references into one list.
            if (FilteredModelType == ModelType.ServiceReference)
            {
                namespaceModels.AddRange(SoapServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

                namespaceModels.AddRange(RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

                namespaceModels.AddRange(GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));
            }

            if (FilteredModelType == ModelType.DataTransfer)
            {
                namespaceModels.AddRange(DataTransferDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));
            }

            // Sorted by DisplayName before being appended, so the panel shows the models in
            // alphabetical order whatever order the services returned.
            SelectedNamespaceModels.AddRange(namespaceModels.OrderBy(model => model.DisplayName));
            
            // The labels read the services again, so they are announced after every reload even
            // when the selection did not change.
            OnPropertyChanged(nameof(SelectedModelTypeDescription));
            UpdateNamespaceModelCounts();
        }

        /// <summary>
        /// Returns every model kind in the selected namespace, ignoring the filter. A new list is
        /// built from eight service queries on every call, and the count labels and
        /// UpdateSelectedNamespace rely on this.
        /// </summary>
        private List<IModelDefinition> GetSelectedNamespaceModels()
        {
            var namespaceModels = new List<IModelDefinition>();

            namespaceModels.AddRange(EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(entity => entity.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(ViewElementDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(element => element.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(ViewElementPackDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(pack => pack.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(ExternalReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(SoapServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(reference => reference.Namespace.Equals(SelectedNamespace)));

            namespaceModels.AddRange(DataTransferDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(data => data.Namespace.Equals(SelectedNamespace)));

            return namespaceModels;
        }

        /// <summary>
        /// Raised after each list reload so that bound count labels re-read the services.
        /// </summary>
        private void UpdateNamespaceModelCounts()
        {
            OnPropertyChanged(nameof(EntityModelCountDescription));
            OnPropertyChanged(nameof(ElementPackModelCountDescription));
            OnPropertyChanged(nameof(ViewElementModelCountDescription));
            OnPropertyChanged(nameof(ExternalReferenceModelCountDescription));
            OnPropertyChanged(nameof(ServiceReferenceModelCountDescription));
            OnPropertyChanged(nameof(DataTransferModelCountDescription));
        }

        private void SetCurrentNamespaceDisplayName(NamespaceViewItem currentNamespaceItem)
        {
            var currentNamespace = currentNamespaceItem.Namespace;

            // A namespace whose name equals the library name shows its full string form. Any other
            // namespace shows only its last component; for example, components "Sales", "Orders"
            // give "Orders".
            if (currentNamespace.Name == LibraryDefinition.Name)
            {
                currentNamespaceItem.DisplayName = Convert.ToString(currentNamespace);
            }
            else
            {
                var nsSplit = currentNamespace.Components;

                // Last throws InvalidOperationException on an empty sequence, so every non-library
                // namespace must have at least one component.
                currentNamespaceItem.DisplayName = nsSplit.Last();
            }
        }

        /// <summary>
        /// Only entities can be moved. Any other model type falls through the switch and nothing
        /// opens.
        /// </summary>
        private void ExecuteEditModelNamespaceCommand(IModelDefinition model)
        {
            switch (model.ModelType)
            {
                case ModelType.Entity:
                    NavigationService.Current.NavigateTo<MoveEntityNavigationParameters, IMoveEntityViewModel>(
                        RegionNames.DialogRegion, new MoveEntityNavigationParameters(model.Id),
                        view =>
                        {
                            // Each time the move dialog is created, a ChangesCommitted handler is
                            // attached and paired with its removal. A committed move triggers
                            // RefreshDiagram.
                            AutoCleanupAction(() => view.ChangesCommitted += OnModelChangesCommitted,
                                              () => view.ChangesCommitted -= OnModelChangesCommitted);
                        });
                    break;
            }
        }

        /// <summary>
        /// A model can be moved only when it is present (not a missing model) and its library is
        /// not read-only.
        /// </summary>
        private bool CanExecuteEditModelNamespaceCommand(IModelDefinition model) =>
            model.IsMissingModel == false && model.LibraryDefinition.IsReadOnly == false;

        /// <summary>
        /// A delete also requires that the model type allows removal.
        /// </summary>
        private bool CanExecuteDeleteModelCommand(IModelDefinition model) =>
            model.ModelType.IsModelRemovalAllowed() && model.IsMissingModel == false &&
            model.LibraryDefinition.IsReadOnly == false;

        /// <summary>
        /// Each removable kind opens the apply-refactoring dialog with its own removal task. Types
        /// with no case, such as ViewElement, do nothing.
        /// </summary>
        private void ExecuteDeleteModelCommand(IModelDefinition model)
        {
            switch (model.ModelType)
            {
                case ModelType.Entity:
                    TriggerEntityDeleteRefactoring(model);
                    break;
                case ModelType.ViewElementPack:
                    TriggerElementPackDeleteRefactoring(model);
                    break;
                case ModelType.ExternalReference:
                    TriggerExternalReferenceDeleteRefactoring(model);
                    break;
                case ModelType.SoapServiceReference:
                case ModelType.RestServiceReference:
                case ModelType.GrpcServiceReference:
                    TriggerServiceReferenceDeleteRefactoring(model);
                    break;
                case ModelType.DataTransfer:
                    TriggerDataContractDeleteRefactoring(model);
                    break;
            }
        }

        /// <summary>
        /// A model that is not an IServiceReferenceDefinition opens no dialog.
        /// </summary>
        private void TriggerServiceReferenceDeleteRefactoring(IModelDefinition model)
        {
            if (!(model is IServiceReferenceDefinition serviceRef)) { return; }

            // Opens the modal apply-refactoring view. The configuration callback sets the model
            // being removed, the refactoring request to run and what happens afterwards.
            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                                     viewModel =>
                                                                                                     {
                                                                                                         viewModel.RefactoringSource = model;

                                                                                                         var serviceReferenceRefactoringTask = new RemoveServiceReferenceRefactoringTask(serviceRef);

                                                                                                         // Each call returns a new one-item collection, but
                                                                                                         // all of them share the single removal task created
                                                                                                         // above.
                                                                                                         viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(serviceReferenceRefactoringTask, OperatingContext) };

                                                                                                         // After the refactoring, only the diagram is
                                                                                                         // refreshed. The method group fits because
                                                                                                         // RefreshDiagram takes the Identifier argument.
                                                                                                         viewModel.PostRefactoringAction = RefreshDiagram;
                                                                                                     });
        }

        private void TriggerDataContractDeleteRefactoring(IModelDefinition model)
        {
            // A model that is not an IDataTransferDefinition opens no dialog.
            if (!(model is IDataTransferDefinition dataTransfer)) { return; }

            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                                     viewModel =>
                                                                                                     {
                                                                                                         viewModel.RefactoringSource = model;

                                                                                                         var dataRefactoringTask = new RemoveDataTransferRefactoringTask(dataTransfer);

                                                                                                         viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(dataRefactoringTask, OperatingContext) };

                                                                                                         // Unlike the service, external reference and element
                                                                                                         // pack removals, this one regenerates code and
                                                                                                         // refreshes the primary workspace before refreshing
                                                                                                         // the diagram, all under a wait cursor.
                                                                                                         viewModel.PostRefactoringAction = identifier =>
                                                                                                         {
                                                                                                             using (WaitCursor.StartWait())
                                                                                                             {
                                                                                                                 CodeProviderService.Current.Generate();
                                                                                                                 RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                                                                                                                 RefreshDiagram(null);
                                                                                                             }
                                                                                                         };
                                                                                                     });
        }

        private void TriggerExternalReferenceDeleteRefactoring(IModelDefinition model)
        {
            // A model that is not an IExternalReferenceDefinition opens no dialog.
            if (!(model is IExternalReferenceDefinition externalReference)) { return; }

            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                                     viewModel =>
                                                                                                     {
                                                                                                         viewModel.RefactoringSource = model;

                                                                                                         var externalRefactoringTask = new RemoveExternalReferenceRefactoringTask(externalReference);

                                                                                                         viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(externalRefactoringTask, OperatingContext) };

                                                                                                         viewModel.PostRefactoringAction = RefreshDiagram;
                                                                                                     });
        }

        private void TriggerElementPackDeleteRefactoring(IModelDefinition declaringElementPack)
        {
            // A model that is not an IViewElementPackDefinition opens no dialog.
            if (!(declaringElementPack is IViewElementPackDefinition viewElementPack)) { return; }

            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                                     viewModel =>
                                                                                                     {
                                                                                                         viewModel.RefactoringSource = declaringElementPack;
                                                                                                         
                                                                                                         var elementPackRefactoringTask = new RemoveElementPackRefactoringTask(viewElementPack);

                                                                                                         viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(elementPackRefactoringTask, OperatingContext) };

                                                                                                         viewModel.PostRefactoringAction = RefreshDiagram;
                                                                                                     });
        }

        /// <summary>
        /// Unlike the other removal triggers, this method has no type check before opening the
        /// dialog. After the entity is removed, it regenerates code and refreshes the primary
        /// workspace and the diagram, as the data contract removal does.
        /// </summary>
        private void TriggerEntityDeleteRefactoring(IModelDefinition declaringEntity)
        {
            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                                     viewModel =>
                                                                                                     {
                                                                                                         viewModel.RefactoringSource = declaringEntity;
                                                                                                         var entityRefactoringTask = new RemoveEntityRefactoringTask(declaringEntity as IEntityDefinition);

                                                                                                         viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(entityRefactoringTask, OperatingContext) };

                                                                                                         viewModel.PostRefactoringAction = identifier =>
                                                                                                         {
                                                                                                             using (WaitCursor.StartWait())
                                                                                                             {
                                                                                                                 CodeProviderService.Current.Generate();
                                                                                                                 RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                                                                                                                 RefreshDiagram(null);
                                                                                                             }
                                                                                                         };
                                                                                                     });
        }

        private void ExecuteNavigateToModelCommand(IModelDefinition model)
        {
            // Delegates to the shared navigation service, using this explorer's operating context.
            ModelNavigationService.Current.Navigate(model, OperatingContext);
        }

        private void ExecuteShowOrHideEntityDetailsCommand()
        {
            // Clearing the selection hides the panel through the SelectedNamespace setter and
            // empties the model list.
            SelectedNamespace = null;
        }

        private void ExecuteAddViewResourceCommand()
        {
            NavigationService.Current.NavigateTo<IResourceEditorViewModel>(RegionNames.DialogRegion);
        }

        /// <summary>
        /// Raised by the entity move dialog. The whole diagram is rebuilt, since a move can add or
        /// remove namespaces.
        /// </summary>
        private void OnModelChangesCommitted(object sender, DataEditorEventArgs e)
        {
            RefreshDiagram(null);
        }

        /// <summary>
        /// Counts models whose own type equals the current filter. UpdateSelectedNamespace uses it
        /// as the figure each candidate type must beat.
        /// </summary>
        private bool FilterNamespaceModels(IModelDefinition model)
        {
            return model.ModelType == FilteredModelType;
        }

        private void ExecuteProjectReloadEndEvent(ProjectReloadEndEventData eventData)
        {
            // The library is looked up again by id, so this view works with the library definition
            // the reloaded project returns rather than the one held before the reload.
            LibraryDefinition = _libraryDefinitionService.FindById(LibraryDefinition.Id);

            RefreshDiagram(null);
        }

        private void ExecuteChangeModelFilterTypeCommand(ModelType? modelType)
        {
            // A null parameter, for example from an unset binding, is ignored.
            if (!modelType.HasValue) { return; }

            FilteredModelType = modelType.Value;

            // Needed because the FilteredModelType setter only stores the filter and does not
            // reload the list.
            RefreshNamespaceModelsCollection();
        }

        private void ExecuteAddLocalizationLibraryCommand()
        {
            // Opens the dialog for adding a localization library to this library.
            var parameters = new AddLibraryNavigationParameters(LibraryDefinition.Id);

            NavigationService.Current.NavigateTo<AddLibraryNavigationParameters, IAddLibraryViewModel>(
                RegionNames.DialogRegion, parameters);
        }

        private void ExecuteAddEntityCommand()
        {
            // Category is the last dot-separated segment of the namespace name. For example,
            // "Sales.Orders" gives "Orders", while a name without a dot, such as "Sales", gives an
            // empty category.
            var categoryName = string.Empty;

            if (SelectedNamespace != null && SelectedNamespace.Name.IsNullOrEmpty() == false)
            {
                var index = SelectedNamespace.Name.LastIndexOf('.');
                categoryName = index < 0 ? string.Empty : SelectedNamespace.Name.Substring(index + 1);
            }

            // With nothing selected, the creator receives an empty namespace extension and an
            // empty category.
            var parameters =
                new EntityCreatorNavigationParameters(LibraryDefinition.Id, SelectedNamespace?.NamespaceExtension ?? string.Empty)
                {
                    CategoryName = categoryName
                };

            NavigationService.Current.NavigateTo<EntityCreatorNavigationParameters, IEntityCreatorViewModel>(
                RegionNames.DialogRegion, parameters);
        }

        private void ExecuteAddEnumerationCommand()
        {
            var categoryName = string.Empty;

            if (SelectedNamespace != null && SelectedNamespace.Name.IsNullOrEmpty() == false)
            {
                var index = SelectedNamespace.Name.LastIndexOf('.');
                categoryName = index < 0 ? string.Empty : SelectedNamespace.Name.Substring(index + 1);
            }

            // The only difference from ExecuteAddEntityCommand is the extra true argument passed
            // to the same creator parameters.
            var parameters =
                new EntityCreatorNavigationParameters(LibraryDefinition.Id, SelectedNamespace?.NamespaceExtension ?? string.Empty, true)
                {
                    CategoryName = categoryName
                };

            NavigationService.Current.NavigateTo<EntityCreatorNavigationParameters, IEntityCreatorViewModel>(
                RegionNames.DialogRegion, parameters);
        }

        private void ExecuteEditLocalizationCommand()
        {
            // Opens the localization editor for the whole library; the selected namespace plays no
            // part.
            var parameters = new LocalizationEditorNavigationParameters(LibraryDefinition.Id);

            NavigationService.Current.NavigateTo<LocalizationEditorNavigationParameters, ILocalizationEditorViewModel>(
                RegionNames.DialogRegion, parameters);
        }

        private void ExecuteEditViewElementCompatibilitiesCommand()
        {
            // Unlike most commands here, this opens in the primary workspace rather than the
            // dialog region.
            var parameters = new ViewElementCompatibilityEditorNavigationParameters(LibraryDefinition.Id);

            NavigationService
                .Current.NavigateTo<ViewElementCompatibilityEditorNavigationParameters,
                    IViewElementCompatibilityEditorViewModel>(RegionNames.PrimaryWorkSpace, parameters);
        }

        private void ExecuteAddElementPackCommand()
        {
            // Also opens in the primary workspace. Only the library id is passed, so the new pack
            // is not tied to the selected namespace.
            var parameters = new ViewEditorNavigationParameters(LibraryDefinition.Id);

            NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewElementPackEditorViewModel>(
                RegionNames.PrimaryWorkSpace, parameters);
        }

        private void ExecuteAddViewElementCommand()
        {
            // Only the library id is passed; the selected namespace is not used.
            var parameters = new ViewElementCreatorNavigationParameters(LibraryDefinition.Id);

            NavigationService.Current.NavigateTo<ViewElementCreatorNavigationParameters, IViewElementCreatorViewModel>(
                RegionNames.DialogRegion, parameters);
        }

        private void ExecuteAddServiceReferenceCommand()
        {
            // Here the category falls back to the whole name when it has no dot, since LastIndexOf
            // gives -1 and Substring starts at 0: "Sales" gives "Sales", unlike the entity
            // command. With nothing selected, both values are null.
            var parameters = new ServiceReferenceCreatorNavigationParameters(LibraryDefinition.Id)
            {
                CategoryName = SelectedNamespace?.Name.Substring(SelectedNamespace.Name.LastIndexOf('.') + 1),
                NamespaceExtension = SelectedNamespace?.NamespaceExtension
            };

            NavigationService
                .Current.NavigateTo<ServiceReferenceCreatorNavigationParameters, IServiceReferenceCreatorViewModel>(
                    RegionNames.DialogRegion, parameters);
        }

        private void ExecuteAddExternalReferenceCommand()
        {
            // With nothing selected, the editor receives empty strings rather than nulls.
            var currentNs = string.Empty;
            var categoryName = string.Empty;

            if (SelectedNamespace != null)
            {
                currentNs = SelectedNamespace.NamespaceExtension;
                // As with service references, a name without a dot becomes the whole category.
                categoryName = SelectedNamespace.Name.Substring(SelectedNamespace.Name.LastIndexOf('.') + 1);
            }

            var parameters = new ExternalReferenceEditorNavigationParameters(LibraryDefinition.Id, currentNs)
            {
                CategoryName = categoryName
            };

            NavigationService
                .Current.NavigateTo<ExternalReferenceEditorNavigationParameters, IExternalReferenceEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, parameters);
        }

        private void ExecuteAddDataTransferCommand()
        {
            // Only the category is passed, derived as in the external reference command. The
            // namespace extension is not handed to the data contract creator.
            var categoryName = string.Empty;

            if (SelectedNamespace != null)
            {
                categoryName = SelectedNamespace.Name.Substring(SelectedNamespace.Name.LastIndexOf('.') + 1);
            }

            var parameters = new DataTransferCreatorNavigationParameters(LibraryDefinition.Id)
            {
                CategoryName = categoryName
            };

            NavigationService
                .Current.NavigateTo<DataTransferCreatorNavigationParameters, IDataTransferCreatorViewModel>(
                    RegionNames.DialogRegion, parameters);
        }
    }
}
