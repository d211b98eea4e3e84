using System.Linq;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines common behavior for a tree control's view model.
    /// </summary>
    /// <typeparam name="TNode">Type of child node key that this tree expects for nodes.</typeparam>
    public class LegacyTreeViewViewModel<TNode> : ItemsControlViewModel<TNode>, ILegacyTreeViewViewModel<TNode> where TNode : ILegacyTreeNodeViewModel<TNode>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyTreeViewViewModel{TNode}"/> class.
        /// </summary>
        public LegacyTreeViewViewModel() : base()
        {
            // Handler for selection changes. Setting the parent's IsExpanded expands every
            // ancestor as well. The selection is copied first, so changes to it during expansion
            // do not break the loop.
            this.SelectedItemsChanged += (s, e) =>
            {
                // For 2-way selection with tree views, need to make sure the views for all currently-selected items are constructed. The tree only handles this for
                // its base Items collection. This can cause a problem when tree items are initially selected but not visible.
                foreach (var node in this.SelectedItems.ToList())
                {
                    if (node != null && node.Parent != null)
                    {
                        node.Parent.IsExpanded = true;
                    }
                }
            };
        }
        #endregion

        /// <inheritdoc/>
        public override object SaveUIState()
        {
            // Nodes are recorded by persistence path, so state can be restored onto new node
            // instances.
            var state = new TreeViewUIState();

            // Get the state of the selected nodes.
            foreach (var node in this.SelectedItems)
            {
                string itemPath = node.GetPersistencePath();
                state.SelectedNodePaths.Add(itemPath);

                // Find the active node.
                if (node.IsKeyboardFocused)
                {
                    // If several selected nodes report keyboard focus, the last one wins; if none
                    // does, ActiveNodePath keeps its initial value.
                    state.ActiveNodePath = itemPath;
                }
            }

            // Save the state of the expanded nodes.
            var allVisibleNodes = this.Items.DescendantsAndSelf(autoLoadChildren: false).Where(n => n.IsExpanded);
            // The tree itself is excluded and only expanded nodes are stored.
            foreach (var node in allVisibleNodes)
            {
                string itemPath = node.GetPersistencePath();
                state.ExpandedNodePaths.Add(itemPath);
            }

            return state;
        }

        /// <inheritdoc/>
        protected override void LoadUIStateCore(object state)
        {
            // Throws InvalidCastException if state did not come from SaveUIState.
            var uiState = (TreeViewUIState)state;

            // Collapse all nodes.
            foreach (var node in this.GetAllNodes(false))
            {
                // Collapse first, so nodes missing from the saved state end up collapsed.
                node.IsExpanded = false;
            }

            // Expand nodes that were expanded.
            foreach (var node in uiState.ExpandedNodePaths.Select(p => this.FindNodeByPersistencePath(p, true)).Where(n => n != null))
            {
                // Paths that no longer resolve are skipped, and expanding a node also expands its
                // ancestors.
                node.IsExpanded = true;
            }

            if (!string.IsNullOrEmpty(uiState.ActiveNodePath))
            {
                // Set the focused node.
                var activeNode = this.FindNodeByPersistencePath(uiState.ActiveNodePath, true);
                if (activeNode != null)
                {
                    activeNode.Focus();
                }
            }

            // Select the saved nodes.
            var selectedNodes = uiState.SelectedNodePaths
                .Select(p => this.FindNodeByPersistencePath(p, true))
                .Where(n => n != null)
                .Cast<IItemViewModel>()
                .ToList();

            // An empty list leads to selecting the first item, or passing null when the tree has
            // no items.
            if (!selectedNodes.Any())
            {
                // If there are no nodes, which can happen when there are no saved/persisted nodes,
                // explicitly select a node, otherwise the tree selection logic can get in a weird state
                // and behave poorly.
                this.ChangeSelection(this.Items.FirstOrDefault());
            }
            else
            {
                this.ChangeSelection(selectedNodes);
            }
        }

    }
}
