using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Process;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a directed graph of process side paths through processes nodes which are used to calculating all possible paths through a process.
    /// </summary>
    public partial class ProcessNodePathTree
    {
        /// <summary>
        /// Represents the collection of nodes and how they should be traversed.
        /// </summary>
        private readonly List<PathTreeMember> m_children;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessNodePathTree"/> class.
        /// </summary>
        public ProcessNodePathTree()
        {
            m_children = new List<PathTreeMember>();
        }

        /// <summary>
        /// Creates the paths.
        /// </summary>
        /// <returns>Returns a <see cref="IEnumerable{T}"/> of <see cref="ProcessNodePath"/> objects with all of the potential execution paths through the process or it's sub procedure.</returns>
        public IEnumerable<ProcessNodePath> CreatePaths()
        {
            try
            {
                // Paths are yielded lazily, so errors thrown while the caller enumerates are not
                // logged by this catch. Only paths that report IsTerminated are kept, so a tree
                // with no terminated path gives an empty result.
                return CreatePaths(this, new ProcessNodePath()).Where(path => path.IsTerminated);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating paths");
                throw;
            }
        }

        /// <summary>
        /// Adds the node to this tree.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pathNodeSource">The path node source.</param>
        public void AddNode(IProcessNode node, ProcessPathNodeSource pathNodeSource)
        {
            try
            {
                Guard.NullArgument(node);

                // Equality is by node and source together, so the same node with a different
                // source is a separate member and is added.
                PathTreeNode pathTreeNode = new PathTreeNode(node, pathNodeSource);

                // Duplicates are not allowed, so detect them.
                if (m_children.Contains(pathTreeNode) == false)
                {
                    m_children.Add(pathTreeNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding node [{0}]", node);
                throw;
            }
        }

        /// <summary>
        /// Adds the sub tree.
        /// </summary>
        /// <param name="subTree">The sub tree.</param>
        public void AddSubTree(ProcessNodePathTree subTree)
        {
            try
            {
                Guard.NullArgument(subTree);

                // Sub trees are not checked for duplicates, so adding the same sub tree twice
                // makes it branch twice.
                m_children.Add(new PathTreeSubTree(subTree));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding subtree [{0}]", subTree);
                throw;
            }
        }

        /// <summary>
        /// Creates the paths.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="existing">The existing.</param>
        /// <returns></returns>
        private IEnumerable<ProcessNodePath> CreatePaths(ProcessNodePathTree tree, ProcessNodePath existing)
        {
            // Each call works on its own copy of the incoming path, so nodes added here never
            // change the caller's path or a sibling branch.
            ProcessNodePath newPath = new ProcessNodePath(existing);

            foreach (PathTreeMember member in tree.m_children)
            {
                PathTreeSubTree subTree = member as PathTreeSubTree;

                if (subTree != null)
                {
                    // Each sub tree is a branch point. Its paths start from the nodes gathered so
                    // far, and any nodes added later go only onto this level's own path.
                    foreach (ProcessNodePath path in CreatePaths(subTree.SubTree, newPath))
                    {
                        yield return path;
                    }

                    // A sub tree only adds nodes to the paths it yields itself, never to this
                    // level's path, so the loop moves on without adding a node.
                    continue;
                }

                // Members are either sub trees or nodes, so the cast cannot fail for members added
                // through AddNode or AddSubTree.
                PathTreeNode node = (PathTreeNode)member;

                newPath.AddNode(node.Node, node.PathNodeSource);
            }

            // The path of plain nodes at this level is always yielded last, even when a sub tree
            // came first. The public overload then drops any that are not terminated.
            yield return newPath;
        }
        /// <summary>
        /// Represents a member of the collection of nodes in a tree and how they should be traversed.
        /// </summary>
        private class PathTreeNode : PathTreeMember
        {
            /// <summary>
            /// Gets or sets the node.
            /// </summary>
            /// <value>The node.</value>
            public IProcessNode Node { get; private set; }

            /// <summary>
            /// Gets or sets the path node source.
            /// </summary>
            /// <value>The path node source.</value>
            public ProcessPathNodeSource PathNodeSource { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="PathTreeNode"/> class.
            /// </summary>
            /// <param name="node">The node.</param>
            /// <param name="pathNodeSource">The path node source.</param>
            public PathTreeNode(IProcessNode node, ProcessPathNodeSource pathNodeSource)
            {
                Node = node;
                PathNodeSource = pathNodeSource;
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                return string.Format("ProcessNode: {0}", Node);
            }

            /// <summary>
            /// When overridden in a derived class, determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
            /// </summary>
            /// <param name="other">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
            /// <returns>
            /// true if the specified object  is equal to the current object; otherwise, false.
            /// </returns>
            public override bool Equals(object other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // The exact type must match, so a derived type never equals a PathTreeNode.
                if (other.GetType() != GetType())
                {
                    return false;
                }

                return Equals((PathTreeNode)other);
            }

            /// <summary>
            /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
            /// </summary>
            /// <returns>
            /// A hash code for the current <see cref="T:System.Object"/>.
            /// </returns>
            public override int GetHashCode()
            {
                // This combines the same two values that Equals compares, so equal members hash
                // alike. The multiply by 397 keeps swapped values from giving the same hash.
                return ((Node != null ? Node.GetHashCode() : 0) * 397) ^ (PathNodeSource != null ? PathNodeSource.GetHashCode() : 0);
            }

            /// <summary>
            /// Determines whether the specified <see cref="PathTreeNode"/> is equal to this instance.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns><c>true</c> if the specified <see cref="PathTreeNode"/> is equal to this instance; otherwise, <c>false</c>.</returns>
            protected bool Equals(PathTreeNode other)
            {
                // Equals(object) has already ruled out a null or wrong-typed argument before this
                // is called.
                return object.Equals(Node, other.Node) && object.Equals(PathNodeSource, other.PathNodeSource);
            }

        }
        /// <summary>
        /// Represents a member of the collection of nodes in a tree and how they should be traversed.
        /// </summary>
        private class PathTreeSubTree : PathTreeMember
        {
            /// <summary>
            /// Gets or sets the sub tree.
            /// </summary>
            /// <value>The sub tree.</value>
            public ProcessNodePathTree SubTree { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="PathTreeSubTree"/> class.
            /// </summary>
            /// <param name="subTree">The sub tree.</param>
            public PathTreeSubTree(ProcessNodePathTree subTree)
            {
                SubTree = subTree;
            }
        }
    }
}
