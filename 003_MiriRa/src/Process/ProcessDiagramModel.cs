/*
 * Process-diagram model built on the flow diagram model. Unity supplies its context and its
 * connection and node editing services, with the relocator taken from the "ProcessDiagram" named
 * registration. Nodes and connections are exposed as plain lists. Execution order comes from a
 * breadth-first walk that starts at the start node and descends into parent nodes; comment nodes
 * are appended after the walk.
 */
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace MiriRa.Process
{
    public sealed class ProcessDiagramModel : FlowDiagramModel, IProcessDiagramModel
    {
        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties
        private IProcessDiagramContext processDiagramContext;

        public IProcessDiagramContext DiagramContext
        {
            get => processDiagramContext;
            set => processDiagramContext = value;
        }

        public IList ProcessNodes => Nodes;

        public IList ProcessConnections => Connections;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the context and the editing services are assigned here; the diagram starts with the
        /// base model's own nodes and connections.
        /// </summary>
        public ProcessDiagramModel(IProcessDiagramContext processDiagramContext, IDiagramConnectionBuilder connectionBuilder,
            [Dependency(@"ProcessDiagram")]IDiagramConnectionRelocator connectionRelocator,
            IDiagramConnectionRemover connectionRemover, IDiagramNodeRemover nodeRemover)
        {
            ConnectionRelocator = connectionRelocator;
            ConnectionRemover = connectionRemover;
            DefaultConnectionBuilder = connectionBuilder;
            NodeRemover = nodeRemover;
            DiagramContext = processDiagramContext;
        }

        #endregion Constructor

        #region Public Methods

        public IDiagramNode RetrieveStartNode()
        {
            try
            {
                // Each node is cast to IProcessNode, so a node of another kind throws. The result
                // is null when no node is marked as start.
                return Nodes.Cast<IDiagramNode>().ToList().FirstOrDefault(node => ((IProcessNode)node).IsStart);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"retrieving the start node");
                throw;
            }
        }

        public IEnumerable<IProcessNode> RetrieveNodesInExecutionOrder()
        {
            try
            {
                // Cast throws if any node is not an IProcessNode.
                var nodes = Nodes.Cast<IProcessNode>().ToList();
                IProcessNode startNode = nodes.FirstOrDefault(node => node.IsStart);

                // Without a start node the walk yields an empty list, so the result then holds
                // only comment nodes.
                var orderedNodes = RetrieveNodesInExecutionOrder(startNode);
                // Comment nodes are added in their diagram order after every executable node.
                orderedNodes.AddRange(nodes.OfType<CommentNode>());

                return orderedNodes;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"retrieving nodes in execution order");
                throw;
            }
        }

        #endregion


        #region Protected Methods
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private methods

        private List<IProcessNode> RetrieveNodesInExecutionOrder(IProcessNode startNode)
        {
            List<IProcessNode> reorderedList = new List<IProcessNode>();

            DiscoverNodesInExecutionOrder(startNode, reorderedList);

            return reorderedList;
        }

        /// <summary>
        /// Breadth-first walk in which the output list doubles as the visited set. Its linear
        /// Contains makes the walk quadratic in the node count.
        /// </summary>
        private void DiscoverNodesInExecutionOrder(IProcessNode node, List<IProcessNode> existingListInOrder)
        {
            if (node == null || existingListInOrder == null)
            {
                return;
            }

            Queue<IProcessNode> queue = new Queue<IProcessNode>();
            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                var dequeuedNode = queue.Dequeue();

                if (!existingListInOrder.Contains(dequeuedNode))
                {
                    existingListInOrder.Add(dequeuedNode);
                }
                else
                {
                    // Nodes already listed are skipped, which ends the walk on cycles and on nodes
                    // reached twice.
                    continue;
                }

                // Add inner parent nodes
                if (dequeuedNode is IParentNode innerParentNode)
                {
                    // Inner nodes are ordered by their own walk and queued after the parent's
                    // earlier siblings. Example: P contains I1 -> I2 and P -> Q; the queue after P
                    // is I1, I2, Q, giving P, I1, I2, Q. I2, queued again from I1, is then
                    // skipped.
                    var innerNodes = RetrieveNodesInExecutionOrder(innerParentNode.RetrieveStartNode());
                    foreach (var innerNode in innerNodes)
                    {
                        queue.Enqueue(innerNode);
                    }
                }

                // Add connected nodes and add to queue
                foreach (IProcessNode targetNode in dequeuedNode.OutboundConnectedNodes.OfType<IProcessNode>())
                {
                    queue.Enqueue(targetNode);
                }
            }
        }
        #endregion


    }
}
