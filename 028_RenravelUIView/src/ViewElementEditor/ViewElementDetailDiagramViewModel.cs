/*
 * Builds a three-column flow diagram around one view element definition: its inbound connections
 * on the left, the definition in the centre and its outbound connections on the right. The view
 * supplies the surface size and the arrange command. Once both dimensions are positive and a
 * definition is set, SynchronizeData clears the diagram, lets ViewElementGraphNode.Create fill the
 * node dictionary, and ApplyNestedDiagramLayout places and connects the nodes before resetting the
 * viewport. Property updates for the same entity rerun that rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using MiriRa.View;
using Renravel.UI.Common;
// ReSharper disable RedundantUsingDirective
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Mindscape.WpfDiagramming.Foundation;
using Prism.Commands;
using Prism.Regions;
using Point = System.Windows.Point;
using Renravel.Common.Events;
using System.Runtime.CompilerServices;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementDetailDiagramViewModel : ViewElementEditorComponentViewModel,
        IViewElementDetailDiagramViewModel
    {
        #region Properties

        /// <summary>
        /// Cleared on every rebuild; the layout reads the current ModelDefinition with the indexer,
        /// so Create must add an entry for it or a KeyNotFoundException follows.
        /// </summary>
        private readonly Dictionary<IViewElementDefinition, ViewElementGraphNode> _nodeDictionary;

        double _diagramHeight;
        public double DiagramHeight
        {
            get => _diagramHeight;
            set
            {
                // These setters return early on an equal value, and otherwise raise
                // PropertyChanging before the store and PropertyChanged after it.
                if (_diagramHeight == value)
                    return;

                OnPropertyChanging();
                _diagramHeight = value;
                OnPropertyChanged();
            }
        }

        double _diagramWidth;
        public double DiagramWidth
        {
            get => _diagramWidth;
            set
            {
                if (_diagramWidth == value)
                    return;

                OnPropertyChanging();
                _diagramWidth = value;
                OnPropertyChanged();
            }
        }

        bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;

                OnPropertyChanging();
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _expandCommand;
        public DelegateCommand ExpandCommand
        {
            get => _expandCommand;
            set
            {
                if (Equals(_expandCommand, value))
                    return;

                OnPropertyChanging();
                _expandCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _arrangeDiagramCommand;
        public DelegateCommand ArrangeDiagramCommand
        {
            get => _arrangeDiagramCommand;
            set
            {
                if (Equals(_arrangeDiagramCommand, value))
                    return;

                OnPropertyChanging();
                _arrangeDiagramCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand<ViewElementGraphNode> _nodeNavigationCommand;
        public DelegateCommand<ViewElementGraphNode> NodeNavigationCommand
        {
            get => _nodeNavigationCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NodeNavigationCommand, value))
                    return;
                _nodeNavigationCommand = value;

                OnPropertyChanged();
            }
        }

        private FlowDiagramModel _diagramModel;
        public FlowDiagramModel DiagramModel
        {
            get => _diagramModel;
            set
            {
                if (Equals(_diagramModel, value))
                    return;

                OnPropertyChanging();
                _diagramModel = value;
                OnPropertyChanged();
            }
        }

        private ConnectionPointDirection _flowDirection;
        public ConnectionPointDirection FlowDirection
        {
            get => _flowDirection;
            set
            {
                if (_flowDirection == value)
                    return;

                OnPropertyChanging();
                _flowDirection = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructors

        public ViewElementDetailDiagramViewModel(IViewElementDetailDiagramView view)
            : base(view)
        {
            _nodeDictionary = new Dictionary<IViewElementDefinition, ViewElementGraphNode>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called by the view's Loaded handler after it has copied the surface size in.
        /// </summary>
        public void LoadDiagram()
        {
            SynchronizeData();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Connections, nodes and the dictionary are all cleared first, so old and new nodes never
        /// mix. With a zero size or no ModelDefinition the diagram is simply left empty.
        /// </summary>
        protected override void SynchronizeData()
        {
            DiagramModel.Connections.Clear();
            DiagramModel.Nodes.Clear();
            _nodeDictionary.Clear();
            if (DiagramWidth > 0 && DiagramHeight > 0 && ModelDefinition != null)
            {
                ViewElementGraphNode.Create(ModelDefinition, _nodeDictionary, OperatingContext);
                ApplyNestedDiagramLayout(ModelDefinition);
            }
        }

        /// <summary>
        /// SynchronizeData uses DiagramModel without a null check, so it is created here; the
        /// surface gets it through the view's binding.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Title = "Diagram";
            IsExpanded = false;
            DiagramModel = new FlowDiagramModel();
        }


        /// <summary>
        /// ArrangeDiagramCommand is not created here; the view assigns it on its data context
        /// change.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            ExpandCommand = new DelegateCommand(Expand);
            NodeNavigationCommand = new DelegateCommand<ViewElementGraphNode>(NavigateToViewElementDefinition);
        }

        /// <summary>
        /// UnsubscribeFrom is passed alongside the subscription for AutoCleanupAction to pair them.
        /// Only updates for this definition's Id that carry an old or new property value rebuild
        /// the diagram and stamp LastUpdateTimestamp with local-time ticks.
        /// </summary>
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            AutoCleanupAction(() => PropertyUpdatedEvent.SubscribeUsing(o =>
                {
                    if (ModelDefinition != null)
                    {
                        if (ModelDefinition.Id == o.EntityId)
                        {
                            if (o.NewEntityDefinitionProperty != null ||
                                o.OldEntityDefinitionProperty != null) 
                            {
                                SynchronizeData();
                                LastUpdateTimestamp = DateTime.Now.Ticks;
                            }
                        }
                    }
                    
                }),
                PropertyUpdatedEvent.UnsubscribeFrom);
        }
        #endregion

        /// <summary>
        /// Three columns, each as wide as the centre node and separated by nodeOffset, are centred
        /// as a group. Example: DiagramWidth 800 and node width 100 give a group 3*100+2*50 = 400
        /// wide starting at x 200, so inbound nodes sit at x 200, the centre at 350 and outbound
        /// nodes at 500.
        /// </summary>
        private void ApplyNestedDiagramLayout(IViewElementDefinition viewElementDefinition)
        {
            var addedNode = _nodeDictionary[viewElementDefinition];

            var nodeWidth = addedNode.Bounds.Width;
            var nodeHeight = addedNode.Bounds.Height;

            var diagramWidth = DiagramWidth;
            var diagramHeight = DiagramHeight;
            
            var nodeSpacing = 25;
            var nodeOffset = 50;

            var centerDimensionsWidth = (nodeWidth * 3) + (nodeOffset * 2);

            var centerDimensionsHorizontalStartPosition = (diagramWidth / 2) - (centerDimensionsWidth / 2);
            
            var inboundNodesCount = addedNode.InboundConnections.Count();
            if (inboundNodesCount > 0)
            {
                // A column of n nodes is n heights plus n-1 gaps, centred vertically. With
                // DiagramHeight 600, node height 40 and 3 nodes it is 170 tall and starts at y
                // 215, giving 215, 280 and 345. Spacing uses the centre node's height, while each
                // side node keeps its own size.
                var inboundNodesTotalHeight = (inboundNodesCount * nodeHeight) + ((inboundNodesCount - 1) * nodeSpacing);

                var verticalInboundNodeStartPosition = (diagramHeight / 2) - (inboundNodesTotalHeight / 2);
                
                foreach (var viewDefinitionReferenceNode in addedNode.InboundConnections)
                {
                    DiagramModel.Nodes.Add(viewDefinitionReferenceNode);
                    viewDefinitionReferenceNode.Bounds = new Rect(new Point(centerDimensionsHorizontalStartPosition, verticalInboundNodeStartPosition), viewDefinitionReferenceNode.Bounds.Size);
                    verticalInboundNodeStartPosition = verticalInboundNodeStartPosition + nodeHeight + nodeSpacing;
                    DiagramModel.Connections.Add(new DiagramConnection(viewDefinitionReferenceNode.RightConnectionPoint, addedNode.LeftConnectionPoint));
                }
            }
            
           

            //Aligh center node
            centerDimensionsHorizontalStartPosition = centerDimensionsHorizontalStartPosition + nodeWidth + nodeOffset;
            // With the numbers above, y = 300-20 = 280, level with the middle of three inbound
            // nodes.
            addedNode.Bounds = new Rect(new Point(centerDimensionsHorizontalStartPosition, (diagramHeight / 2 - nodeHeight/2)), addedNode.Bounds.Size);
            addedNode.IsCurrent = true;
            DiagramModel.Nodes.Add(addedNode);

            centerDimensionsHorizontalStartPosition = centerDimensionsHorizontalStartPosition + nodeWidth + nodeOffset;
            //Holder for outbound
            var outboundNodesCount = addedNode.OutboundConnections.Count();
            if (outboundNodesCount > 0)
            {
                
                var outboundNodesTotalHeight = (outboundNodesCount * nodeHeight) + ((outboundNodesCount - 1) * nodeSpacing);
                var verticalOutboudneNodeStartPosition = (diagramHeight / 2) - (outboundNodesTotalHeight / 2);

                foreach (var viewDefinitionReferenceNode in addedNode.OutboundConnections)
                {
                    DiagramModel.Nodes.Add(viewDefinitionReferenceNode);
                    viewDefinitionReferenceNode.Bounds = new Rect(new Point(centerDimensionsHorizontalStartPosition, verticalOutboudneNodeStartPosition), viewDefinitionReferenceNode.Bounds.Size);
                    verticalOutboudneNodeStartPosition = verticalOutboudneNodeStartPosition + nodeHeight + nodeSpacing;
                    // Outbound edges are HierarchicalNodeConnection from the centre's right point,
                    // unlike the plain DiagramConnection used for inbound edges.
                    DiagramModel.Connections.Add(new HierarchicalNodeConnection(addedNode.RightConnectionPoint, viewDefinitionReferenceNode.LeftConnectionPoint));
                }
            }
            
            // This runs the view's ArrangeDiagram, so the view must already have assigned the
            // command.
            ArrangeDiagramCommand.Execute();
        }

        private void NavigateToViewElementDefinition(ViewElementGraphNode viewElementGraphNode)
        {
            ModelNavigationService.Current.Navigate(viewElementGraphNode.ViewElementDefinition, OperatingContext);
        }

        /// <summary>
        /// The view moves its surface before calling this, so the toggled flag describes where the
        /// surface now is.
        /// </summary>
        private void Expand()
        {
            if (!IsExpanded)
            {
                IsExpanded = true;
                SourceEditor.ShowExpandedTab = true;
                return;
            }

            SourceEditor.ShowExpandedTab = false;
            IsExpanded = false;
        }

      

    }
}
