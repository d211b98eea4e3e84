using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// Ordered sequence of process nodes with a parallel list of the sources (node plus connection)
    /// by which each was reached. Both lists grow together, so index i in one matches index i in
    /// the other.
    /// </summary>
    public class ProcessNodePath
    {
        #region Class Properties

        readonly List<ProcessPathNodeSource> _nodeSources;
        readonly List<IProcessNode> _nodes;

        public IEnumerable<IProcessNode> Nodes
        {
            get { return _nodes; }
        }

        public IEnumerable<ProcessPathNodeSource> NodeSources
        {
            get { return _nodeSources; }
        }

        /// <summary>
        /// Skips null sources, so this can yield fewer items than Nodes, for example when the first
        /// node was added without a source.
        /// </summary>
        public IEnumerable<IDiagramConnection> Connections
        {
            get { return NodeSources.Where(nodeSource => nodeSource != null).Select(nodeSource => nodeSource.Connection); }
        }

        /// <summary>
        /// Determines whether we have been through all the diagrams, i.e. we have reached a node from which
        /// there are no more nodes.
        /// </summary>
        public bool IsTerminated
        {
            get
            {
                // An empty path is never terminated; only a last node with no outbound connections
                // ends it.
                if (_nodes.Count > 0 && _nodes.Last().OutboundConnections.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ProcessNodePath()
        {
            _nodes = new List<IProcessNode>();
            _nodeSources = new List<ProcessPathNodeSource>();
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public ProcessNodePath(ProcessNodePath existing)
        {
            // Copies the lists, not the nodes, so a branch can extend its own copy without
            // changing the path it was taken from.
            _nodes = new List<IProcessNode>(existing._nodes);
            _nodeSources = new List<ProcessPathNodeSource>(existing._nodeSources);
        } 
        #endregion

        #region Class Methods

        /// <summary>
        /// For the supplied <see cref="IProcessNode"/>, retrieves its corresponding <see cref="IDiagramConnection"/> from the
        /// current map.
        /// </summary>
        /// <param name="node">The node for which we need to retrieve the connection.</param>
        /// <returns>A <see cref="IDiagramConnection"/>.</returns>
        public IDiagramConnection RetrieveNodeConnection(IProcessNode node)
        {
            try
            {
                if (node != null)
                {
                    // Matches by reference to the source's Node, and returns the connection of the
                    // first match if a node appears more than once.
                    ProcessPathNodeSource source = NodeSources.FirstOrDefault(pathNodeSource => pathNodeSource != null && pathNodeSource.Node == node);
                    if (source != null)
                    {
                        return source.Connection;
                    }
                }

                // Null for a null node, or for a node with no recorded source.
                return null;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving connection for node [{0}]", node);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the supplied node is contained in this path.
        /// </summary>
        /// <param name="node">The node we are looking for.</param>
        /// <returns>True if the node is contained, otherwise false.</returns>
        public bool Contains(IProcessNode node)
        {
            try
            {
                return this._nodes.Contains(node);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether path contains node [{0}]", node);
                throw;
            }
        }

        /// <summary>
        /// The source may be null; it is still added so the two lists keep matching indices.
        /// </summary>
        public void AddNode(IProcessNode processNode, ProcessPathNodeSource nodeSource)
        {
            try
            {
                this._nodes.Add(processNode);
                this._nodeSources.Add(nodeSource);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding node");
                throw;
            }
        } 
        #endregion
    }
}
