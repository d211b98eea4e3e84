using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines extensions for classes that implement <see cref="ITreeNodeViewModel"/>.
    /// </summary>
    public static class ITreeNodeViewModelExtensions
    {
        /// <summary>
        /// Returns all of the specified node's ancestors.
        /// </summary>
        public static IEnumerable<TNode> Ancestors<TNode>(this ITreeNodeViewModel<TNode> node) where TNode : ITreeNodeViewModel<TNode>
        {
            // Null is checked at the call, but the lazy iterator body runs only when enumeration
            // starts; the sequence runs from the nearest parent up to the root.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            TNode ancestor = node.Parent;
            while (ancestor != null)
            {
                yield return ancestor;
                ancestor = ancestor.Parent;
            }
        }

        /// <summary>
        /// Returns all of the ancestors for the specified nodes.
        /// </summary>
        public static IEnumerable<TNode> Ancestors<TNode>(this IEnumerable<ITreeNodeViewModel<TNode>> nodes) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            foreach (var node in nodes)
            {
                foreach (var ancestor in node.Ancestors())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Returns all of the ancestors for the specified nodes.
        /// </summary>
        public static IEnumerable<TNode> Ancestors<TNode>(this IEnumerable<TNode> nodes) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            foreach (var node in nodes)
            {
                foreach (var ancestor in node.Ancestors())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Returns the specified node and all of its ancestors.
        /// </summary>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this ITreeNodeViewModel<TNode> node) where TNode : ITreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The node is cast to TNode, so it must actually be a TNode and not only implement the
            // interface.
            yield return (TNode)node;
            foreach (var ancestor in node.Ancestors())
            {
                yield return ancestor;
            }
        }

        /// <summary>
        /// Returns the specified nodes and all of their ancestors.
        /// </summary>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this IEnumerable<ITreeNodeViewModel<TNode>> nodes) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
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
        /// Returns the specified nodes and all of their ancestors.
        /// </summary>
        public static IEnumerable<TNode> AncestorsAndSelf<TNode>(this IEnumerable<TNode> nodes) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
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
        /// Returns the one-based depth of the node; that is,
        /// one more than the number of ancestors that it has.
        /// </summary>
        public static int Depth(this ITreeNodeViewModel node) => 1 + (node.Parent == null ? 0 : Depth(node.Parent));


        /// <summary>
        /// Returns all of the descendants for the specified node.
        /// </summary>
        public static IEnumerable<TNode> Descendants<TNode>(this ITreeNodeViewModel<TNode> node, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Depth-first pre-order: each child comes before its own subtree. With
            // autoLoadChildren set, walking the tree can load children that were not loaded yet.
            foreach (var child in autoLoadChildren ? node.ChildrenAutoLoad : node.ChildrenNoAutoLoad)
            {
                yield return child;
                foreach (var descendant in child.Descendants(autoLoadChildren))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Returns all the descendants for the specified nodes.
        /// </summary>
        public static IEnumerable<TNode> Descendants<TNode>(this IEnumerable<ITreeNodeViewModel<TNode>> nodes, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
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
        /// Returns all of the descendants for the specified nodes.
        /// </summary>
        public static IEnumerable<TNode> Descendants<TNode>(this IEnumerable<TNode> nodes, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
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
        /// Returns the specified node and all of its descendants.
        /// </summary>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this ITreeNodeViewModel<TNode> node, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            yield return (TNode)node;
            foreach (var descendant in node.Descendants(autoLoadChildren))
            {
                yield return descendant;
            }
        }

        /// <summary>
        /// Returns the specified nodes and all of their descendants.
        /// </summary>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this IEnumerable<ITreeNodeViewModel<TNode>> nodes, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            foreach (var node in nodes)
            {
                foreach (var descendantOrSelf in node.DescendantsAndSelf(autoLoadChildren))
                {
                    yield return descendantOrSelf;
                }
            }
        }

        /// <summary>
        /// Returns the specified nodes and all of their descendants.
        /// </summary>
        public static IEnumerable<TNode> DescendantsAndSelf<TNode>(this IEnumerable<TNode> nodes, bool autoLoadChildren) where TNode : ITreeNodeViewModel<TNode>
        {
            // This overload has no null check; a null nodes throws NullReferenceException only
            // when enumeration begins.
            foreach (var node in nodes)
            {
                foreach (var descendantOrSelf in node.DescendantsAndSelf(autoLoadChildren))
                {
                    yield return descendantOrSelf;
                }
            }
        }

        /// <summary>
        /// Returns whether the specified node is an ancestor of the specified descendant.
        /// </summary>
        public static bool IsAncestorOf<TNode>(this ITreeNodeViewModel<TNode> node, TNode descendant) where TNode : ITreeNodeViewModel<TNode>
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (descendant == null)
            {
                throw new ArgumentNullException(nameof(descendant));
            }

            // Walks the ancestor chain upward from the descendant, so the cost grows with that
            // node's depth rather than with the size of the tree.
            return descendant.Ancestors().Contains((TNode)node);
        }

        /// <summary>
        /// Returns whether the specified node is a root node; that is,
        /// it has no parent.
        /// </summary>
        public static bool IsRootNode(this ITreeNodeViewModel node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return node.Parent == null;
        }

        /// <summary>
        /// Returns all of the nodes along the specified path of items underneath the specified starting node.
        /// The path is of the form "description1\description2\...\descriptionN" where description1 is the
        /// first item, description2 is the child of description1, etc. until descriptionN, meaning the "leaf"
        /// item.
        /// </summary>
        public static IEnumerable<ITreeNodeViewModel> GetNodesAlongPath(this ITreeNodeViewModel startNode, string path, bool autoLoadChildren)
        {
            // The path is matched against the start node's children, so the start node's own id is
            // not part of the path.
            return GetChildNodes(startNode, autoLoadChildren).GetNodesAlongPath(path, autoLoadChildren);
        }

        /// <summary>
        /// Returns all of the nodes along the specified path of items underneath the specified starting nodes.
        /// The path is of the form "Description1\Description2\...N" where "Description1" is the
        /// root, "Description2" is the child of "Description1", and so forth until "N" is the "leaf" item.
        /// </summary>
        public static IEnumerable<ITreeNodeViewModel> GetNodesAlongPath(this IEnumerable<ITreeNodeViewModel> nodes, string path, bool autoLoadChildren)
        {
            List<ITreeNodeViewModel> nodeList = new List<ITreeNodeViewModel>();

            // The visitor always returns true, so the list holds the matched prefix of the path;
            // if a segment is missing, the nodes matched so far are still returned.
            VisitNodesAlongPath(nodes, path, autoLoadChildren, (node, _) =>
            {
                nodeList.Add(node);
                return true;
            });

            return nodeList;
        }

        static IEnumerable<ITreeNodeViewModel> GetChildNodes(this ITreeNodeViewModel startNode, bool autoLoadChildren)
        {
            return (autoLoadChildren ? startNode.ChildrenAutoLoad : startNode.ChildrenNoAutoLoad).Cast<ITreeNodeViewModel>();
        }

        /// <summary>
        /// Returns the displayed path value of this TreeView item plus all its ancestor tree nodes joined together
        /// by a separator string; by default, the separator is a backslash.
        /// </summary>
        public static string GetLabelPath(this ITreeNodeViewModel node, string separator = "\\")
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", nameof(separator));
            }

            // Ignore the Label's value in case the label is in its edit mode
            string path = node.Label.Text;
            if (node.Parent != null)
            {
                path = node.Parent.GetLabelPath(separator) + separator + path;
            }
            return path;
        }

        public static string GetPersistencePath(this ITreeNodeViewModel node, string separator = "\\")
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", nameof(separator));
            }

            // Built from GetPersistenceId at each level rather than from ItemId, so the result
            // matches what FindNodeByPersistencePath compares.
            var path = node.GetPersistenceId();
            if (node.Parent != null)
            {
                path = node.Parent.GetPersistencePath(separator) + separator + path;
            }
            return path;
        }

        /// <summary>
        /// Returns the ItemId of this TreeView item plus all its ancestor nodes joined together
        /// by a separator string; by default, the separator is a backslash.
        /// </summary>
        public static string GetPath(this ITreeNodeViewModel node, string separator = "\\")
        {
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentException("Null or empty path separator", nameof(separator));
            }

            var path = node.ItemId;
            if (node.Parent != null)
            {
                path = node.Parent.GetPath(separator) + separator + path;
            }
            return path;
        }

        #region FIND METHODS

        public static TChild FindChild<TChild>(this ITreeNodeViewModel node, Predicate<TChild> predicate, bool autoLoadChildren)
            where TChild : ITreeNodeViewModel
        {
            // Only direct children are searched, and only those of type TChild; returns default
            // when none match.
            return (autoLoadChildren ? node.ChildrenAutoLoad : node.ChildrenNoAutoLoad).OfType<TChild>().FirstOrDefault(n => predicate(n));
        }

        /// <summary>
        /// Returns the last node along the specified path of items underneath the specified starting node.
        /// Returns null if not found.
        /// </summary>
        public static ITreeNodeViewModel FindDescendant(this ITreeNodeViewModel node, string path, bool autoLoadChildren)
        {
            // The deepest matched node is returned only when every segment of the path matched;
            // otherwise null is returned.
            var nodesAlongPath = node.GetNodesAlongPath(path, autoLoadChildren).ToList();
            return nodesAlongPath.Count == path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length ? nodesAlongPath.LastOrDefault() : null;
        }

        /// <summary>
        /// Returns the last node along the specified path of items underneath the specified starting node(s).
        /// Returns null if not found.
        /// </summary>
        public static ITreeNodeViewModel FindDescendant(this IEnumerable<ITreeNodeViewModel> nodes, string path, bool autoLoadChildren)
        {
            var nodesAlongPath = nodes.GetNodesAlongPath(path, autoLoadChildren).ToList();
            return nodesAlongPath.Count == path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length ? nodesAlongPath.LastOrDefault() : null;
        }

        /// <summary>
        /// Visitor method for walking along a path of nodes underneath the specified collection of nodes.
        /// The path is of the form "Description1\Description2\...N" where "Description1" is the
        /// starting node, "Description2" is the child of "Description1", and so forth until "N" is the leaf item.
        /// Call a visitor method on each node. If the visitor method returns true, then the search is continued
        /// using the children of the visited node.
        /// </summary>
        public static void VisitNodesAlongPath(this IEnumerable<ITreeNodeViewModel> nodes, string path, bool autoLoadChildren, NodeVisitorFunction<ITreeNodeViewModel> func)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // Segments are matched against ItemId by exact ordinal comparison, not against label
            // text.
            while (path.Length > 0)
            {
                // Leading and trailing backslashes are removed, and the same happens to the one
                // left at the front after each consumed segment, so "\a\b\" walks "a" then "b".
                path = path.Trim('\\');

                var id = new string(path.TakeWhile(c => c != '\\').ToArray());
                // Only the first node with a matching id is visited; nodes further on that share
                // the id are skipped.
                var index = nodes.IndexOf(n => n.ItemId == id);
                if (index >= 0)
                {
                    // ElementAt enumerates nodes again; with autoLoadChildren set, that second
                    // pass could run loading again.
                    var node = nodes.ElementAt(index);
                    if (func(node, index))
                    {
                        // This segment was the last one, so the walk stops here.
                        if (id.Length == path.Length)
                        {
                            break;
                        }
                        // After this step the path keeps the separating backslash, which the trim
                        // at the top of the loop strips.
                        path = path.Substring(id.Length);
                        nodes = GetChildNodes(node, autoLoadChildren);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        #endregion
    }
}
