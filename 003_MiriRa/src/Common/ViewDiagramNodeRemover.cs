namespace MiriRa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.View;
    using Mindscape.WpfDiagramming.Foundation;

    /// <summary>
    /// The view diagram node remover supports removing nodes from the view.
    /// </summary>
    [UsedImplicitly]
    public class ViewDiagramNodeRemover : DiagramNodeRemover, IViewDiagramNodeRemover
    {
        /// <summary>
        /// Remove the specified nodes from the specified model.
        /// </summary>
        /// <param name="model">The model to remove the nodes from.</param>
        /// <param name="nodes">The nodes to remove.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveNodes(IDiagramModel model, IList<IDiagramNode> nodes)
        {
            // Public entry point. It checks both arguments, then deletes with forceDelete false,
            // so a top-level node is removed only when its CanDelete allows it.
            try
            {
                // verify the parameters are valid
                Guard.NullArgument(model, "model");
                Guard.NullArgument(nodes, "nodes");

                // remove the nodes
                this.RemoveNodes(model, nodes, false);
            }
            catch (Exception exception)
            {
                // The failure is logged with context and then rethrown with the original stack
                // intact.
                ExceptionLogger.LogException(exception, "removing the specified nodes");
                throw;
            }
        }

        /// <summary>
        /// Remove the specified nodes from the specified model.
        /// </summary>
        /// <param name="model">The model to remove the nodes from.</param>
        /// <param name="nodes">The nodes to remove</param>
        /// <param name="forceDelete">Determines whether it is necessary to force the deletion of the specified nodes.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveNodes(IDiagramModel model, IList<IDiagramNode> nodes, bool forceDelete)
        {
            // An empty list does nothing. Every entry must be a ViewDiagramNode; any other node
            // type throws InvalidCastException, which is logged and rethrown. For each deleted
            // node the order is: dispose it, remove its outbound connected nodes, then take it out
            // of the model. Children are removed with forceDelete true, so their own CanDelete is
            // ignored. The outbound nodes are copied into a new list before recursing.
            try
            {
                // verify that the count is larger than 0
                if (nodes.Count > 0)
                {
                    // go over each node
                    foreach (var iterator in nodes)
                    {
                        // get the node as a view diagram node
                        var viewDiagramNode = (ViewDiagramNode)iterator;

                        // verify that the node can delete
                        if (forceDelete || viewDiagramNode.CanDelete)
                        {
                            // remove the view diagram node
                            viewDiagramNode.Dispose();

                            // delete the child
                            this.RemoveNodes(model, viewDiagramNode.OutboundConnectedNodes.Cast<IDiagramNode>().ToList(), true);

                            // remove the current node from the model
                            model.Nodes.Remove(iterator);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is logged and rethrown, so a partial deletion still reaches the
                // caller as an exception.
                ExceptionLogger.LogException(exception, "removing specified nodes");
                throw;
            }
        }
    }
}
