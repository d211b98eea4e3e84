/*
 * Builds a flow diagram of one data transfer definition and its direct neighbours. SynchronizeData
 * empties DiagramModel and the Nodes map. Once the view has reported a positive size and a
 * ModelDefinition exists, it fills the map with DataTransferGraphNode.Create and then
 * ArrangeDiagram lays out three vertically centred columns: inbound nodes, the current definition
 * and outbound nodes. The view supplies the diagram size and ArrangeDiagramCommand and calls
 * LoadDiagram when loaded, and a property update for the same entity redraws the diagram.
 * ExpandCommand toggles IsExpanded along with the source editor's expanded tab, and
 * NodeNavigationCommand navigates to a clicked node's definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common.Events;
using MiriRa.Common;
using MiriRa.DataTransfer;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
using Renravel.UI.View.EntityEditor;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Prism.Commands;
using Prism.Events;

namespace Renravel.UI.View.DataTransferEditor
{
    public class DataTransferDetailDiagramViewModel :
        DataTransferEditorComponentViewModel,
        IDataTransferDetailDiagramViewModel
    {
        #region Fields

        /// <summary>
        /// Maps each definition to its graph node. It is filled by DataTransferGraphNode.Create and
        /// emptied at the start of every SynchronizeData, and ArrangeDiagram reads the current
        /// definition's node from it.
        /// </summary>
        private readonly Dictionary<IDataTransferDefinition, DataTransferGraphNode> Nodes;

        private DelegateCommand _ExpandCommand;
        private DelegateCommand _ArrangeDiagramCommand;
        private DelegateCommand<DataTransferGraphNode> _NodeNavigationCommand;
        private double _DiagramHeight;
        private double _DiagramWidth;
        private bool _IsExpanded;
        private FlowDiagramModel _DiagramModel;
        private ConnectionPointDirection _FlowDirection;

        #endregion

        #region Properties

        public DelegateCommand ExpandCommand
        {
            get { return _ExpandCommand; }
            set
            {
                // Like the other setters here, this one returns early on an equal value, so no
                // change notifications are raised.
                if (Equals(_ExpandCommand, value))
                {
                    return;
                }
                
                OnPropertyChanging(nameof(ExpandCommand));
                _ExpandCommand = value;
                OnPropertyChanged(nameof(ExpandCommand));
            }
        }

        public DelegateCommand ArrangeDiagramCommand
        {
            get { return _ArrangeDiagramCommand; }
            set
            {
                if (Equals(_ArrangeDiagramCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ArrangeDiagramCommand));
                _ArrangeDiagramCommand = value;
                OnPropertyChanged(nameof(ArrangeDiagramCommand));
            }
        }

        public DelegateCommand<DataTransferGraphNode> NodeNavigationCommand
        {
            get { return _NodeNavigationCommand; }
            set
            {
                OnPropertyChanging(nameof(NodeNavigationCommand));
                if (Equals(NodeNavigationCommand, value))
                {
                    return;
                }

                _NodeNavigationCommand = value;
                OnPropertyChanged(nameof(NodeNavigationCommand));
            }
        }

        public double DiagramHeight
        {
            get { return _DiagramHeight; }
            set
            {
                // The sizes are compared exactly, so reporting the same size again raises no
                // notifications.
                if (_DiagramHeight == value)
                {
                    return;
                }
                
                OnPropertyChanging(nameof(DiagramHeight));
                _DiagramHeight = value;
                OnPropertyChanged(nameof(DiagramHeight));
            }
        }

        public double DiagramWidth
        {
            get { return _DiagramWidth; }
            set
            {
                if (_DiagramWidth == value)
                {
                    return;
                }
                
                OnPropertyChanging(nameof(DiagramWidth));
                _DiagramWidth = value;
                OnPropertyChanged(nameof(DiagramWidth));
            }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded == value)
                {
                    return;
                }
                
                OnPropertyChanging(nameof(IsExpanded));
                _IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public FlowDiagramModel DiagramModel
        {
            get { return _DiagramModel; }
            set
            {
                if (Equals(_DiagramModel, value))
                {
                    return;
                }
                
                OnPropertyChanging(nameof(DiagramModel));
                _DiagramModel = value;
                OnPropertyChanged(nameof(DiagramModel));
            }
        }

        public ConnectionPointDirection FlowDirection
        {
            get { return _FlowDirection; }
            set
            {
                if (_FlowDirection == value)
                {
                    return;
                }
                
                OnPropertyChanging(nameof(FlowDirection));
                _FlowDirection = value;
                OnPropertyChanged(nameof(FlowDirection));
            }
        }

        #endregion

        #region Constructors

        public DataTransferDetailDiagramViewModel(IDataTransferDetailDiagramView view) : base(view)
        {
            Nodes = new Dictionary<IDataTransferDefinition, DataTransferGraphNode>();
        }

        #endregion

        #region Public Members

        public void LoadDiagram()
        {
            // The view calls this from the surface's Loaded handler, after setting DiagramWidth
            // and DiagramHeight.
            SynchronizeData();
        }

        #endregion

        #region ModelEditorComponentViewModel Members

        protected override void SynchronizeData()
        {
            // Everything is cleared first, so with a zero size or no definition the diagram ends
            // up empty rather than stale. DiagramModel must already exist, which Initialize
            // ensures.
            DiagramModel.Connections.Clear();
            DiagramModel.Nodes.Clear();
            Nodes.Clear();

            // The layout positions come from these sizes, so nothing is drawn until the view has
            // reported a positive width and height.
            if (DiagramWidth > 0 && DiagramHeight > 0)
            {
                if (ModelDefinition != null)
                {
                    // Create all nodes tree.
                    DataTransferGraphNode.Create(ModelDefinition, Nodes, OperatingContext);

                    // Draw selected node hierarchy.
                    ArrangeDiagram(ModelDefinition);
                }
            }
        }

        #endregion

        #region ViewModelBase Members

        /// <summary>
        ///     When implemented in a derived class, performs
        ///     initialization for the view.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Title = "Diagram";

            IsExpanded = false;
            // SynchronizeData clears this model's collections without checking for null, so the
            // model must be created before any synchronization.
            DiagramModel = new FlowDiagramModel();
        }

        /// <summary>
        ///     Performs configuration of commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            ExpandCommand = new DelegateCommand(
                () =>
                {
                    // When this runs, the view has already moved itself into the expanded host, or
                    // back out of it, based on the previous value of IsExpanded.
                    if (!IsExpanded)
                    {
                        IsExpanded = true;
                        SourceEditor.ShowExpandedTab = true;
                    }
                    else
                    {
                        SourceEditor.ShowExpandedTab = false;
                        IsExpanded = false;
                    }
                });

            NodeNavigationCommand = new DelegateCommand<DataTransferGraphNode>(
                o =>
                {
                    // o is the node bound to the clicked diagram item, and navigation uses its
                    // definition together with the current operating context.
                    ModelNavigationService.Current.Navigate(o.DataTransferDefinition, OperatingContext);
                });
        }

        /// <summary>
        ///     Performs configuration of events.
        /// </summary>
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // Subscribe to the entity property updated event.
            AutoCleanupAction(
                () => PropertyUpdatedEvent.SubscribeUsing(
                    o =>
                    {
                        // The diagram is redrawn only for updates to the entity being shown, and
                        // only when the event carries an old or a new property definition. It then
                        // records the current time in ticks as the last update.
                        if (ModelDefinition != null)
                            if (ModelDefinition.Id == o.EntityId)
                            {
                                if (o.NewEntityDefinitionProperty != null || o.OldEntityDefinitionProperty != null)
                                {
                                    SynchronizeData();
                                    LastUpdateTimestamp = DateTime.Now.Ticks;
                                }
                            }
                    }),
                PropertyUpdatedEvent.UnsubscribeFrom);
        }

        #endregion

        #region Methods (Private) 

        private void ArrangeDiagram(IDataTransferDefinition o)
        {
            // The indexer throws KeyNotFoundException if DataTransferGraphNode.Create did not add
            // the current definition to Nodes.
            var node = Nodes[o];

            // Note diagram position and height settings.
            var width = node.Bounds.Width;
            // Spacing for every column uses the current node's width and height, while each placed
            // node keeps its own size.
            var height = node.Bounds.Height;
            var diagramWidth = DiagramWidth;
            var diagramHeight = DiagramHeight;

            // Spacing values.
            var gutterY = 25;
            // For example, with width 200 and gutterX 50, totalWidth is 600 + 100 = 700. With
            // diagramWidth 1000, anchorX is 500 − 350 = 150, so the inbound column starts at
            // x=150, the target at 400 and the outbound column at 650.
            var gutterX = 50;

            // Columns widths.
            var totalWidth = (width*3) + (gutterX*2);

            // Calc middle position.
            var anchorX = (double)diagramWidth / 2 - totalWidth / 2;

            // Draw inbound nodes.
            var inboundLinksCount = node.InboundConnections.Count();
            // With no inbound connections, the left column stays empty but the target is still
            // placed in the middle column.
            if (inboundLinksCount > 0)
            {
                // Get the height of all link nodes together.
                var totalHeight = (inboundLinksCount*height) + ((inboundLinksCount - 1)*gutterY);

                // Calc starting position.
                var anchorY = (double) diagramHeight/2 - (totalHeight/2);

                // For example, 3 inbound nodes of height 60 with gutterY 25 give totalHeight 180 +
                // 50 = 230. With diagramHeight 500, the first node's top is at 250 − 115 = 135,
                // and the next ones are at 220 and 305.
                foreach (var x in node.InboundConnections)
                {
                    DiagramModel.Nodes.Add(x);
                    x.Bounds = new Rect(new Point(anchorX, anchorY), x.Bounds.Size);
                    anchorY += height + gutterY;

                    // Each inbound node is linked from its right connection point to the target's
                    // left connection point.
                    DiagramModel.Connections.Add(
                        new DiagramConnection(x.RightConnectionPoint, node.LeftConnectionPoint));
                }
            }

            // Draw target node.
            anchorX += width + gutterX;
            var primaryNode = node;
            primaryNode.Bounds = new Rect(
                new Point(anchorX, (double) diagramHeight/2 - height/2), primaryNode.Bounds.Size);
            // IsCurrent marks the node of the definition being edited.
            primaryNode.IsCurrent = true;
            DiagramModel.Nodes.Add(primaryNode);

            // Steps past the target column to the x where the outbound column starts.
            anchorX += width + gutterX;

            var outboundLinksCount = node.OutboundConnections.Count();
            if (outboundLinksCount > 0)
            {
                // Get the height of all link nodes together.
                var totalHeight = (outboundLinksCount*height) + ((outboundLinksCount - 1)*gutterY);

                // Calc starting position.
                var anchorY = (double) diagramHeight/2 - (totalHeight/2);

                foreach (var x in node.OutboundConnections)
                {
                    DiagramModel.Nodes.Add(x);

                    x.Bounds = new Rect(new Point(anchorX, anchorY), x.Bounds.Size);
                    anchorY += height + gutterY;

                    // Outbound links use HierarchicalNodeConnection, running from the target's
                    // right point to each node's left point, while inbound links use
                    // DiagramConnection.
                    DiagramModel.Connections.Add(
                        new HierarchicalNodeConnection(node.RightConnectionPoint, x.LeftConnectionPoint));
                }
            }

            // The view sets ArrangeDiagramCommand when its data context changes, so it must be set
            // before a diagram is drawn. Running it resets the surface viewport to the origin at
            // zoom 1, so the centred layout shows in place.
            ArrangeDiagramCommand.Execute();
        }

        #endregion
    }
}
