/*
 * Base view model for WPF diagrams of hierarchical nodes, where subclasses supply node ordering
 * and the layout step. Toggling a node flips its collapsed flag, shows or hides its descendants
 * and their connections in the diagram model, reruns the layout and shifts the viewport
 * horizontally so the node stays in the same place on screen. Navigating to a node first expands
 * every collapsed ancestor through that same toggle path and then centres the viewport on the
 * node. AreAllNodesExpanded is derived from the model's nodes, so change notifications for it are
 * raised whenever the model is replaced or a node is toggled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using Prism.Commands;

namespace Renravel.UI.View.Diagramming
{
    public abstract class HierarchicalDiagramViewModel<TNodeType> : ViewModelBase 
        where TNodeType : HierarchicalNode
    {
        private HierarchicalNodeLayoutAlgorithm<TNodeType> _layoutAlgorithm;
        /// <summary>
        /// The layout algorithm used to layout the current AST in the diagram.
        /// </summary>
        protected HierarchicalNodeLayoutAlgorithm<TNodeType> LayoutAlgorithm
        {
            get => _layoutAlgorithm;
            set
            {
                OnPropertyChanging();
                if (Equals(_layoutAlgorithm, value)) return;
                _layoutAlgorithm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command bound to a node that should be brought into view; it forwards to NavigateToNode.
        /// </summary>
        private DelegateCommand<HierarchicalNode> _navigateToNodeCommand;
        public DelegateCommand<HierarchicalNode> NavigateToNodeCommand
        {
            get => _navigateToNodeCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(_navigateToNodeCommand, value)) return;
                _navigateToNodeCommand = value;
                OnPropertyChanged();
            }
        }

        private IHierarchicalDiagramModel _diagramModel;
        public IHierarchicalDiagramModel DiagramModel
        {
            get => _diagramModel;
            set
            {
                // AreAllNodesExpanded is computed from this model, so its change notifications are
                // raised together with this property's.
                if (ReferenceEquals(_diagramModel, value)) return;
                if (Equals(_diagramModel, value)) return;
                OnPropertyChanging(nameof(AreAllNodesExpanded));
                OnPropertyChanging();
                _diagramModel = value;
                OnPropertyChanged(nameof(AreAllNodesExpanded));
                OnPropertyChanged();
            }
        }
      
        private DelegateCommand<HierarchicalNode> _toggleCollapseNodeCommand;
        public DelegateCommand<HierarchicalNode> ToggleCollapseNodeCommand
        {
            get => _toggleCollapseNodeCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(_toggleCollapseNodeCommand, value)) return;
                _toggleCollapseNodeCommand = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _toggleCollapseAllCommand;
        public DelegateCommand ToggleCollapseAllCommand
        {
            get => _toggleCollapseAllCommand;
            set
            {
                if (ReferenceEquals(_toggleCollapseAllCommand, value)) return;
                if (Equals(_toggleCollapseAllCommand, value)) return;
                OnPropertyChanging();
                _toggleCollapseAllCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False while there is no model or node collection; an empty node collection yields true,
        /// since All is true when there are no items. Items that are not HierarchicalNode are
        /// ignored.
        /// </summary>
        public bool AreAllNodesExpanded =>
            DiagramModel      != null &&
            DiagramModel.Nodes != null &&
            DiagramModel.Nodes.OfType<HierarchicalNode>().All(node => !node.IsCollapsed);
        
        /// <summary>
        /// The commands exist from construction, before Initialize runs, so bindings can resolve
        /// them immediately.
        /// </summary>
        protected HierarchicalDiagramViewModel(IView view) : base(view)
        {
            ToggleCollapseNodeCommand = new DelegateCommand<HierarchicalNode>(ExecuteToggleCollapseNodeCommand);
            NavigateToNodeCommand     = new DelegateCommand<HierarchicalNode>(OnNavigateToNodeCommand);
            ToggleCollapseAllCommand  = new DelegateCommand(ExecuteToggleCollapseAllCommand);
        }
        
        protected override void Initialize()
        {
            // The layout algorithm is configured before base initialisation, so it is already in
            // place for anything that runs during that step.
            ConfigureLayoutAlgorithm();
            base.Initialize();
        }

        /// <summary>
        /// Each collapsed ancestor is expanded through the full toggle path, so each one reruns the
        /// layout and shifts the viewport; node.Bounds is read only after all of that.
        /// </summary>
        protected void NavigateToNode(HierarchicalNode node)
        {
            var currentNode = node;
            while(currentNode.HasAncestors)
            {
                if (currentNode.ImmediateAncestor.IsCollapsed)
                    ExecuteToggleCollapseNodeCommand(currentNode.ImmediateAncestor);
                currentNode = currentNode.ImmediateAncestor;
            }

            var viewPort = DiagramModel.GetViewPortFunction();

            // Centring example: with an 800x600 viewport and a 100x40 node at (1000,500), the
            // offsets are 350 and 280. That puts the viewport at (650,220), so the node's centre
            // (1050,520) lands at the viewport centre.
            var xOffset = viewPort.Width / 2 - node.Bounds.Width / 2;
            var yOffset = viewPort.Height / 2 - node.Bounds.Height / 2;
            
            var newViewPort = new Rect(node.Bounds.Left - xOffset, node.Bounds.Top - yOffset, viewPort.Width, viewPort.Height);
            DiagramModel.SetViewPortFunction(newViewPort);
        }

        /// <summary>
        /// Routes through the virtual ToggleCollapseNode, so an override applies both to the
        /// command and to ancestor expansion during navigation.
        /// </summary>
        protected void ExecuteToggleCollapseNodeCommand(HierarchicalNode node)
        {
            ToggleCollapseNode(node);
        }
        
        //Abstract functions//
        protected abstract IEnumerable<TNodeType> SortNodes(IEnumerable<TNodeType> unsortedNodes);

        /// <summary>
        /// Expected to reposition the nodes; ToggleCollapseNode reads node.Bounds before and after
        /// this call.
        /// </summary>
        protected abstract void ApplyLayoutAlgorithm();

        protected abstract void ConfigureLayoutAlgorithm();
        //End Abstract functions//
        
        ///<summary>
        /// Toggles the collapsed state of all nodes in the view.
        ///</summary>
        protected virtual void  ExecuteToggleCollapseAllCommand() {}
        
        protected virtual void ToggleCollapseNode(HierarchicalNode node)
        {
            // The flag is flipped even when there is no model; only visibility, layout and
            // viewport updates are skipped in that case.
            node.IsCollapsed = !node.IsCollapsed;
        
            // Before applying the algorithm, capture where the node is relative to the viewport.
            var nodeBounds = node.Bounds;
        
            if (DiagramModel == null) return;
            
            // Capture current viewport.
            var viewPort = DiagramModel.GetViewPortFunction();
            
            // Apply visibility changes.
            CollapseDescendants(node, !node.IsCollapsed);
            // Because visibility is updated first, the layout runs over the nodes that are now
            // shown.
            ApplyLayoutAlgorithm();
        
            // Figure out the offset of the node after layout occurred.
            var newNodeBounds = node.Bounds;
        
           // Adjust the viewport to keep the node in the same place on screen.
            var left = viewPort.Left + (newNodeBounds.Left - nodeBounds.Left);
            // Only the horizontal drift is compensated. For example, if the node moved from left
            // 200 to 260 and the viewport's left was 50, the new left is 110.
            var newViewPort = new Rect(left, viewPort.Top, viewPort.Width, viewPort.Height);
            DiagramModel.SetViewPortFunction(newViewPort);

            OnPropertyChanged(nameof(AreAllNodesExpanded));
        }

        /// <summary>
        /// Despite its name, isCollapsed is the visibility to apply: true when the toggled node was
        /// just expanded. Only descendants that are also found in DiagramModel.Nodes, and only
        /// connections that are found in DiagramModel.Connections, are changed; each lookup scans
        /// the whole collection.
        /// </summary>
        private void CollapseDescendants(HierarchicalNode node , bool isCollapsed)
        {
            foreach (var descendant in node.Descendants.OfType<HierarchicalNode>())
            {
                var backingNode = DiagramModel.Nodes.OfType<HierarchicalNode>().FirstOrDefault(element => element == descendant);
                if (backingNode != null)
                {
                    backingNode.IsVisible = isCollapsed;
                
                    foreach (var connectionPoint in descendant.ConnectionPoints)
                    {
                        foreach (var connection in connectionPoint.Connections)
                        {
                            var nodeConnection = DiagramModel.Connections.OfType<HierarchicalNodeConnection>().FirstOrDefault(element => element == connection);
                            if (nodeConnection != null) nodeConnection.IsVisible = isCollapsed;
                        }
                    }

                    // When hiding, the whole subtree is hidden. When showing, a descendant's own
                    // children are shown only if that descendant is not itself collapsed, so
                    // nested collapsed branches stay hidden.
                    CollapseDescendants(descendant, isCollapsed ? backingNode.IsCollapsed == false : isCollapsed);
                }
            }
        }
          
        private void OnNavigateToNodeCommand(HierarchicalNode o) => NavigateToNode(o);
    }
}
