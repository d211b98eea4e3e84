/*
 * Removes a list of nodes from a diagram model but skips start nodes in the main pass. Each
 * removed node is detached from its parent's child list and disposed if it is disposable, before
 * it is dropped from the model. Afterwards, surplus start nodes taken from the passed list are
 * removed while the model still holds more than one. Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Process;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
    public class DiagramNodeRemover : IDiagramNodeRemover
    {
        public virtual void RemoveNodes(IDiagramModel model, IList<IDiagramNode> nodes)
        {
            try
            {
                Guard.NullArgument(model, "model");
                Guard.NullArgument(nodes, "nodes");

                if (nodes.Count > 0)
                {
                    foreach (IDiagramNode node in nodes.NotOfType(typeof(StartNode)))
                    {
                        var disposable = node as IDisposable;

                        // The parent link is checked only on nodes that are also IDisposable,
                        // because this cast starts from the disposable reference.
                        var parentNode = disposable as INestableNode;
                        if (parentNode != null && parentNode.Parent is IParentNode)
                            (parentNode.Parent as IParentNode).ChildNodes.Remove(parentNode);

                        if (disposable != null)
                            disposable.Dispose();

                        model.Nodes.Remove(node);
                    }

                    //repair diagram in case of multiple startnodes
                    for (int count = model.Nodes.OfType<StartNode>().Count(); count > 1; count--)
                    {
                        // Each pass removes one start node from both the caller's list and the
                        // model. For example, with three start nodes in the model and two in the
                        // list, the loop runs twice and leaves one. It stops early once the list
                        // has no start node left.
                        StartNode duplicateStartNode = nodes.OfType<StartNode>().FirstOrDefault();
                        if (duplicateStartNode == null)
                            break;
                        nodes.Remove(duplicateStartNode);
                        model.Nodes.Remove(duplicateStartNode);
                    
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing the specified nodes");
                throw;
            }
        }
    }
}
