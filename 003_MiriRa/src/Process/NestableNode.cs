/*
 * Base for process nodes that can be placed inside a parent. It keeps the parent reference and the
 * node's membership in a RepeatNode parent's child list in step. SetParent rejects a parent that
 * would form a cycle, unhooks from the old parent's BoundsChanged event and child list, and then
 * hooks into the new parent, so parent moves raise this node's own bounds change. When a parent is
 * set, reachability from the start node is judged by that parent.
 */
using System;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Utility;

using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;


namespace MiriRa.Process
{
	public abstract class NestableNode
		: ProcessNodeBase,
			INestableNode
	{
		private IDiagramPositionable m_Parent;


		public override IDiagramPositionable Parent
		{
			get { return m_Parent; }
		}


		protected NestableNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{

		}


		protected NestableNode()
		{

		}


		public void SetParent(IDiagramPositionable parent)
		{
			try
			{
				// Setting the same parent does nothing. So does a parent that is this node itself
				// or has this node among its ancestors, since that would create a cycle.
				if ((m_Parent == parent) || (IsNotAncestorOf(parent) == false))
					return;

				if (m_Parent != null)
				{
					m_Parent.BoundsChanged -= Parent_BoundsChanged;

					// Child list membership is maintained here only when the parent is a
					// RepeatNode.
					var repeatNode = m_Parent as RepeatNode;
					if (repeatNode != null)
					{
						repeatNode.ChildNodes.Remove(this);
					}
				}

				m_Parent = parent;

				OnPropertyChanged("Parent");

				if (m_Parent != null)
				{
					m_Parent.BoundsChanged += Parent_BoundsChanged;

					var repeatNode = m_Parent as RepeatNode;
					// The Contains check stops the node from being added twice to the child list.
					if ((repeatNode != null) && (repeatNode.ChildNodes.Contains(this) == false))
					{
						repeatNode.ChildNodes.Add(this);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "setting parent of node [{0}]", this);

				throw;
			}
		}


		protected override bool CanTraceIncomingConnectionsToStartNode(IProcessNode node)
		{
			// With a parent set, the result depends only on whether the parent is an orphan, and
			// the passed node's inbound connections are not consulted. The cast throws if the
			// parent is not a NestableNode.
			if (Parent != null)
				return ((NestableNode) Parent).IsOrphan == false;

			// Without a parent, the node counts as reachable when any inbound ProcessNodeBase is
			// not an orphan. No inbound nodes means false.
			if (node.InboundConnectedNodes.IsNullOrEmpty())
				return false;

			foreach (var inboundNode in node.InboundConnectedNodes.OfType<ProcessNodeBase>())
			{
				if (inboundNode.IsOrphan == false)
					return true;
			}

			return false;
		}


		private bool IsNotAncestorOf(IDiagramPositionable parent)
		{
			bool result = true;

			// Walks up from the candidate parent along each Parent link and stops once this node
			// is found. For a chain C, then B, then this node, the walk reaches this node at its
			// third step and returns false.
			for (var ancestor = parent; ancestor != null && result; ancestor = ancestor.Parent)
			{
				if (ancestor == this)
				{
					result = false;
				}
			}
			return result;
		}


		private void Parent_BoundsChanged(object sender, EventArgs e)
		{
			OnBoundsChanged();
		}
	}
}
