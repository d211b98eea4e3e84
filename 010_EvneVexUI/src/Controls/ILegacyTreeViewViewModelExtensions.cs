namespace EvneVex.UI.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using EvneVex.Utility;

    /// <summary>
    /// Defines extension methods for the ILegacyTreeViewViewModel (and subclasses).
    /// </summary>
    public static class ILegacyTreeViewViewModelExtensions
    {
        /// <summary>
        /// Collapses all nodes and is a convenience function for FixTreeViewScrolling.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="tree">The tree to collapse. </param>
        /// <remarks>
        /// After collapsing all nodes, the specified tree will be scrolled to be sure a node that's still visible is selected.
        /// </remarks>
        /// <example>
        /// <para>Presumably your ViewModel has a command property that corresponds to the "Collapse all nodes" command:</para>
        /// <code>var treeViewModel = new MyTreeViewModel{ TreeCommands = TreeViewCommands.All };</code>
        /// <para>You can then connect your WPF command with the TreeVewModel's built-in command (which will then call this function when invoked):</para>
        /// <code>treeViewModel.CollapseAllNodesCommand = new RelayCommand(treeViewModel.CollapseAllNodes);</code>
        /// </example>
        public static void CollapseAllNodes<TNode>(this ILegacyTreeViewViewModel<TNode> tree) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (tree == null)
            {
                throw new System.ArgumentNullException("tree");
            }

            // Get currently selected node (or first node of multi-selection) and its ancestors.
            var node = (tree.SelectedItem == null) ? tree.SelectedItems.FirstOrDefault() : tree.SelectedItem;
            var temporarySelectedNode = default(TNode);
            if (node != null)
            {
                // Ancestors excludes the node itself. When the selection is already a root,
                // nothing is remembered. For a deeper node, its root is chosen because it stays
                // visible after everything collapses.
                temporarySelectedNode = node.Ancestors().FirstOrDefault(n => n.IsRootNode());
            }

            // Collapse all nodes.
            foreach (var childNode in tree.GetAllNodes(false))
            {
                // Walks only loaded children, so collapsing never triggers loading. Top-level
                // items are collapsed too.
                childNode.IsExpanded = false;
            }

            // If we remembered a temporary Selected Node, then select it here, after collapsing all nodes.
            if (temporarySelectedNode != null)
            {
                // Reselecting only after the collapse keeps the selection on a node that is still
                // shown.
                tree.ChangeSelection(temporarySelectedNode);
            }
        }

        /// <summary>
        /// Gets all nodes in a tree.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="tree">The tree whose nodes are to be returned.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> GetAllNodes<TNode>(this ILegacyTreeViewViewModel<TNode> tree, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (tree == null)
            {
                throw new System.ArgumentNullException("tree");
            }

            // Lazy. Each enumeration walks the tree again: the top-level items in order, each
            // followed by its subtree in pre-order.
            return tree.Items.SelectMany(n => n.DescendantsAndSelf(autoLoadChildren));
        }

        /// <summary>
        /// Gets a list of nodes along a path. This will automatically expand Parents as necessary.
        /// </summary>
        /// <param name="tree">The tree to be searched.</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        /// <returns>A collection of nodes along the path, or null if any node along the path is not found.</returns>
        public static IEnumerable<ILegacyTreeNodeViewModel> GetNodesAlongPath(this ILegacyTreeViewViewModel tree, string path, bool autoLoadChildren)
        {
            if (tree == null)
            {
                throw new System.ArgumentNullException("tree");
            }

            // The first path segment names a top-level item of the tree.
            return tree.Items.Cast<ILegacyTreeNodeViewModel>().GetNodesAlongPath(path, autoLoadChildren);
        }

        /// <summary>
        /// Finds a node by a path. This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <param name="tree">The tree to be searched.</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static ILegacyTreeNodeViewModel FindNode(this ILegacyTreeViewViewModel tree, string path, bool autoLoadChildren)
        {
            if (path == null)
            {
                throw new System.ArgumentNullException("path");
            }

            // As with FindDescendant, a partly matching path returns null.
            return tree.GetNodesAlongPath(path, autoLoadChildren)?.LastOrDefault();
        }

        /// <summary>
        /// Finds a node by persistence path. This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="tree">The tree to be searched.</param>
        /// <param name="persistencePath">A path using the PersistenceID of each node.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static TNode FindNodeByPersistencePath<TNode>(this ILegacyTreeViewViewModel<TNode> tree, string persistencePath, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            // Recomputes each visited node's persistence path, walking up to the root, until one
            // matches. The cost grows with node count times depth. The default backslash separator
            // is used, so persistencePath must use backslashes.
            return tree.FindNode<TNode>(n => n.GetPersistencePath() == persistencePath, autoLoadChildren);
        }

        /// <summary>
        /// Finds a node with a predicate.  This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="tree">The tree to be searched.</param>
        /// <param name="predicate">The matching function to use for searches.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static TNode FindNode<TNode>(this ILegacyTreeViewViewModel<TNode> tree, System.Predicate<TNode> predicate, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (predicate == null)
            {
                throw new System.ArgumentNullException("predicate");
            }

            // Returns the first match in pre-order, so a top-level match beats any match inside
            // it.
            return tree.GetAllNodes(autoLoadChildren).FirstOrDefault(n => predicate(n));
        }

        /// <summary>
        /// Visits nodes along a specified path.
        /// </summary>
        /// <param name="tree">The tree to search.</param>
        /// <param name="path">The path to search for.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        /// <param name="func">The NodeVisitorFunction to call with each node found.</param>
        /// <remarks>
        /// The visited nodes are returned as output parameters to allow the auotmatic loading of DynamicChildren along the way.
        /// If DynamicChildren are not automatically loaded and a node along the path has un-loaded DynamicChildren, then the path cannot be completely visited.
        /// The NodeVisitorFunction can also specify to stop visiting any further and abort the loop.
        /// </remarks>
        public static void VisitNodesAlongPath(this ILegacyTreeViewViewModel tree, string path, bool autoLoadChildren, LegacyNodeVisitorFunction<ILegacyTreeNodeViewModel> func)
        {
            // The first path segment is matched against the tree's top-level items.
            tree.Items.Cast<ILegacyTreeNodeViewModel>().VisitNodesAlongPath(path, autoLoadChildren, func);
        }
    }
}
