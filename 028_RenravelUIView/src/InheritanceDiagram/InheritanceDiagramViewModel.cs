/*
 * Builds and lays out a diagram of inheritance links among models of one kind, class or interface,
 * chosen by navigation parameters. InitializeModel reads that kind before base initialization, and
 * MapInheritance rebuilds the diagram on first load and on later navigation, but only when the
 * model service's last-update timestamp has moved past lastLayoutTimestamp. Each model gets a
 * node, plus a connection from its base model when that base lies in the operating context. The
 * horizontal hierarchy layout then positions the nodes, sorted by namespace and then name.
 * Commands jump to a searched node, open a model's definition, or switch to the diagram of the
 * other model kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common;
using Renravel.Common.Utility;
using Renravel.DataManagement.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls.SearchComboBox;
using Renravel.UI.View.Diagramming;
using Microsoft.Win32;
using Mindscape.WpfDiagramming.Foundation;
using Prism.Commands;
using Prism.Regions;
using ContextExtensions = MiriRa.BoundedContext.ContextExtensions;

namespace Renravel.UI.View.InheritanceDiagram
{
    public class InheritanceDiagramViewModel : HierarchicalDiagramViewModel<InheritableModelHierarchicalNode>,
        IInheritanceDiagramViewModel
    {
        /// <summary>
        /// Node size and spacing come from application resources in the constructor and feed both
        /// the layout algorithm and each new node's bounds.
        /// </summary>
        private readonly double hNodeSpacing;
        private readonly double nodeHeight;
        private readonly double nodeWidth;
        private readonly double vNodeSpacing;
        /// <summary>
        /// Starts at 0, so the diagram is only built once the service reports a timestamp greater
        /// than 0.
        /// </summary>
        private long lastLayoutTimestamp;

        private DelegateCommand<IInheritanceModel> navigateToModelCommand;

        private DelegateCommand navigateToOtherModelDiagramCommand;

        private DelegateCommand<QuickSearchResult> navigateToSearchResultCommand;

        private ModelType inheritanceModelType;

        public override string Title => "Inheritance Diagram";

        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public DelegateCommand<IInheritanceModel> NavigateToModelCommand
        {
            get => navigateToModelCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateToModelCommand, value))
                    return;
                navigateToModelCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand NavigateToOtherModelDiagramCommand
        {
            get => navigateToOtherModelDiagramCommand;
            set
            {
                if (Equals(NavigateToOtherModelDiagramCommand, value))
                    return;
                OnPropertyChanging();
                navigateToOtherModelDiagramCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<QuickSearchResult> NavigateToSearchResultCommand
        {
            get => navigateToSearchResultCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateToSearchResultCommand, value))
                    return;
                navigateToSearchResultCommand = value;
                OnPropertyChanged();
            }
        }

        public ModelType InheritanceModelType
        {
            get => inheritanceModelType;
            private set
            {
                if (inheritanceModelType == value)
                    return;
                // The other model type, both type names and the search result type are all
                // computed from this field, so their change notifications are raised together with
                // its own.
                OnPropertyChanging(nameof(OtherInheritanceModelType));
                OnPropertyChanging(nameof(OtherInheritanceModelTypeName));
                OnPropertyChanging(nameof(InheritanceModelTypeName));
                OnPropertyChanging(nameof(QuickSearchResultType));
                OnPropertyChanging();
                inheritanceModelType = value;
                OnPropertyChanged(nameof(OtherInheritanceModelType));
                OnPropertyChanged(nameof(OtherInheritanceModelTypeName));
                OnPropertyChanged(nameof(InheritanceModelTypeName));
                OnPropertyChanged(nameof(QuickSearchResultType));
                OnPropertyChanged();
            }
        }

        public ModelType OtherInheritanceModelType
        {
            get
            {
                // Interface maps to Class and every other value maps to Interface, so Class maps
                // to Interface.
                if (InheritanceModelType == ModelType.Interface)
                    return ModelType.Class;
                return ModelType.Interface;
            }
        }

        public string InheritanceModelTypeName => EnumFriendlyNameRetriever.RetrieveFriendlyName(InheritanceModelType);
        public string OtherInheritanceModelTypeName => EnumFriendlyNameRetriever.RetrieveFriendlyName(OtherInheritanceModelType);

        public QuickSearchResultType QuickSearchResultType
        {
            get
            {
                // Class searches for Entity results and any other kind searches for Interface
                // results.
                if (InheritanceModelType != ModelType.Class)
                    return QuickSearchResultType.Interface;
                return QuickSearchResultType.Entity;
            }
        }

        public ConnectionPointDirection FlowDirection
        {
            get => flowDirection;
            set
            {
                if (flowDirection == value)
                    return;
                OnPropertyChanging();
                flowDirection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to Right, which matches connections running from a base node's right point to a
        /// derived node's left point.
        /// </summary>
        private ConnectionPointDirection flowDirection = ConnectionPointDirection.Right;

        public InheritanceDiagramViewModel(IInheritanceDiagramView view)
            : base(view)
        {
            hNodeSpacing = Convert.ToDouble(System.Windows.Application.Current.Resources["ModelNodeHorizontalSpacing"]);
            nodeHeight = Convert.ToDouble(System.Windows.Application.Current.Resources["ModelNodeHeight"]);
            nodeWidth = Convert.ToDouble(System.Windows.Application.Current.Resources["ModelNodeWidth"]);
            vNodeSpacing = Convert.ToDouble(System.Windows.Application.Current.Resources["ModelNodeVerticalSpacing"]);

            // The search command can only execute once a non-null result is selected.
            NavigateToSearchResultCommand = new DelegateCommand<QuickSearchResult>(NavigateToQuickSearchResult, CanNavigateToQuickSearchResult);
            NavigateToModelCommand = new DelegateCommand<IInheritanceModel>(NavigateToInheritanceModel);
            NavigateToOtherModelDiagramCommand = new DelegateCommand(NavigateToOtherModelDiagram);
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            InheritanceDiagramNavigationParameters navigationParameters = new InheritanceDiagramNavigationParameters(navigationContext.Parameters);
            // The kind is assigned before the base call, so it is already in place while the base
            // initialization runs.
            InheritanceModelType = navigationParameters.InheritanceModelType;
            base.InitializeModel(navigationContext);
        }

        public void MapInheritance()
        {
            long newLayoutTimestamp = RetrieveLatestChangeTimestamp();
            // For example, with a stored value of 5 and a service value of 5 nothing happens; a
            // service value of 7 rebuilds the diagram and stores 7.
            if (lastLayoutTimestamp >= newLayoutTimestamp)
                return;
            lastLayoutTimestamp = newLayoutTimestamp;

            // Connections and nodes are cleared so each rebuild starts from an empty diagram and
            // RetrieveNodeForId cannot find stale nodes.
            DiagramModel.Connections.Clear();
            DiagramModel.Nodes.Clear();

            // Models come sorted by name, so nodes are added in alphabetical order, though the
            // layout re-sorts them.
            IList<IInheritanceModel> allMapableModels = RetrieveMapableModels();
            foreach (IInheritanceModel baseMapableModel in allMapableModels)
            {
                // A model may already have a node because it was mapped earlier as another model's
                // base, so the existing node is reused to keep one node per Id.
                var baseModelNode = RetrieveNodeForId(baseMapableModel.Id) ?? MapNodeForInheritanceModel(baseMapableModel, baseMapableModel.Name);
                InheritableModelHierarchicalNode baseOrInterfaceModelNode = null;
                // A base outside the operating context gets no node and no connection, so its
                // derived model appears as a root.
                if ((baseMapableModel.BaseModel != null) && ContextExtensions.IsInContext(baseMapableModel.BaseModel, OperatingContext))
                    baseOrInterfaceModelNode = RetrieveNodeForId(baseMapableModel.BaseModel.Id) ?? MapNodeForInheritanceModel(baseMapableModel.BaseModel as IInheritanceModel, baseMapableModel.BaseModel.Name);
                if (baseOrInterfaceModelNode is not null)
                {
                    // The link runs from the base's right point to the derived model's left point,
                    // so bases sit to the left of what inherits from them.
                    HierarchicalNodeConnection connection = new HierarchicalNodeConnection(baseOrInterfaceModelNode.RightConnectionPoint, baseModelNode.LeftConnectionPoint);
                    DiagramModel.Connections.Add(connection);
                }
            }

            ApplyLayoutAlgorithm();
        }

        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            InheritanceDiagramNavigationParameters navigationParameters = new InheritanceDiagramNavigationParameters(navigationContext.Parameters);
            // An existing view is reused only for the same model kind, so the class and interface
            // diagrams stay separate targets.
            return navigationParameters.InheritanceModelType == InheritanceModelType;
        }

        protected override void OnViewInitiallyLoaded()
        {
            base.OnViewInitiallyLoaded();

            // The first mapping can be slow, so it runs under a wait cursor.
            using (WaitCursor.StartWait())
            {
                MapInheritance();
            }
        }

        protected override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // DiagramModel may not exist yet on navigation before load; in that case mapping waits
            // for OnViewInitiallyLoaded.
            if (DiagramModel is not null)
                MapInheritance();
        }

        protected override IEnumerable<InheritableModelHierarchicalNode> SortNodes(IEnumerable<InheritableModelHierarchicalNode> unsortedNodes)
        {
            // Sibling nodes are ordered by namespace, and nodes in the same namespace by name.
            return unsortedNodes.OrderBy(node => node.Namespace).ThenBy(node => node.Name);
        }

        protected override void ApplyLayoutAlgorithm()
        {
            // Layout is skipped until ConfigureLayoutAlgorithm has set an algorithm.
            if (LayoutAlgorithm is not null)
                LayoutAlgorithm.Run(DiagramModel);
        }

        protected override void ConfigureLayoutAlgorithm()
        {
            // The configured sizes and spacings let the algorithm place nodes on a regular grid,
            // and SortNodes decides the order within each level.
            LayoutAlgorithm = new HorizontalHierarchyLayoutAlgorithm<InheritableModelHierarchicalNode>(nodeWidth, nodeHeight, hNodeSpacing, vNodeSpacing)
            {
                SortNodesFunction = SortNodes
            };
        }

        private long RetrieveLatestChangeTimestamp()
        {
            long latestTimestamp = 0;
            // The value is set only if the callback runs for this model kind; otherwise 0 is
            // returned and MapInheritance leaves the diagram as it is.
            ModelDefinitionServicesUtil.ForModelType(InheritanceModelType, service => latestTimestamp = service.LastUpdateTimestamp);
            return latestTimestamp;
        }

        private IList<IInheritanceModel> RetrieveMapableModels()
        {
            // Definitions that do not implement IInheritanceModel are dropped by OfType.
            return ModelDefinitionServicesUtil.RetrieveDefinitionsForModelTypes(OperatingContext, InheritanceModelType)
                .OfType<IInheritanceModel>()
                .OrderBy(modelDefinition => modelDefinition.Name)
                .ToList();
        }

        private InheritableModelHierarchicalNode RetrieveNodeForId(Renravel.Common.Identifiers.Identifier nodeId)
        {
            // A linear search over the current nodes that returns null when no node has this Id.
            return DiagramModel.Nodes.OfType<InheritableModelHierarchicalNode>().FirstOrDefault(node => node.Id == nodeId);
        }

        private InheritableModelHierarchicalNode MapNodeForInheritanceModel(IInheritanceModel modelDefinition, string name)
        {
            // Nodes start at the origin with the configured size; ApplyLayoutAlgorithm moves them
            // into place afterwards.
            InheritableModelHierarchicalNode node = new InheritableModelHierarchicalNode()
            {
                Bounds = new Rect(0, 0, nodeWidth, nodeHeight),
                ModelDefinition = modelDefinition,
                Name = name,
                CollapseCommand = ToggleCollapseNodeCommand,
                NavigateToCommand = NavigateToNodeCommand
            };
            DiagramModel.Nodes.Add(node);

            return node;
        }

        #region Commands
        private void NavigateToQuickSearchResult(QuickSearchResult searchResult)
        {
            // The search result is matched to a node by Id within the current diagram only.
            InheritableModelHierarchicalNode targetNode = RetrieveNodeForId(searchResult.Result.Id);
            NavigateToNode(targetNode);
        }

        private bool CanNavigateToQuickSearchResult(QuickSearchResult searchResult)
        {
            return searchResult is not null;
        }

        private void NavigateToInheritanceModel(IInheritanceModel modelDefinition)
        {
            // Opens the model's own definition within the current operating context rather than
            // moving within the diagram.
            ModelNavigationService.Current.Navigate(modelDefinition, OperatingContext);
        }

        private void NavigateToOtherModelDiagram()
        {
            // The parameters carry the other model kind, so IsNavigationTarget on this view does
            // not match them.
            InheritanceDiagramNavigationParameters parameters = new InheritanceDiagramNavigationParameters(OtherInheritanceModelType);
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<InheritanceDiagramNavigationParameters, IInheritanceDiagramViewModel>(RegionNames.PrimaryWorkSpace, parameters);
            }
        }
        #endregion
    }
}
