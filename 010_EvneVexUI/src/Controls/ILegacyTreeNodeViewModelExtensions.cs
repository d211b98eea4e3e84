namespace EvneVex.UI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvneVex.Utility;

    /// <summary>
    /// Defines extension methods for the ILegacyTreeNodeViewModel interface.
    /// </summary>
    public static class ILegacyTreeNodeViewModelExtensions
    {
        /// <summary>
        /// Gets all ancestors of the specified node.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="node">The tree node whose ancestors are to be found.</param>
        public static IEnumerable<TNode> Ancestors<TNode>(this ILegacyTreeNodeViewModel<TNode> node) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            // This is an iterator, so the null check runs only when enumeration starts, not when
            // Ancestors is called.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The node itself is excluded. Order is nearest parent first, ending at the root.
            var ancestor = node.Parent;
            while (ancestor != null)
            {
                yield return ancestor;
                ancestor = ancestor.Parent;
            }
        }

        /// <summary>
        /// Gets all ancestors of a set of specified nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The tree nodes whose ancestors are to be found.</param>
        public static IEnumerable<TNode> Ancestors<TNode>(this IEnumerable<ILegacyTreeNodeViewModel<TNode>> nodes) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            // Ancestors are not deduplicated. A parent shared by two nodes is yielded once for
            // each of them.
            foreach (var node in nodes)
            {
                foreach (var ancestor in node.Ancestors())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Gets all ancestors of a set of specified nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The tree nodes whose ancestors are to be found.</param>
        public static IEnumerable<TNode> Ancestors<TNode>(this IEnumerable<TNode> nodes) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                // The cast makes the call bind to the single-node overload instead of recursing
                // into this sequence overload.
                foreach (var ancestor in ((ILegacyTreeNodeViewModel<TNode>)node).Ancestors())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Gets a specified node and all ancestors that node.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="node">The node that is to be returned along with its ancestors. </param>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this ILegacyTreeNodeViewModel<TNode> node) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The node comes first, then its parent and on up to the root. The cast throws
            // InvalidCastException if node implements the interface but is not a TNode.
            yield return (TNode)node;
            foreach (var ancestor in node.Ancestors())
            {
                yield return ancestor;
            }
        }

        /// <summary>
        /// Gets a set of specified nodes and all ancestors of those nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The nodes that are to be returned along with their ancestors. </param>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this IEnumerable<ILegacyTreeNodeViewModel<TNode>> nodes) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                foreach (var ancestor in node.AncestorsAndSelf())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Gets a set of specified nodes and all ancestors of those nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The nodes that are to be returned along with their ancestors. </param>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this IEnumerable<TNode> nodes) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                foreach (var ancestor in ((ILegacyTreeNodeViewModel<TNode>)node).AncestorsAndSelf())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Gets all descendants of the specified node.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="node">The tree node whose descendants are to be found.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> Descendants<TNode>(this ILegacyTreeNodeViewModel<TNode> node, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Depth-first pre-order: each child is followed by its whole subtree before its next
            // sibling. For A with children B (child C) and D, this yields B, C, D. With
            // autoLoadChildren false, only children already loaded are walked. Recursion depth
            // equals tree depth.
            foreach (var child in autoLoadChildren ? node.ChildrenAutoLoad : node.ChildrenNoAutoLoad)
            {
                yield return child;
                foreach (var descendant in ((ILegacyTreeNodeViewModel<TNode>)child).Descendants(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets all descendants of a set of specified nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The tree nodes whose descendants are to be found.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> Descendants<TNode>(this IEnumerable<ILegacyTreeNodeViewModel<TNode>> nodes, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                foreach (var descendant in node.Descendants(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets all descendants of a set of specified nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The tree nodes whose descendants are to be found.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> Descendants<TNode>(this IEnumerable<TNode> nodes, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                foreach (var descendant in ((ILegacyTreeNodeViewModel<TNode>)node).Descendants(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets a specified node and all descendants that node.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="node">The node that is to be returned along with its descendants. </param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this ILegacyTreeNodeViewModel<TNode> node, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Yielding self first keeps the result in pre-order starting at the node.
            yield return (TNode)node;
            foreach (var descendant in node.Descendants(autoLoadChildren))
            {
                yield return descendant;
            }
        }

        /// <summary>
        /// Gets a set of specified nodes and all descendants of those nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The nodes that are to be returned along with their descendants. </param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this IEnumerable<ILegacyTreeNodeViewModel<TNode>> nodes, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            foreach (var node in nodes)
            {
                foreach (var descendant in node.DescendantsAndSelf(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets a set of specified nodes and all descendants of those nodes.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="nodes">The nodes that are to be returned along with their descendants. </param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this IEnumerable<TNode> nodes, bool autoLoadChildren) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            foreach (var node in nodes)
            {
                foreach (var descendant in ((ILegacyTreeNodeViewModel<TNode>)node).DescendantsAndSelf(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Returns whether the specified node is an ancestor of another node.
        /// </summary>
        /// <typeparam name="TNode">The type of tree node.</typeparam>
        /// <param name="node">The node to check.</param>
        /// <param name="descendant">The node to check whether it's a descendant.</param>
        public static bool IsAncestorOf<TNode>(this ILegacyTreeNodeViewModel<TNode> node, TNode descendant) where TNode : ILegacyTreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (descendant == null)
            {
                throw new ArgumentNullException("descendant");
            }

            // True only for strict descendants. A node is not its own ancestor. Contains uses
            // TNode's default equality.
            return ((ILegacyTreeNodeViewModel<TNode>)descendant).Ancestors().Contains((TNode)node);
        }

        /// <summary>
        /// Returns whether the specified node is a root node.
        /// </summary>
        /// <param name="node">The node to check.</param>
        public static bool IsRootNode(this ILegacyTreeNodeViewModel node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A node with no parent counts as a root, even when it is a top-level item of a tree.
            return node.Parent == null;
        }

        /// <summary>
        /// Gets a list of nodes along a path starting with the specified nodes. This will automatically expand Parents as necessary.
        /// </summary>
        /// <param name="startNode">One node from which to start the "tree search" (likely the root node).</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        /// <returns>A collection of nodes along the path, or null if any node along the path is not found.</returns>
        public static IEnumerable<ILegacyTreeNodeViewModel> GetNodesAlongPath(this ILegacyTreeNodeViewModel startNode, string path, bool autoLoadChildren)
        {
            // The path is matched against startNode's children, so its first segment names a
            // child, not startNode itself.
            return startNode.GetChildNodes(autoLoadChildren).GetNodesAlongPath(path, autoLoadChildren);
        }

        /// <summary>
        /// Gets a list of nodes along a path starting with the specified nodes. This will automatically expand Parents as necessary.
        /// </summary>
        /// <param name="nodes">A collection of nodes from which to start the "tree search".</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        /// <returns>A collection of nodes along the path, or null if any node along the path is not found.</returns>
        public static IEnumerable<ILegacyTreeNodeViewModel> GetNodesAlongPath(this IEnumerable<ILegacyTreeNodeViewModel> nodes, string path, bool autoLoadChildren)
        {
            var retNodes = new List<ILegacyTreeNodeViewModel>();
            // Every matched node is collected and the walk always continues. If any segment
            // misses, the result is null.
            nodes.VisitNodesAlongPath(path, autoLoadChildren, (node, index) =>
            {
                retNodes.Add(node);
                return true;
            });
            return retNodes.Count == path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length ? retNodes : null;
        }

        private static IEnumerable<ILegacyTreeNodeViewModel> GetChildNodes(this ILegacyTreeNodeViewModel startNode, bool autoLoadChildren)
        {
            // The cast to the non-generic interface lets generic nodes' children feed the path
            // walk.
            return (autoLoadChildren ? startNode.ChildrenAutoLoad : startNode.ChildrenNoAutoLoad).Cast<ILegacyTreeNodeViewModel>();
        }

        /// <summary>
        /// Gets the path to a node based on labels.
        /// </summary>
        /// <param name="node">The node whose path is to be returned.</param>
        /// <param name="separator">Optional separator to insert between labels. Default is backslash.</param>
        /// <returns>A string specifying the path to the specified node.</returns>
        public static string GetLabelPath(this ILegacyTreeNodeViewModel node, string separator = "\\")
        {
            // An empty separator would join the labels with nothing between them, so it is
            // rejected.
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", "separator");
            }

            // Built recursively from the root, for example "Root\Folder\Leaf". Labels that contain
            // the separator are not escaped, so such a path cannot be split back apart.
            var path = node.Label.Text;
            if (node.Parent != null)
            {
                path = node.Parent.GetLabelPath(separator) + separator + path;
            }

            return path;
        }

        /// <summary>
        /// Gets the path to a node based on the node's GetPersistenceId, which is usually to the node's Id.
        /// </summary>
        /// <param name="node">The node whose Persistence path is to be returned.</param>
        /// <param name="separator">Optional separator to insert between Persistence points. Default is backslash.</param>
        public static string GetPersistencePath(this ILegacyTreeNodeViewModel node, string separator = "\\")
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", "separator");
            }

            // Same shape as GetLabelPath, with one GetPersistenceId per level.
            var path = node.GetPersistenceId();
            if (node.Parent != null)
            {
                path = node.Parent.GetPersistencePath(separator) + separator + path;
            }

            return path;
        }

        /// <summary>
        /// Gets the path to a node based on node IDs.
        /// </summary>
        /// <param name="node">The node whose path is to be returned.</param>
        /// <param name="separator">Optional separator to insert between IDs. Default is backslash.</param>
        /// <returns>A string specifying the path to the specified node.</returns>
        public static string GetPath(this ILegacyTreeNodeViewModel node, string separator = "\\")
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", "separator");
            }

            // With the default backslash separator, this is the form that FindNode and
            // VisitNodesAlongPath match, because they compare each segment with ItemId.
            var path = node.ItemId;
            if (node.Parent != null)
            {
                path = node.Parent.GetPath(separator) + separator + path;
            }

            return path;
        }

        /// <summary>
        /// Finds a child node with a predicate. This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <typeparam name="TChild">Specifies the type of child node to look for.</typeparam>
        /// <param name="node">The node to be searched.</param>
        /// <param name="predicate">The matching function to be used.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static TChild FindChild<TChild>(this ILegacyTreeNodeViewModel node, Predicate<TChild> predicate, bool autoLoadChildren) where TChild : ILegacyTreeNodeViewModel
        {
            // Only direct children are searched, and children that are not TChild are skipped. The
            // first match in child order wins. Returns default(TChild) when none matches.
            return (autoLoadChildren ? node.ChildrenAutoLoad : node.ChildrenNoAutoLoad).OfType<TChild>().FirstOrDefault(n => predicate(n));
        }

        /// <summary>
        /// Finds a descendant node by a path. This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <param name="node">The node to be searched.</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static ILegacyTreeNodeViewModel FindDescendant(this ILegacyTreeNodeViewModel node, string path, bool autoLoadChildren)
        {
            // Returns the last node on the path. The result is null when any segment misses.
            var found = node.GetNodesAlongPath(path, autoLoadChildren);
            return found == null ? null : found.LastOrDefault();
        }

        /// <summary>
        /// Finds a descendant node by a path. This will automatically expand Parents as necessary and return null if not found.
        /// </summary>
        /// <param name="nodes">The nodes to be searched.</param>
        /// <param name="path">A backslash-delimited path down the tree.</param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        public static ILegacyTreeNodeViewModel FindDescendant(this IEnumerable<ILegacyTreeNodeViewModel> nodes, string path, bool autoLoadChildren)
        {
            var found = nodes.GetNodesAlongPath(path, autoLoadChildren);
            return found == null ? null : found.LastOrDefault();
        }

        /// <summary>
        /// Visits nodes along a specified path.
        /// </summary>
        /// <param name="nodes">The tree nodes to start the search. </param>
        /// <param name="path">The path to search for. </param>
        /// <param name="autoLoadChildren">Indicates whether DynamicChildren are to be automatically loaded, if not already loaded.</param>
        /// <param name="func">The NodeVisitorFunction to call with each node found.</param>
        /// <remarks>
        /// The visited nodes are returned as output parameters to allow the automatic loading of DynamicChildren along the way.
        /// If DynamicChildren are not automatically loaded and a node along the path has un-loaded DynamicChildren, then the path cannot be completely visited.
        /// The NodeVisitorFunction can also specify to stop visiting any further and abort the loop.
        /// </remarks>
        public static void VisitNodesAlongPath(this IEnumerable<ILegacyTreeNodeViewModel> nodes, string path, bool autoLoadChildren, LegacyNodeVisitorFunction<ILegacyTreeNodeViewModel> func)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            // Each pass consumes one path segment and descends one level.
            while (path.Length > 0)
            {
                // Strips the separator left in front of the remaining path, plus any extra ones.
                // "A\\B\" walks A then B, so empty segments are skipped.
                path = path.Trim(new char[] { '\\' });
                var id = new string(path.TakeWhile(c => c != '\\').ToArray());
                // String == is ordinal and case-sensitive. If siblings share an ItemId, the first
                // one wins.
                var nodeIndex = nodes.IndexOf(n => n.ItemId == id);
                if (nodeIndex >= 0)
                {
                    var node = nodes.ElementAt(nodeIndex);
                    // The index passed is the node's position among its siblings. A visitor
                    // returning false stops the walk after this node.
                    if (func(node, nodeIndex))
                    {
                        // If there is no more path, break on out.
                        if (id.Length == path.Length)
                        {
                            break;
                        }

                        // For "A\B", id is "A" and the remaining "\B" is trimmed on the next pass.
                        path = path.Substring(id.Length);
                        // When autoLoadChildren is false and the children are not loaded, the next
                        // segment finds nothing and the walk ends there.
                        nodes = node.GetChildNodes(autoLoadChildren);
                        continue;
                    }
                }
                // A missing segment or a false from the visitor ends the walk quietly. No
                // exception is raised.
                break;
            }
        }
    }
}
