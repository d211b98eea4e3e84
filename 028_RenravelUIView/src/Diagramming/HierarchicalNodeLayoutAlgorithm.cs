/*
 * Lays out a diagram's nodes as trees. Run picks the root nodes and ArrangeNode walks each tree
 * depth first, placing every node at a layer offset along the depth axis and at the shared
 * GroupOffset across it. Subclasses choose the axes by supplying the offset increments, how bounds
 * are written and which connection point leads to children. GroupOffset is state that the whole
 * run shares: it advances after each root and before every sibling after the first, so each leaf
 * gets its own slot. ArrangeParent runs after a node's children are placed.
 */
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Renravel.UI.View.Diagramming
{
    public abstract class HierarchicalNodeLayoutAlgorithm<TNodeType> : LayoutAlgorithmBase
        where TNodeType : HierarchicalNode
    {
        #region Properties

        public double LayerOffset { get; set; }

        public double GroupOffset { get; set; }

        public Func<IEnumerable<TNodeType>, IEnumerable<TNodeType>> SortNodesFunction { get; set; }

        protected double NodeHeight { get; set; }

        protected double NodeWidth { get; set; }

        protected double HorizontalSpacing { get; set; }

        protected double VerticalSpacing { get; set; }

        #endregion

        #region Constructors

        protected HierarchicalNodeLayoutAlgorithm(double nodeWidth, double nodeHeight, double horizontalSpacing, double verticalSpacing)
        {
            this.NodeHeight = nodeHeight;
            this.NodeWidth = nodeWidth;
            this.HorizontalSpacing = horizontalSpacing;
            this.VerticalSpacing = verticalSpacing;
        }

        #endregion

        #region Methods


        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", MessageId = "model")]
        public override void Run(IDiagramModel model)
        {
            // Each run resets the offsets, so the first root always starts at group offset 30.
            GroupOffset = 30;
            LayerOffset = 0;

            // A connection that ends at any of the node's own points excludes that node.
            var nodes = model.Nodes.OfType<TNodeType>().Where(node => node.ConnectionPoints.All(point => point.Connections.All(connection => connection.ToConnectionPoint != point))); // only nodes without incoming connections

            // A null sort function keeps the model's order.
            foreach (var node in this.SortNodesFunction != null ? this.SortNodesFunction(nodes) : nodes)
            {
                // A collapsed root is still placed, but its subtree is skipped.
                ArrangeNode(node, 0, node.IsCollapsed);
                GroupOffset = IncrementGroupOffset(GroupOffset);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        protected virtual void ArrangeParent(int childCount, TNodeType node)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected virtual void ArrangeNode(TNodeType node, double layerOffset, bool childNodesAreHidden)
        {
            var childCount = 0;
            UpdateNodeBounds(node, layerOffset);
            layerOffset = IncrementLayerOffset(node, layerOffset);

            if (!childNodesAreHidden)
            {
                // Children are the nodes at the far end of each connection leaving the subclass's
                // chosen point.
                var childNodes = GetFromConnectionPoint(node).Connections.Select(connection => connection.ToConnectionPoint.Connectable as TNodeType);

                foreach (var childNode in this.SortNodesFunction != null ? this.SortNodesFunction(childNodes) : childNodes)
                {
                    // The first child shares its parent's group offset; later ones step on, so
                    // three leaf children land at g, g+step and g+2·step.
                    if (childCount > 0)
                    {
                        GroupOffset = IncrementGroupOffset(GroupOffset);
                    }

                    ArrangeNode(childNode, layerOffset, childNode.IsCollapsed);

                    childCount++;
                }
            }

            // At this point GroupOffset still holds the slot of the node's last placed descendant.
            ArrangeParent(childCount, node);
        }

        /// <summary>
        /// These increments set the spacing: the layer increment gives the children's depth, and
        /// the group increment gives the next sibling or root slot.
        /// </summary>
        public abstract double IncrementLayerOffset(TNodeType currentNode, double layerOffset);

        public abstract double IncrementGroupOffset(double groupOffset);

        public abstract void UpdateNodeBounds(TNodeType node, double layerOffset);

        protected abstract DiagramConnectionPoint GetFromConnectionPoint(TNodeType node);

        #endregion
    }
}
