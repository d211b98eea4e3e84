/*
 * Lays out a call graph horizontally around a single root node, with descendant calls in columns
 * to the right of the root and ancestor calls in columns to the left. Run finds the root, then
 * walks each direction with its own recursive pass. Each pass stacks a node's children vertically,
 * starting at the node's own top. Each pass returns how many rows the subtree used, so the next
 * sibling starts below the previous sibling's whole subtree. Nodes keep their computed Bounds; the
 * root's Bounds must already be set.
 */
using Renravel.UI.View.Diagramming;
using System;
using System.Linq;
using System.Windows;
using Mindscape.WpfDiagramming.Foundation;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessExplorer
{
  public class CallableModelCallGraphLayoutAlgorithm<TNodeType> : HorizontalHierarchyLayoutAlgorithm<TNodeType>
    where TNodeType : CallableModelHierarchicalNode
  {
    /// <summary>
    /// Distance from one column's left edge to the next column's left edge, including the gap
    /// between them.
    /// </summary>
    private readonly double horizontalDelta;
    /// <summary>
    /// Height of one row including its gap; a subtree of n rows advances the next sibling by n
    /// times this value.
    /// </summary>
    private readonly double verticalDelta;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CallableModelCallGraphLayoutAlgorithm(double nodeWidth, double nodeHeight, double horizontalSpacing, double verticalSpacing) : base(nodeWidth, nodeHeight, horizontalSpacing, verticalSpacing)
    {
      horizontalDelta = nodeWidth + horizontalSpacing;
      verticalDelta = nodeHeight + verticalSpacing;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Run(IDiagramModel model)
    {
      GroupOffset = 30;
      LayerOffset = 0;

      // Only the first node marked Root is laid out, and nodes of other types are ignored. Without
      // a root nothing is moved.
      var rootNode = model.Nodes.OfType<TNodeType>().FirstOrDefault(node => node.DirectionOfCall == DirectionOfCall.Root);

      if (rootNode == null)
      {
        return;
      }

      // The descendant pass runs first, then the ancestor pass, and each runs only if the root has
      // a neighbour in that direction. The two passes never overlap, because they use opposite
      // sides of the root.
      if (rootNode.ConnectedNodes.Any(o => o.DirectionOfCall == DirectionOfCall.Descendant))
      {
        LayoutForLeft(rootNode);
      }

      if (rootNode.ConnectedNodes.Any(o => o.DirectionOfCall == DirectionOfCall.Ancestor))
      {
        LayoutForRight(rootNode);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int LayoutForRight(CallableModelHierarchicalNode o)
    {
      var top = o.Bounds.Top;
      var i = 0;

      foreach (var child in o.ConnectedNodes.Where(ancestorNode => ancestorNode.DirectionOfCall == DirectionOfCall.Ancestor))
      {
        child.Bounds = new Rect(o.Bounds.Left - horizontalDelta, top, NodeWidth, NodeHeight);
        var depth = LayoutForRight(child);
        top += depth * verticalDelta;
        i += depth;
      }

      return i == 0 ? 1 : i;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int LayoutForLeft(CallableModelHierarchicalNode o)
    {
      var top = o.Bounds.Top;
      var i = 0;

      foreach (var child in o.ConnectedNodes.Where(ancestorNode => ancestorNode.DirectionOfCall == DirectionOfCall.Descendant))
      {
        child.Bounds = new Rect(o.Bounds.Left + horizontalDelta, top, NodeWidth, NodeHeight);
        var depth = LayoutForLeft(child);
        top += depth * verticalDelta;
        i += depth;
      }

      return i == 0 ? 1 : i;
    }
  }
}
