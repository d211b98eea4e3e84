/*
 * Re-parents diagram nodes after a drop by finding the parent container whose on-screen area holds
 * a root-coordinate point, then converting node positions between parent-local and root
 * coordinates. Bounds are stored relative to each node's Parent, so
 * GetPositionOnRootFromLocalPosition sums offsets up the chain whenever absolute positions are
 * needed. After a node moves into or out of a container, RemoveNonConnectedConnections drops any
 * connection whose two resolved endpoints no longer share a Parent. Both public methods log
 * failures with the process definition and rethrow.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Expression;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Stateless helpers; every method works only on the model and nodes passed in.
    /// </summary>
    public static class NodeNestingService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateParents(IDiagramModel diagramModel, IEnumerable<INestableNode> childNodes, Point mousePosition)
        {
            try
            {
                // The set is walked twice and also searched with Contains, so a single
                // materialised list keeps a lazy sequence from being enumerated more than once.
                var childNodesAsList = childNodes as IList<INestableNode> ?? childNodes.ToList();

                foreach (var childNode in childNodesAsList)
                {
                    // The point is tested against the absolute bounds of each parent container, so
                    // mousePosition must be in root diagram coordinates.
                    var newParentNode = GetVisibleNodeFromPoint(diagramModel.Nodes, childNode, mousePosition);
                    // If no parent can be found or if the parent is also a child node, break out of this foreach loop.
                    if (newParentNode == null || childNodesAsList.Contains(newParentNode))
                    {
                        break;
                    }

                    // When the point lands on a parent outside the moved set, every node in the
                    // set is nested into that one parent and centred inside it.
                    if (newParentNode is IParentNode)
                    {
                        var parentNode = newParentNode as IParentNode;

                        foreach (var innerChildNode in childNodesAsList)
                        {
                            UpdateParentImpl(diagramModel, parentNode, innerChildNode);
                        }
                        break;
                    }

                    UpdateParent(diagramModel, childNode, mousePosition, false);
                }

                // Connection pruning runs for every node, even when the loop above stopped without
                // changing any parent.
                foreach (var childNode in childNodesAsList)
                {
                    RemoveNonConnectedConnections(diagramModel, childNode);
                }
            }
            catch (Exception ex)
            {
                // The process definition is fetched only to enrich the log message, and the bare
                // throw keeps the original stack trace.
                var processDefinition = ExceptionLogger.Try(() => ((IProcessDiagramContextProvider)diagramModel).DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "updating parent on child nodes [{0}] on [{1}]", childNodes, processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static INestableNode UpdateParent(IDiagramModel diagramModel, INestableNode childNode, Point mousePosition, bool updateConnections)
        {
            try
            {
                if (childNode != null)
                {
                    // Taken before any reparenting, because Bounds are still relative to the old
                    // parent at this point.
                    var absolutePositionInDiagram = GetPositionOnRootFromLocalPosition(childNode);

                    var parentNode = GetVisibleNodeFromPoint(diagramModel.Nodes, childNode, mousePosition) as IParentNode;
                    if (parentNode != null)
                    {
                        if (parentNode != childNode.Parent)
                        {
                            // Connections are only pruned when the parent actually changes; a drop
                            // back into the same container leaves them alone.
                            childNode.SetParent(parentNode);
                            if (updateConnections)
                            {
                                RemoveNonConnectedConnections(diagramModel, childNode);
                            }
                        }

                        if (childNode.Parent != null)
                        {
                            var parentDiagramNode = childNode.Parent as IDiagramNode;
                            if (parentDiagramNode != null)
                            {
                                // Nested nodes sit 10 above their parent; if the child already has
                                // exactly that value, 11 is used so the setter still sees a
                                // change.
                                var newZOrder = parentDiagramNode.ZOrder + 10;
                                // This extra if is to make sure that there actually is an update when the parent is changed.
                                if (childNode.ZOrder == newZOrder)
                                {
                                    childNode.ZOrder = newZOrder + 1;
                                }
                                else
                                {
                                    childNode.ZOrder = newZOrder;
                                }

                                var absolutePositionOfParentNode = GetPositionOnRootFromLocalPosition(parentDiagramNode);

                                // When the child fits, it keeps its on-screen spot translated into
                                // the parent's frame, e.g. absolute (150,80) with the parent at
                                // (100,40) becomes (50,40).
                                if (parentDiagramNode.Bounds.Contains(childNode.Bounds))
                                {
                                    childNode.Bounds = new Rect(absolutePositionInDiagram.X - absolutePositionOfParentNode.X,
                                                                absolutePositionInDiagram.Y - absolutePositionOfParentNode.Y, childNode.Bounds.Width,
                                                                childNode.Bounds.Height);
                                }
                                else
                                {
                                    // Otherwise the child is centred, e.g. a 40x20 node in a
                                    // 200x100 parent lands at (80,40).
                                    var newPosition = new Point(parentDiagramNode.Bounds.Width/2 - childNode.Bounds.Width/2,
                                                                parentDiagramNode.Bounds.Height/2 - childNode.Bounds.Height/2);

                                    childNode.Bounds = new Rect(newPosition.X, newPosition.Y, childNode.Bounds.Width, childNode.Bounds.Height);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no container under the point, the node returns to the root and its
                        // local bounds become the absolute position, so it stays where it
                        // appeared.
                        childNode.SetParent(null);
                        childNode.Bounds = new Rect(absolutePositionInDiagram.X, absolutePositionInDiagram.Y, childNode.Bounds.Width, childNode.Bounds.Height);
                        if (updateConnections)
                        {
                            RemoveNonConnectedConnections(diagramModel, childNode);
                        }
                    }
                }

                // A null childNode is returned unchanged without touching the model.
                return childNode;
            }
            catch (Exception ex)
            {
                var processDefinition = ExceptionLogger.Try(() => ((IProcessDiagramContextProvider)diagramModel).DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "updating parent on child node [{0}] on [{1}]", childNode, processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateParentImpl([NotNull] IDiagramModel diagramModel, [NotNull] IParentNode parentNode, [NotNull] INestableNode childNode)
        {
            childNode.SetParent(parentNode);
            // Only continues if SetParent actually took effect, so a rejected assignment leaves
            // z-order and bounds as they were.
            if (childNode.Parent == parentNode)
            {
                var newZOrder = parentNode.ZOrder + 10;
                // Same bump as in UpdateParent, but compared within 0.1 instead of exact equality.
                if (Math.Abs(childNode.ZOrder - newZOrder) < 0.1)
                {
                    childNode.ZOrder = newZOrder + 1;
                }
                else
                {
                    childNode.ZOrder = newZOrder;
                }

                // Always centres the child in the parent, regardless of where it was dropped.
                var childPositionX = parentNode.Bounds.Width/2 - childNode.Bounds.Width/2;
                var childPositionY = parentNode.Bounds.Height/2 - childNode.Bounds.Height/2;

                childNode.Bounds = new Rect(new Point(childPositionX, childPositionY), childNode.Bounds.Size);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Point GetPositionOnRootFromLocalPosition(IDiagramNode diagramNode)
        {
            // Starts at (0,0), so a root node's absolute position is just its own Bounds origin.
            var parentValue = new Point();
            if (diagramNode.Parent != null)
            {
                // Recurses up the Parent chain, e.g. a parent at (100,40) and a child at local
                // (10,5) give (110,45).
                parentValue = GetPositionOnRootFromLocalPosition(diagramNode.Parent as IDiagramNode);
            }

            return new Point(diagramNode.Bounds.X + parentValue.X, diagramNode.Bounds.Y + parentValue.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDiagramPositionable DeducePositionableParent(IDiagramConnection connection)
        {
            // Follows the To end; if it is attached to another connection instead of a node, walks
            // that connection's To end until a positionable is found or the chain ends, returning
            // null then.
            var parent = connection.ToConnectionPoint.Connectable as IDiagramPositionable;
            if (parent == null)
            {
                var otherConnection = connection.ToConnectionPoint.Connectable as IDiagramConnection;
                if (otherConnection != null)
                {
                    parent = DeducePositionableParent(otherConnection);
                }
            }

            return parent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDiagramPositionable DeduceConnectionParent(IDiagramConnection connection)
        {
            // Mirror of DeducePositionableParent for the From end of the chain.
            var parent = connection.FromConnectionPoint.Connectable as IDiagramPositionable;
            if (parent == null)
            {
                var otherConnection = connection.FromConnectionPoint.Connectable as IDiagramConnection;
                if (otherConnection != null)
                {
                    parent = DeduceConnectionParent(otherConnection);
                }
            }

            return parent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveNonConnectedConnections(IDiagramModel diagramModel, INestableNode node)
        {
            foreach (var connectionPoint in node.ConnectionPoints)
            {
                // ToList takes a snapshot because removing a connection below changes
                // connectionPoint.Connections during the loop.
                foreach (var connection in connectionPoint.Connections.ToList())
                {
                    // Connections missing either end, or whose ends resolve to nothing
                    // positionable, are kept.
                    if (connection.FromConnectionPoint != null && connection.ToConnectionPoint != null)
                    {
                        var fromConnectable = DeduceConnectionParent(connection);
                        var toConnectable = DeducePositionableParent(connection);
                        // An edge is removed only when both resolved endpoints live in different
                        // containers, i.e. their Parent values differ.
                        if (fromConnectable != null && toConnectable != null && fromConnectable.Parent != toConnectable.Parent)
                        {
                            // After the model's remover runs, the connection is also detached from
                            // both connection points.
                            diagramModel.ConnectionRemover.RemoveConnections(diagramModel, new List<IDiagramConnection>{ connection });
                            connection.FromConnectionPoint.RemoveConnection(connection);
                            connection.ToConnectionPoint.RemoveConnection(connection);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDiagramNode GetVisibleNodeFromPoint(IList diagramNodes, IDiagramNode diagramNode, Point point)
        {
            IDiagramNode containingNode = null;
            if (diagramNodes != null && diagramNodes.Count > 0)
            {
                var parentNodes = diagramNodes.Cast<object>().OfType<IParentNode>().ToList();

                // Candidates are tried from the lowest absolute top edge upward, so among
                // overlapping containers the inner or lower one usually wins: with A at Y=0 and B
                // nested at absolute Y=50, a point inside both picks B.
                foreach (var parentNode in parentNodes.OrderByDescending(node => GetPositionOnRootFromLocalPosition(node).Y))
                {
                    if (parentNode != null)
                    {
                        // The dragged node itself is never a candidate, so a container cannot be
                        // nested into itself.
                        if (parentNode != diagramNode)
                        {
                            Point absolutePosition = GetPositionOnRootFromLocalPosition(parentNode);
                            Rect absoluteBounds = new Rect(absolutePosition.X, absolutePosition.Y, parentNode.Bounds.Width, parentNode.Bounds.Height);
                            if (absoluteBounds.Contains(point))
                            {
                                containingNode = parentNode;
                                break;
                            }
                        }
                    }
                }
            }

            // Null when the list is empty or no other container holds the point.
            return containingNode;
        }
	}
}
