using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines extensions for <see cref="ITreeViewViewModel"/>.
    /// </summary>
    public static class ITreeViewViewModelExtensions
    {
        /// <summary>
        /// Collapses all the loaded items in this tree without loading any further children. Afterward, the root
        /// of the previously selected item (if any) is selected.
        /// </summary>
        public static void CollapseAllNodes<TNode>(this ITreeViewViewModel<TNode> tree) where TNode : ITreeNodeViewModel<TNode>
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            // SelectedItem is used first, and the first of SelectedItems only when there is no
            // single selected item.
            TNode node = tree.SelectedItem == null ? tree.SelectedItems.FirstOrDefault() : tree.SelectedItem;
            TNode rootNode = default(TNode);
            if (node != null)
            {
                // Ancestors excludes the node itself, so a selected root leaves rootNode at
                // default and the selection is not changed.
                rootNode = node.Ancestors().FirstOrDefault(n => n.IsRootNode());
            }

            // The roots are found before collapsing, since the selected node may be hidden once
            // its parents collapse.
            foreach (var childNode in tree.GetAllNodes(false))
            {
                childNode.IsExpanded = false;
            }

            if (rootNode != null)
            {
                tree.ChangeSelection(rootNode);
            }
        }

        /// <summary>
        /// Expands all the items in this tree. This iterates through all the items such
        /// that they are fully loaded afterward. Meaning, if the tree currently has all nodes collapsed yet
        /// unloaded, after the call all nodes will be expanded and loaded.
        /// </summary>
        public static void ExpandAllNodes<TNode>(this ITreeViewViewModel<TNode> tree) where TNode : ITreeNodeViewModel<TNode>
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            // Call GetAllNodes such that the children of all items are fully loaded.
            foreach (var childNode in tree.GetAllNodes(true))
            {
                childNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Returns an enumeration of all the nodes in the tree.
        /// </summary>
        public static IEnumerable<TNode> GetAllNodes<TNode>(this ITreeViewViewModel<TNode> tree, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            // With autoLoadChildren true this loads every unloaded subtree, which can be costly on
            // large trees.
            return tree.Items.SelectMany(n => n.DescendantsAndSelf(autoLoadChildren));
        }

        /// <summary>
        /// Returns the all nodes along the specified path, or an empty enumeration if the path is not found.
        /// The path is of the form "Description1\Description2\...N" where "Description1" is the
        /// root, "Description2" is the child of "Description1", and so forth until "N" is the "leaf" item.
        /// </summary>
        public static IEnumerable<ITreeNodeViewModel> GetNodesAlongPath(this ITreeViewViewModel tree, string path, bool autoLoadChildren)
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            return tree.Items.Cast<ITreeNodeViewModel>().GetNodesAlongPath(path, autoLoadChildren);
        }

        /// <summary>
        /// Returns the last node along the specified path, or null if the path is not found.
        /// The path is of the form "Description1\Description2\...N" where "Description1" is the
        /// root, "Description2" is the child of "Description1", and so forth until "N" is the "leaf" item.
        /// </summary>
        public static ITreeNodeViewModel FindNode(this ITreeViewViewModel tree, string path, bool autoLoadChildren)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var nodesAlongPath = tree.GetNodesAlongPath(path, autoLoadChildren).ToList();
            return nodesAlongPath.Count == path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length ? nodesAlongPath.LastOrDefault() : null;
        }

        /// <summary>
        /// Returns the first node whose persistence path equals the specified path, or the default value if none is found.
        /// </summary>
        public static TNode FindNodeByPersistencePath<TNode>(this ITreeViewViewModel<TNode> tree, string persistencePath, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            // Computes the persistence path of every node until a match is found; each path is
            // rebuilt from the root, so the cost grows with both tree size and depth.
            return tree.FindNode(n => n.GetPersistencePath() == persistencePath, autoLoadChildren);
        }

        /// <summary>
        /// Returns the first node matching the specified predicate, or the default value if none is found.
        /// </summary>
        public static TNode FindNode<TNode>(this ITreeViewViewModel<TNode> tree, Predicate<TNode> predicate, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return tree.GetAllNodes(autoLoadChildren).FirstOrDefault(n => predicate(n));
        }

        /// <summary>
        /// Visitor method for walking along a path of nodes underneath the specified collection of nodes.
        /// The path is of the form "Description1\Description2\...N" where "Description1" is the
        /// starting node, "Description2" is the child of "Description1", and so forth until "N" is the leaf item.
        /// </summary>
        public static void VisitNodesAlongPath(this ITreeViewViewModel tree, string path, bool autoLoadChildren, NodeVisitorFunction<ITreeNodeViewModel> func)
        {
            tree.Items.Cast<ITreeNodeViewModel>().VisitNodesAlongPath(path, autoLoadChildren, func);
        }
    }
}
