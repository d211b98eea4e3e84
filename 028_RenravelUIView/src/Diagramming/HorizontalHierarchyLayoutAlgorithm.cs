/*
 * Lays trees out left to right. Depth runs along X, so each layer offset grows by the node's own
 * width plus HorizontalSpacing. Siblings and roots stack down Y in steps of NodeHeight plus
 * VerticalSpacing, and children are reached through the right connection point.
 */
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using System.Windows;

namespace Renravel.UI.View.Diagramming
{
    public class HorizontalHierarchyLayoutAlgorithm<TNodeType> : HierarchicalNodeLayoutAlgorithm<TNodeType>
        where TNodeType : HierarchicalNode
    {
        #region Constructors

        public HorizontalHierarchyLayoutAlgorithm(double nodeWidth, double nodeHeight, double horizontalSpacing, double verticalSpacing)
            : base(nodeWidth, nodeHeight, horizontalSpacing, verticalSpacing)
        {
        }

        #endregion

        #region Methods

        public override double IncrementLayerOffset(TNodeType currentNode, double layerOffset)
        {
            // A node at X 0 that is 120 wide, with spacing 20, puts its children at X 140.
            return layerOffset + currentNode.Bounds.Width + this.HorizontalSpacing;
        }

        public override double IncrementGroupOffset(double groupOffset)
        {
            return groupOffset + this.NodeHeight + this.VerticalSpacing;
        }

        public override void UpdateNodeBounds(TNodeType node, double layerOffset)
        {
            // Only the position changes; the node keeps its current width and height.
            node.Bounds = new Rect(layerOffset, this.GroupOffset, node.Bounds.Width, node.Bounds.Height);
        }

        protected override DiagramConnectionPoint GetFromConnectionPoint(TNodeType node)
        {
            return node.RightConnectionPoint;
        }

        #endregion
    }
}
