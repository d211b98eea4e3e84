/*
 * Lays trees out top to bottom. Depth runs along Y by each node's height plus VerticalSpacing, and
 * siblings step along X by NodeWidth plus HorizontalSpacing. Every node is resized to NodeWidth by
 * NodeHeight, children are reached through the bottom point, and parents with several children are
 * recentred.
 */
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using System.Windows;

namespace Renravel.UI.View.Diagramming
{
    public class VerticalHierarchyLayoutAlgorithm<TNodeType> : HierarchicalNodeLayoutAlgorithm<TNodeType>
        where TNodeType : HierarchicalNode
    {
        #region Constructors

        public VerticalHierarchyLayoutAlgorithm(double nodeWidth, double nodeHeight, double horizontalSpacing, double verticalSpacing)
            : base(nodeWidth, nodeHeight, horizontalSpacing, verticalSpacing)
        {
        }

        #endregion

        #region Methods

        public override double IncrementLayerOffset(TNodeType currentNode, double layerOffset)
        {
            return layerOffset + currentNode.Bounds.Height + this.VerticalSpacing;
        }

        public override double IncrementGroupOffset(double groupOffset)
        {
            return groupOffset + this.NodeWidth + this.HorizontalSpacing;
        }

        public override void UpdateNodeBounds(TNodeType node, double layerOffset)
        {
            // Unlike the horizontal layout, this overwrites each node's size with the fixed node
            // dimensions.
            node.Bounds = new Rect(this.GroupOffset, layerOffset, this.NodeWidth, this.NodeHeight);
        }

        protected override void ArrangeParent(int childCount, TNodeType node)
        {
            // A single child already shares its parent's X, so only parents with more than one
            // child move.
            if (childCount > 1)
            {
                // This works out to half the gap between the parent's left edge and the last
                // descendant's left edge. For example, with left 30, width 100 and GroupOffset
                // 250, the result is (250+100-30)/2-50 = 110, so X becomes 140, midway between 30
                // and 250.
                var newLeft = (this.GroupOffset + node.Bounds.Width - node.Bounds.Left) / 2 - node.Bounds.Width / 2;
                var newX = node.Bounds.Left + newLeft;
                node.Bounds = new Rect(newX, node.Bounds.Top, node.Bounds.Width, node.Bounds.Height);
            }
        }

        protected override DiagramConnectionPoint GetFromConnectionPoint(TNodeType node)
        {
            return node.BottomConnectionPoint;
        }

        #endregion
    }
}
