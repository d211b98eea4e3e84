namespace Renravel.UI.View.ProcessEditor {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows;

	using MiriRa.Process;

	using Mindscape.WpfDiagramming;
	using Mindscape.WpfDiagramming.Foundation;

	/// <summary>
	/// Responsible for managing the layout/positioning of nodes within a given diagram.
	/// </summary>
	public partial class ProcessNodeLayoutManager {
		#region Fields

		// Nodes handled by the layout pass that is currently running
		private static NodesToReprocess m_nodesToReprocess;

		private readonly List<IDiagramConnection> m_connections;
		private readonly List<IProcessNode> m_nodes;

		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessNodeLayoutManager"/> class.
		/// </summary>
		/// <param name="diagramModel">The diagram model.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessNodeLayoutManager(IProcessDiagramModel diagramModel) {
			m_nodes = diagramModel.Nodes.OfType<IProcessNode>()
				.Where(node => !node.IsDisposed)
				.ToList();

			m_connections = diagramModel.Connections.OfType<IDiagramConnection>().ToList();
		}

		#endregion

		#region Methods and Private Methods

		/// <summary>
		/// Lays out the nodes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LayoutNodes() {
			// The node flagged IsEnd is the stop point for the NodesToReprocess walks below. When
			// it is null, those walks are not stopped at any end node.
			IProcessNode startNode = m_nodes.FirstOrDefault(node => node.IsEnd);

			// This is a static field shared by every instance, so two layout passes must not run
			// at the same time. It is cleared again at the end of the method.
			m_nodesToReprocess = new NodesToReprocess(m_nodes);

			//If repeat nodes, reprocess them separately and in advance beacuse they have recursive layouts.
			foreach (RepeatNode repeatNode in m_nodesToReprocess.Nodes.OfType<RepeatNode>()) {
				// Loop contents are laid out and the containers sized before anything else. The
				// inbound layout of the nodes after a loop depends on the container's final
				// bounds.
				this.RepositionRepeatNodes(repeatNode);
			}

			//First pass positioning
			foreach (IProcessNode node in m_nodesToReprocess.Nodes) {
				this.LayoutInboundConnectedNodes(node, this.GetSortedConnections(node));
			}

			//Ensure single outbound nodes are positioned under their parent
			foreach (IProcessNode node in m_nodes
				.Where(node => node.OutboundConnections.Count() > 1)
				.Select(multipleOutboundConnectionNode => new NodesToReprocess(multipleOutboundConnectionNode, startNode))
				.SelectMany(nodesToReprocess => nodesToReprocess.Nodes)) {
				// This pass runs again from every node with more than one outbound connection down
				// to the end node. The nodes on each branch are then placed under their parent
				// after the first pass has settled the rest.
				this.LayoutInboundConnectedNodes(node, this.GetSortedConnections(node));
			}

			//Recalculate all repeat nodes (at this point, no repeat nodes should overlap as everything is accurately positioned.)
			foreach (RepeatNode repeatNode in m_nodesToReprocess.Nodes.OfType<RepeatNode>()) {
				//If repeat node had x and y size added/subtracted, reposition all nodes following it.
				if (this.RepositionRepeatNodes(repeatNode) && repeatNode.OutboundConnectedNodes.FirstOrDefault() != null) {
					// Only the chain from the first outbound node onward is re-laid. Other
					// outbound nodes of a resized repeat node stay where they are.
					var nodesToReprocess = new NodesToReprocess(repeatNode.OutboundConnectedNodes.FirstOrDefault() as IProcessNode, startNode);
					foreach (IProcessNode node in nodesToReprocess.Nodes) {
						this.LayoutInboundConnectedNodes(node, this.GetSortedConnections(node));
					}
				}
			}

			//Final pass to eliminate overlap
			this.AdjustNodesToEliminateOverlap();

			// Clears the pass state so that a later call starts from the current model.
			m_nodesToReprocess = null;
		}

		/// <summary>
		/// Applies the pathfinder.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdjustConnections() {
			foreach (IProcessNodeConnection connection in m_connections.OfType<IProcessNodeConnection>()) {
				connection.ApplyPathfinder();
			}
		}

		/// <summary>
		/// Layouts the inbound connected nodes.
		/// </summary>
		/// <param name="nodeToPosition">The node to position.</param>
		/// <param name="inboundConnections">The inbound connections.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LayoutInboundConnectedNodes(IProcessNode nodeToPosition, List<IProcessNodeConnection> inboundConnections) {
			// Inside a container, the topmost child is pinned to the container's own coordinates.
			// It is centred horizontally and placed 45 units from the top, whatever connections it
			// has.
			IParentNode parent = nodeToPosition.Parent as IParentNode;
			if (parent != null) {
				//Set first node on the X as the first listed node in the parent.
				IProcessNode parentTopNode = null;
				// Picks the child with the smallest Y. On a tie, the first one listed is kept
				// because the comparison uses >=.
				foreach (IProcessNode childNode in parent.ChildNodes) {
					if (parentTopNode != null) {
						if (childNode.Bounds.Y >= parentTopNode.Bounds.Y) {
							continue;
						}
					}

					parentTopNode = childNode;
				}

				if (parentTopNode == nodeToPosition) {
					// For example, a parent 400 wide and a child 100 wide give an X of 150.
					double xOffset = parent.Bounds.Width / 2d - nodeToPosition.Bounds.Width / 2d;
					nodeToPosition.Bounds = new Rect(xOffset, 45, nodeToPosition.Bounds.Width, nodeToPosition.Bounds.Height);
					return;
				}
			}

			IProcessNodeConnection originalConnection = inboundConnections.FirstOrDefault();
			if (originalConnection == null) {
				return;
			}

			IProcessNode lowestCommonAncestorOutboundNode = originalConnection.FromConnectionPoint.Connectable as IProcessNode;
			foreach (IProcessNodeConnection connection in inboundConnections) {
				// This folds every inbound source into one shared ancestor. If any pair has none,
				// the node is left unmoved.
				lowestCommonAncestorOutboundNode = this.GetAncestorWithLowestCommonOutput(connection.FromConnectionPoint.Connectable as IProcessNode, lowestCommonAncestorOutboundNode);
				if (lowestCommonAncestorOutboundNode == null) {
					return;
				}
			}

			if (lowestCommonAncestorOutboundNode == null) {
				return;
			}

			this.PositionChildNodeInRelationToParent(nodeToPosition, lowestCommonAncestorOutboundNode);

			//Collect all the inbound nodes to see if they are non-orphaned
			List<ProcessNodeBase> inboundConnectedNodes = nodeToPosition.InboundConnectedNodes.OfType<ProcessNodeBase>().ToList();

			double maxInboundBoundsTop;

			//First see if any inbound nodes are non-orphaned.
			if (inboundConnectedNodes.Exists(sourceNode => !sourceNode.IsOrphan)) {
				//Kind of messy, but what we are doing here is to get the maximum value of the points at the bottom-most segments of any given inbound edges, and adding a default padding.
				maxInboundBoundsTop = inboundConnectedNodes.Where(sourceNode => !sourceNode.IsOrphan)
					.Where(sourceNode => sourceNode.Bounds.BottomLeft.Y >= lowestCommonAncestorOutboundNode.Bounds.BottomLeft.Y)
					.Max(sourceNode => sourceNode.Bounds.BottomLeft.Y);
			} else {
				maxInboundBoundsTop = inboundConnectedNodes
					.Where(sourceNode => sourceNode.Bounds.BottomLeft.Y >= lowestCommonAncestorOutboundNode.Bounds.BottomLeft.Y)
					.Max(sourceNode => sourceNode.Bounds.BottomLeft.Y);
			}

			// Ensures a gap of at least 45 below the lowest qualifying inbound node. A node that
			// is already lower is not moved up.
			if (nodeToPosition.Bounds.Location.Y <= maxInboundBoundsTop + 45d) {
				nodeToPosition.Bounds = new Rect(
					nodeToPosition.Bounds.X,
					maxInboundBoundsTop + 45d,
					nodeToPosition.Bounds.Width,
					nodeToPosition.Bounds.Height);
			}
		}

		/// <summary>
		/// Positions the child node in relation to parent.
		/// </summary>
		/// <param name="childNode">The node.</param>
		/// <param name="parentNodeToBeBasePositionFrom">The source node.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PositionChildNodeInRelationToParent(IProcessNode childNode, IProcessNode parentNodeToBeBasePositionFrom) {
			// These are the centre coordinates of the base node.
			double centerOfParentNodeFromX = parentNodeToBeBasePositionFrom.Bounds.X + parentNodeToBeBasePositionFrom.Bounds.Width / 2;
			double centerOfParentNodeFromY = parentNodeToBeBasePositionFrom.Bounds.Y + parentNodeToBeBasePositionFrom.Bounds.Height / 2;

			double positionedLeftX = 0d;
			double positionedTopY;
			const double DefaultBoundsTopOffset = 45d;

			// If it is directly connected, base it off the edge the connection leaves from.
			if (childNode.InboundConnectedNodes.Contains(parentNodeToBeBasePositionFrom)) {
				IDiagramConnection inboundConnection = childNode.InboundConnections.First(connection => connection.FromConnectionPoint.Connectable == parentNodeToBeBasePositionFrom);
				// This equals the base node's bottom plus 45. For example, Y 100 and height 60
				// give a top of 205.
				positionedTopY = centerOfParentNodeFromY + DefaultBoundsTopOffset + parentNodeToBeBasePositionFrom.Bounds.Height / 2;

				switch (inboundConnection.FromConnectionPoint.Edge) {
					case Edge.Left:
						// Connections leaving the left edge put the child 400 to the right of the
						// parent's centre, and those leaving the right edge put it 400 to the
						// left. For example, a centre X of 500 and a child 100 wide give 850 for
						// Left and 50 for Right.
						positionedLeftX = centerOfParentNodeFromX + 400d - childNode.Bounds.Width / 2d;
						break;

					case Edge.Top:
						positionedLeftX = centerOfParentNodeFromX - childNode.Bounds.Width / 2d;
						break;

					case Edge.Right:
						positionedLeftX = centerOfParentNodeFromX - 400d - childNode.Bounds.Width / 2d;
						break;

					// Any other edge leaves X at 0.
					default:
						break;
				}
			} else {
				//Not directly connected, use default
				positionedLeftX = parentNodeToBeBasePositionFrom.Bounds.X + parentNodeToBeBasePositionFrom.Bounds.Width / 2d - childNode.Bounds.Width / 2d;
				positionedTopY = parentNodeToBeBasePositionFrom.Bounds.Location.Y + DefaultBoundsTopOffset; //this is the default distance for new nodes from the top.
			}

			childNode.Bounds = new Rect(
				positionedLeftX,
				positionedTopY,
				childNode.Bounds.Width,
				childNode.Bounds.Height);
		}

		/// <summary>
		/// Gets the inbound connections of a node, reduced to the ones relevant for positioning.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The relevant inbound connections.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<IProcessNodeConnection> GetSortedConnections(IProcessNode node) {
			// Only connections ending at this node are kept, taken in connection-point order. The
			// first entry becomes the reference for positioning.
			List<IProcessNodeConnection> inboundConnections = node.ConnectionPoints
				.SelectMany(connectionPoint => connectionPoint.Connections
					.OfType<IProcessNodeConnection>()
					.Where(connection => connection.ToConnectionPoint.Connectable == node))
				.ToList();

			if (inboundConnections.Count <= 1) {
				return inboundConnections;
			}

			List<IProcessNode> sourceNodes = inboundConnections.Select(connection => connection.FromConnectionPoint.Connectable as IProcessNode).ToList();
			var connectionsToRemove = new List<IProcessNodeConnection>();

			//Drop connections coming from orphaned nodes when non-orphaned ones exist.
			if (sourceNodes.Exists(candidateNode => !candidateNode.IsOrphan)) {
				foreach (IProcessNodeConnection connection in inboundConnections) {
					IProcessNode sourceNode = connection.FromConnectionPoint.Connectable as IProcessNode;
					if (sourceNode != null && sourceNode.IsOrphan) {
						connectionsToRemove.Add(connection);
					}
				}

				foreach (IProcessNodeConnection connection in connectionsToRemove) {
					inboundConnections.Remove(connection);
				}
			}

			// This checks every source captured before the orphan filter, including sources
			// already removed. If any source has fewer than two outbound connections, the
			// filtering stops here.
			if (sourceNodes.Any(candidateNode => candidateNode.OutboundConnections.Count < 2)) {
				return inboundConnections;
			}

			connectionsToRemove.Clear();
			foreach (IProcessNodeConnection connection in inboundConnections) {
				IProcessNode sourceNode = connection.FromConnectionPoint.Connectable as IProcessNode;
				if (sourceNode != null && sourceNode.OutboundConnections.Count < 2) {
					connectionsToRemove.Add(connection);
				}
			}

			foreach (IProcessNodeConnection connection in connectionsToRemove) {
				inboundConnections.Remove(connection);
			}

			// If any remaining connection leaves from a top edge, only top-edge connections are
			// kept.
			if (inboundConnections.All(connectionCandidate => connectionCandidate.FromConnectionPoint.Edge != Edge.Top)) {
				return inboundConnections;
			}

			//Keep only the connections leaving from the top edge.
			connectionsToRemove.Clear();
			foreach (IProcessNodeConnection connection in inboundConnections.Where(connectionCandidate => connectionCandidate.FromConnectionPoint.Edge != Edge.Top)) {
				connectionsToRemove.Add(connection);
			}

			foreach (IProcessNodeConnection connection in connectionsToRemove) {
				inboundConnections.Remove(connection);
			}

			return inboundConnections;
		}

		/// <summary>
		/// Gets the closest ancestor shared by both nodes.
		/// </summary>
		/// <param name="firstNode">The first node.</param>
		/// <param name="secondNode">The second node.</param>
		/// <returns>The common ancestor, if any.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IProcessNode GetAncestorWithLowestCommonOutput(IProcessNode firstNode, IProcessNode secondNode) {
			// The ancestors of the first node are collected, and the one nearest to the second
			// node is searched among them.
			var ancestors = new List<IProcessNode>();
			this.CollectAncestors(firstNode, ancestors);
			return this.FindLowestCommonAncestor(secondNode, ancestors);
		}

		/// <summary>
		/// Gets the closest descendant shared by both nodes.
		/// </summary>
		/// <param name="firstNode">The first node.</param>
		/// <param name="secondNode">The second node.</param>
		/// <returns>The common descendant, if any.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IProcessNode GetDescendantWithHighestCommonInput(IProcessNode firstNode, IProcessNode secondNode) {
			var descendants = new List<IProcessNode>();
			this.CollectDescendants(firstNode, descendants);
			return this.FindHighestCommonDescendant(secondNode, descendants);
		}

		/// <summary>
		/// Adds every node that leads into the node, through its inbound connections.
		/// </summary>
		private void CollectAncestors(IProcessNode node, List<IProcessNode> ancestors) {
			foreach (var parent in node.InboundConnections.Select(connection => connection.FromConnectionPoint?.Connectable).OfType<IProcessNode>()) {
				if (ancestors.Contains(parent)) continue;
				ancestors.Add(parent);
				this.CollectAncestors(parent, ancestors);
			}
		}

		/// <summary>
		/// Adds every node the node leads to, through its outbound connections.
		/// </summary>
		private void CollectDescendants(IProcessNode node, List<IProcessNode> descendants) {
			foreach (var child in node.OutboundConnections.Select(connection => connection.ToConnectionPoint?.Connectable).OfType<IProcessNode>()) {
				if (descendants.Contains(child)) continue;
				descendants.Add(child);
				this.CollectDescendants(child, descendants);
			}
		}

		/// <summary>
		/// Walks up from the node, nearest first, and returns the first node that is in the candidates.
		/// </summary>
		private IProcessNode FindLowestCommonAncestor(IProcessNode node, List<IProcessNode> candidates) {
			return this.FindNearest(node, candidates, current => current.InboundConnections.Select(connection => connection.FromConnectionPoint?.Connectable));
		}

		/// <summary>
		/// Walks down from the node, nearest first, and returns the first node that is in the candidates.
		/// </summary>
		private IProcessNode FindHighestCommonDescendant(IProcessNode node, List<IProcessNode> candidates) {
			return this.FindNearest(node, candidates, current => current.OutboundConnections.Select(connection => connection.ToConnectionPoint?.Connectable));
		}

		private IProcessNode FindNearest(IProcessNode node, List<IProcessNode> candidates, Func<IProcessNode, IEnumerable<object>> next) {
			var visited = new HashSet<IProcessNode>();
			var queue = new Queue<IProcessNode>();
			queue.Enqueue(node);
			while (queue.Count > 0) {
				var current = queue.Dequeue();
				if (!visited.Add(current)) continue;
				if (candidates.Contains(current)) return current;
				foreach (var following in next(current).OfType<IProcessNode>()) queue.Enqueue(following);
			}
			return null;
		}

		/// <summary>
		/// Shifts a branch of nodes away from the edge it is connected to.
		/// </summary>
		/// <param name="nodesToShift">The nodes to shift.</param>
		/// <param name="edge">The edge the branch leaves from.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyNodeShift(NodesToReprocess nodesToShift, Edge edge) {
			// Side branches move 200 sideways away from the edge they leave from, and the end node
			// stays put. Top branches move down 45, and the end node moves with them.
			switch (edge) {
				case Edge.Right:
					nodesToShift.Shift(-200d, 0d, false);
					break;

				case Edge.Top:
					nodesToShift.Shift(0d, 45d, true);
					break;

				case Edge.Left:
					nodesToShift.Shift(200d, 0d, false);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Gets the source nodes of the connections, ordered by the edge they leave from.
		/// </summary>
		/// <param name="connections">The connections.</param>
		/// <param name="edgeOrder">The edge order.</param>
		/// <returns>The ordered source nodes.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IEnumerable<IProcessNode> GetSourceNodesOrderedByEdge(IEnumerable<IDiagramConnection> connections, params Edge[] edgeOrder) {
			// Edges not listed in edgeOrder get index -1 and sort ahead of every listed edge.
			// OrderBy is stable, so ties keep their input order.
			return connections
				.OrderBy(connection => Array.IndexOf(edgeOrder, connection.FromConnectionPoint.Edge))
				.Select(connection => connection.FromConnectionPoint.Connectable as IProcessNode);
		}

		/// <summary>
		/// Gets the target nodes of the connections, ordered by the edge they leave from.
		/// </summary>
		/// <param name="connections">The connections.</param>
		/// <param name="edgeOrder">The edge order.</param>
		/// <returns>The ordered target nodes.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IEnumerable<IProcessNode> GetTargetNodesOrderedByEdge(IEnumerable<IDiagramConnection> connections, params Edge[] edgeOrder) {
			return connections
				.OrderBy(connection => Array.IndexOf(edgeOrder, connection.FromConnectionPoint.Edge))
				.Select(connection => connection.ToConnectionPoint.Connectable as IProcessNode);
		}

		/// <summary>
		/// Lays out the children of a repeat node and resizes the repeat node around them.
		/// </summary>
		/// <param name="repeatNode">The repeat node.</param>
		/// <returns>True if the repeat node was resized; otherwise false.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool RepositionRepeatNodes(RepeatNode repeatNode) {
			// The set is built from the nodes of the pass that is running, so m_nodesToReprocess
			// must already be assigned when this runs.
			var childNodes = new NodesToReprocess(m_nodesToReprocess.Nodes.Where(node => node.Parent == repeatNode).ToList());

			//Nested repeat nodes are laid out first.
			if (childNodes.Nodes.Exists(node => node is RepeatNode)) {
				foreach (IProcessNode childRepeatNode in childNodes.Nodes.Where(node => node is RepeatNode)) {
					this.RepositionRepeatNodes(childRepeatNode as RepeatNode);
				}
			}

			foreach (IProcessNode childNode in childNodes.Nodes) {
				this.LayoutInboundConnectedNodes(childNode, this.GetSortedConnections(childNode));
			}

			// The set is rebuilt because its cached Bounds were computed before the layout above
			// moved the children.
			childNodes = new NodesToReprocess(m_nodesToReprocess.Nodes.Where(node => node.Parent == repeatNode).ToList());
			foreach (IProcessNode childNode in childNodes.Nodes) {
				this.ResolveNodeCollisions(childNode);
				this.CheckForOverlappingNodes(childNode);
			}

			double width = childNodes.Bounds.Width + 150d;
			double height = childNodes.Bounds.Height + 150d;
			// Falls back to the default container size when there are no children or the measured
			// area collapses to under one unit on either side. Rect.Empty has negative infinity
			// for width and height, so an empty set also lands here.
			if (height < 1d || width < 1d || childNodes.Nodes.IsNullOrEmpty()) {
				height = NodeSizes.DefaultContainerHeight;
				width = NodeSizes.DefaultContainerWidth;
			}

			// This compares the child area with the target size, not with the current size of the
			// repeat node. With the 150 padding the two differ whenever children exist, so the
			// method reports a resize on nearly every call.
			if (Math.Abs(childNodes.Bounds.Width - width) < 0.1 && Math.Abs(childNodes.Bounds.Height - height) < 0.1) {
				return false;
			}

			// The repeat node grows or shrinks equally on both sides around its old centre, and
			// its top edge stays fixed. For example, X 100 and width 300 changed to width 500
			// gives X 0.
			repeatNode.Bounds = new Rect(
				repeatNode.Bounds.X - (width - repeatNode.Bounds.Width) / 2d,
				repeatNode.Bounds.Y,
				width,
				height);

			// Moves the children so their combined top-left sits 75 units in from the container,
			// which is half of the 150 padding. For example, children starting at (20, 40) are
			// shifted by (55, 35).
			double offsetX = 75d - childNodes.Bounds.TopLeft.X;
			double offsetY = 75d - childNodes.Bounds.TopLeft.Y;
			childNodes.Shift(offsetX, offsetY, true);
			return true;
		}

		/// <summary>
		/// Determines whether node intersects another node.
		/// </summary>
		/// <param name="nodeToOffset">The node to offset by intersection.</param>
		/// <param name="intersectingNode">The intersecting node, if any.</param>
		/// <returns>
		/// True if node1 intersects with node2; otherwise false.
		/// </returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool DetectIntersectingNodes(IProcessNode nodeToOffset, out IProcessNode intersectingNode) {
			// Pairs in a parent-child relation are skipped, because a child always lies inside its
			// container.
			foreach (IProcessNode checkIntersectNode in m_nodes.Where(otherNode => otherNode != nodeToOffset).Where(otherNode => otherNode.Parent != nodeToOffset && nodeToOffset.Parent != otherNode)) {
				Rect sourceBounds = nodeToOffset.Bounds;
				Rect checkBounds = checkIntersectNode.Bounds;

				IDiagramPositionable sourceParent = nodeToOffset.Parent;
				if (sourceParent != null) {
					// Child bounds are relative to their parent. They are turned into diagram
					// coordinates by adding the parent's top-left, one level deep.
					sourceBounds = new Rect(new Point(sourceParent.Bounds.TopLeft.X + nodeToOffset.Bounds.TopLeft.X, sourceParent.Bounds.TopLeft.Y + nodeToOffset.Bounds.TopLeft.Y), nodeToOffset.Bounds.Size);
				}

				IDiagramPositionable checkParent = checkIntersectNode.Parent;
				if (checkParent != null) {
					checkBounds = new Rect(new Point(checkParent.Bounds.TopLeft.X + checkIntersectNode.Bounds.TopLeft.X, checkParent.Bounds.TopLeft.Y + checkIntersectNode.Bounds.TopLeft.Y), checkIntersectNode.Bounds.Size);
				}

				//Scaled down rect - using a smaller rectangle (padded) deals with cases where nodes are adjacent to each other, and would otherwise appear to be claiming overlap.
				var sourceNodeTopRightRect = new Rect(new Point(sourceBounds.Left + 40d, sourceBounds.Top + 40d), new Point(sourceBounds.Right - 40d, sourceBounds.Bottom - 40d));
				var checkNodeTopRightRect = new Rect(new Point(checkBounds.Left + 40d, checkBounds.Top + 40d), new Point(checkBounds.Right - 40d, checkBounds.Bottom - 40d));

				//In the case of no batched children, this is where we check to see if the node falls directly into the line of another node - the entire rect of node1 is set within the corners of node2.
				if (nodeToOffset.IsOrphan ^ checkIntersectNode.IsOrphan) {
					if (sourceBounds.Contains(checkNodeTopRightRect.TopLeft) && sourceBounds.Contains(checkNodeTopRightRect.BottomRight)
						|| checkBounds.Contains(sourceNodeTopRightRect.TopLeft) && checkBounds.Contains(sourceNodeTopRightRect.BottomRight)) {
						intersectingNode = checkIntersectNode;
						return true;
					}

					continue;
				}

				// Between two orphans or two non-orphans, any touch or overlap of the full bounds
				// counts.
				if (!checkBounds.IntersectsWith(sourceBounds)) {
					continue;
				}

				intersectingNode = checkIntersectNode;
				return true;
			}

			intersectingNode = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdjustNodesToEliminateOverlap() {
			foreach (IProcessNode node in m_nodes) {
				this.ResolveNodeCollisions(node);
				// Connectors are re-routed after each node's overlap fix, so the connector check
				// below tests the new paths.
				this.AdjustConnections();
				this.CheckForOverlappingNodes(node);
			}
		}

		/// <summary>
		/// Checks the node for colliding nodes. If a conflict exists, we need to handle it.
		/// </summary>
		/// <param name="nodeToCheckForCollision">The node to check for collision.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResolveNodeCollisions(IProcessNode nodeToCheckForCollision) {
			const int MaximumNumberOfOverlapRepairIterations = 5;
			int remainingNumberofOverlapRepairIterations = MaximumNumberOfOverlapRepairIterations;

			//Cache the current state of the sizes of nodes before positioning attempt.
			var nodeSizes = new List<Rect>();
			// The snapshot is taken in m_nodes order. The revert below depends on that order and
			// on the list staying unchanged.
			foreach (IProcessNode overlappableNode in this.m_nodes) {
				nodeSizes.Add(new Rect(overlappableNode.Bounds.TopLeft, overlappableNode.Bounds.BottomRight));
			}

			// There are at most 5 repair attempts. Each attempt can move whole branches and not
			// just this node.
			while (remainingNumberofOverlapRepairIterations > 0 && this.DetectIntersectingNodes(nodeToCheckForCollision, out IProcessNode possibleIntersectingNode)) {
				this.AdjustNodeLocationToEliminateOverlap(nodeToCheckForCollision, possibleIntersectingNode);
				remainingNumberofOverlapRepairIterations--;
			}

			//Nested nodes must be drawn above their parent.
			if (nodeToCheckForCollision is INestableNode nodeToCheckForCollisionAsNestable && nodeToCheckForCollisionAsNestable.Parent != null && nodeToCheckForCollisionAsNestable.ZOrder <= ((IDiagramZOrderable)nodeToCheckForCollisionAsNestable.Parent).ZOrder) {
				//Sometimes (for some reason), the repeat node needs a child to have the greatest ZOrder among all of its siblings, so to fix this, just add an index
				nodeToCheckForCollisionAsNestable.ZOrder = ((IDiagramZOrderable)nodeToCheckForCollisionAsNestable.Parent).ZOrder + 1;
			}

			// If the overlap remains, every node goes back to the snapshot. The siblings at or
			// below this node are then pushed down by the node's height plus 45.
			if (this.DetectIntersectingNodes(nodeToCheckForCollision, out IProcessNode _)) {
				//All else fails, revert (did not find a suitable loction).
				int localNodeSizeListIndexPosition = 0;
				foreach (IProcessNode node in this.m_nodes) {
					node.Bounds = nodeSizes[localNodeSizeListIndexPosition];
					localNodeSizeListIndexPosition++;
				}

				//Move the nodes at or below the node down by the height of the node.
				foreach (IProcessNode node in this.m_nodes.Where(node => node.Bounds.Top >= nodeToCheckForCollision.Bounds.Top && node != nodeToCheckForCollision && node.Parent == nodeToCheckForCollision.Parent)) {
					node.Bounds = new Rect(new Point(node.Bounds.TopLeft.X, node.Bounds.TopLeft.Y + nodeToCheckForCollision.Bounds.Height + 45d), new Point(node.Bounds.BottomRight.X, node.Bounds.BottomRight.Y + nodeToCheckForCollision.Bounds.Height + 45d));
				}
			}
		}

		/// <summary>
		/// Adjusts the node location to eliminate overlap.
		/// </summary>
		/// <param name="node1">The node1.</param>
		/// <param name="node2">The node2.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdjustNodeLocationToEliminateOverlap(IProcessNode node1, IProcessNode node2) {
			IProcessNode lowestCommonAncestorNode = this.GetAncestorWithLowestCommonOutput(node1, node2);
			IProcessNode highestCommonDescendantNode = this.GetDescendantWithHighestCommonInput(node1, node2);

			// Without a shared ancestor there are no branches to separate, so nothing moves.
			if (lowestCommonAncestorNode == null) {
				return;
			}

			NodesToReprocess firstBranch = null;
			NodesToReprocess secondBranch = null;
			// Without a common descendant, each branch is the walk from the ancestor to the node
			// it contains. The loop below may replace these.
			if (highestCommonDescendantNode == null) {
				firstBranch = new NodesToReprocess(lowestCommonAncestorNode, node1);
				secondBranch = new NodesToReprocess(lowestCommonAncestorNode, node2);
			}

			// The else-if means a branch holding both nodes is only ever taken as the first
			// branch.
			foreach (NodesToReprocess branch in lowestCommonAncestorNode.OutboundConnectedNodes
				.OfType<IProcessNode>()
				.Select(outboundNode => new NodesToReprocess(outboundNode, highestCommonDescendantNode))) {
				if (branch.Nodes.Contains(node1)) {
					firstBranch = branch;
				} else if (branch.Nodes.Contains(node2)) {
					secondBranch = branch;
				}
			}

			this.ShiftBranchesToEliminateOverlap(firstBranch, secondBranch, lowestCommonAncestorNode);
		}

		/// <summary>
		/// Shifts one of two overlapping branches that leave the same node.
		/// </summary>
		/// <param name="firstBranch">The first branch.</param>
		/// <param name="secondBranch">The second branch.</param>
		/// <param name="commonAncestorNode">The node both branches leave from.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShiftBranchesToEliminateOverlap(NodesToReprocess firstBranch, NodesToReprocess secondBranch, IProcessNode commonAncestorNode) {
			IDiagramConnection outboundEdgeToChange = null;
			if (firstBranch != null) {
				outboundEdgeToChange = commonAncestorNode.OutboundConnections.FirstOrDefault(connection => connection.ToConnectionPoint.Connectable == firstBranch.RootNode);
			}

			IDiagramConnection secondOutboundEdgeToChange = null;
			if (secondBranch != null) {
				secondOutboundEdgeToChange = commonAncestorNode.OutboundConnections.FirstOrDefault(connection => connection.ToConnectionPoint.Connectable == secondBranch.RootNode);
			}

			if (outboundEdgeToChange != null && secondOutboundEdgeToChange != null) {
				if (outboundEdgeToChange.FromConnectionPoint.Edge != Edge.Top
					&& secondOutboundEdgeToChange.FromConnectionPoint.Edge != Edge.Top) {
					// Only the wider branch is shifted, and on a tie the second one is. The two
					// tests cannot both pass, because the first branch is not moved before the
					// second test.
					if (firstBranch.Bounds.Width > secondBranch.Bounds.Width) {
						this.ApplyNodeShift(firstBranch, outboundEdgeToChange.FromConnectionPoint.Edge);
					}

					if (firstBranch.Bounds.Width <= secondBranch.Bounds.Width) {
						this.ApplyNodeShift(secondBranch, secondOutboundEdgeToChange.FromConnectionPoint.Edge);
					}
				} else if (outboundEdgeToChange.FromConnectionPoint.Edge == Edge.Top) {
					this.ApplyNodeShift(secondBranch, secondOutboundEdgeToChange.FromConnectionPoint.Edge);
				} else if (secondOutboundEdgeToChange.FromConnectionPoint.Edge == Edge.Top) {
					this.ApplyNodeShift(firstBranch, outboundEdgeToChange.FromConnectionPoint.Edge);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckForOverlappingNodes(IProcessNode nodeToCheckForOverlap) {
			const int MaximumNumberOfConnectionOverlapRepairIterations = 5;

			// Orphan nodes are never nudged off connectors.
			if (nodeToCheckForOverlap.IsOrphan) {
				return;
			}

			int remainingNumberOfConnectionOverlapRepairIterations = MaximumNumberOfConnectionOverlapRepairIterations;
			IDiagramConnection connectionIntersectingNode;
			Rect intersectedConnectionNodeBounds;

			//Cache the current state of the sizes of nodes before positioning attempt.
			var nodeSizes = new List<Rect>();
			foreach (IProcessNode node in this.m_nodes) {
				nodeSizes.Add(new Rect(node.Bounds.TopLeft, node.Bounds.BottomRight));
			}

			//Go through and adjust iteratively.
			while (remainingNumberOfConnectionOverlapRepairIterations > 0 && this.FindIntersectedConnection(nodeToCheckForOverlap, out connectionIntersectingNode, out intersectedConnectionNodeBounds)) {
				this.AttemptToNudgeNodeToResolveOverlap(nodeToCheckForOverlap, connectionIntersectingNode, intersectedConnectionNodeBounds);
				remainingNumberOfConnectionOverlapRepairIterations--;
			}

			// If no nudge clears the connector, the nodes are reverted. This node is then laid out
			// again under its inputs, and the siblings below it are pushed down by its height plus
			// 45.
			if (this.FindIntersectedConnection(nodeToCheckForOverlap, out connectionIntersectingNode, out intersectedConnectionNodeBounds)) {
				int localNodeSizesListIndexPosition = 0;
				foreach (IProcessNode node in this.m_nodes) {
					node.Bounds = nodeSizes[localNodeSizesListIndexPosition];
					localNodeSizesListIndexPosition++;
				}

				this.LayoutInboundConnectedNodes(nodeToCheckForOverlap, this.GetSortedConnections(nodeToCheckForOverlap));

				//Adjusts the Y axis offset of all other nodes that reside "downstream" of the node that was adjusted vertically (offset by the same amount).
				foreach (IProcessNode node in this.m_nodes.Where(node => node.Bounds.Top >= nodeToCheckForOverlap.Bounds.Top && node != nodeToCheckForOverlap && node.Parent == nodeToCheckForOverlap.Parent)) {
					node.Bounds = new Rect(new Point(node.Bounds.TopLeft.X, node.Bounds.TopLeft.Y + nodeToCheckForOverlap.Bounds.Height + 45d), new Point(node.Bounds.BottomRight.X, node.Bounds.BottomRight.Y + nodeToCheckForOverlap.Bounds.Height + 45d));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool FindIntersectedConnection(IProcessNode nodeToBeChecked, out IDiagramConnection intersectedConnection, out Rect intersectedConnectionRect) {
			//Iterate through all connections;
			//See if any of them intersect this nodeToBeChecked bounds;
			foreach (IDiagramConnection possibleConnection in this.m_connections
				.Where(possibleConnection => possibleConnection.FromConnectionPoint.Connectable != nodeToBeChecked && possibleConnection.ToConnectionPoint.Connectable != nodeToBeChecked)) {
				// Connections that start inside this node's own container are ignored, and so are
				// connections from orphans. Connections from non-nestable sources are always
				// checked.
				if (!(possibleConnection.FromConnectionPoint.Connectable is INestableNode fromConnectionConnectable) || (fromConnectionConnectable.Parent != nodeToBeChecked && !(fromConnectionConnectable.IsOrphan))) {
					Rect sourceBounds = nodeToBeChecked.Bounds;

					IDiagramPositionable sourceParent = nodeToBeChecked.Parent;
					if (sourceParent != null) {
						sourceBounds = new Rect(new Point(sourceParent.Bounds.TopLeft.X + nodeToBeChecked.Bounds.TopLeft.X, sourceParent.Bounds.TopLeft.Y + nodeToBeChecked.Bounds.TopLeft.Y), nodeToBeChecked.Bounds.Size);
					}

					foreach (DiagramConnectionSegment segment in possibleConnection.Segments) {
						// Each segment is tested as the bounding box of its two end points. A
						// horizontal or vertical segment gives a zero-width or zero-height rect.
						var intersectionSegmentAreaRect = new Rect(new Point(segment.StartPoint.X, segment.StartPoint.Y), new Point(segment.EndPoint.X, segment.EndPoint.Y));
						if (!intersectionSegmentAreaRect.IntersectsWith(sourceBounds)) {
							continue;
						}

						intersectedConnection = possibleConnection;
						intersectedConnectionRect = intersectionSegmentAreaRect;
						return true;
					}
				}
			}

			intersectedConnection = null;
			intersectedConnectionRect = Rect.Empty;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AttemptToNudgeNodeToResolveOverlap(IProcessNode nodeToBeNudged, IDiagramConnection connectionToResolveOverlap, Rect intersectedConnectionRect) {
			ProcessNodeBase connectionSourceNode = connectionToResolveOverlap.FromConnectionPoint.Connectable as ProcessNodeBase;
			IProcessNode lowestCommonAncestor = this.GetAncestorWithLowestCommonOutput(nodeToBeNudged, connectionSourceNode);
			IProcessNode highestCommonDescendant = this.GetDescendantWithHighestCommonInput(nodeToBeNudged, connectionSourceNode);

			if (lowestCommonAncestor == null) {
				return;
			}

			NodesToReprocess branchToShift = null;
			if (highestCommonDescendant == null) {
				branchToShift = new NodesToReprocess(lowestCommonAncestor, nodeToBeNudged);
			}

			IEnumerable<NodesToReprocess> branches = lowestCommonAncestor.OutboundConnections
				.Select(outboundConnection => new NodesToReprocess((IProcessNode)outboundConnection.ToConnectionPoint.Connectable, highestCommonDescendant, outboundConnection));

			IDiagramConnection branchConnection = null;
			foreach (NodesToReprocess branch in branches) {
				if (branch.Nodes.Contains(nodeToBeNudged)) {
					branchToShift = branch;
					// The branch is shifted along the edge of the ancestor's connection that leads
					// into it.
					branchConnection = lowestCommonAncestor.OutboundConnections.FirstOrDefault(originationConnection => branchToShift != null && originationConnection.ToConnectionPoint.Connectable == branchToShift.RootNode);
					if (branchConnection != null) {
						break;
					}
				}
			}

			if (branchConnection != null) {
				//The nodes at both ends of the intersecting connection stay where they are.
				if (branchToShift.Nodes.Contains<IDiagramConnectable>(connectionToResolveOverlap.FromConnectionPoint.Connectable)) {
					branchToShift.Nodes.Remove(connectionToResolveOverlap.FromConnectionPoint.Connectable as IProcessNode);
				}

				if (branchToShift.Nodes.Contains<IDiagramConnectable>(connectionToResolveOverlap.ToConnectionPoint.Connectable)) {
					branchToShift.Nodes.Remove(connectionToResolveOverlap.ToConnectionPoint.Connectable as IProcessNode);
				}

				this.ApplyNodeShift(branchToShift, branchConnection.FromConnectionPoint.Edge);
			}
		}

		#endregion

		/// <summary>
		/// A set of nodes that are laid out together, such as a branch between two nodes.
		/// </summary>
		private partial class NodesToReprocess {
			#region Fields

			private readonly List<IDiagramConnection> m_connections;
			private readonly IProcessNode m_rootNode;
			private readonly IProcessNode m_endNode;
			private readonly List<IProcessNode> m_nodes;
			private Rect? m_bounds;

			#endregion

			#region Construction and Destruction

			/// <summary>
			/// Initializes a new instance of the <see cref="NodesToReprocess"/> class with the nodes from a start node up to an end node.
			/// </summary>
			/// <param name="rootNode">The node to start from.</param>
			/// <param name="endNode">The node to stop at.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public NodesToReprocess(IProcessNode rootNode, IProcessNode endNode) {
				m_rootNode = rootNode;
				m_endNode = endNode;
				m_nodes = new List<IProcessNode>();
				m_connections = new List<IDiagramConnection>();
				this.CollectNodes(rootNode);
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="NodesToReprocess"/> class with the nodes from a start node up to an end node.
			/// </summary>
			/// <param name="rootNode">The node to start from.</param>
			/// <param name="endNode">The node to stop at.</param>
			/// <param name="connection">The connection leading into the start node.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public NodesToReprocess(IProcessNode rootNode, IProcessNode endNode, IDiagramConnection connection) {
				m_rootNode = rootNode;
				m_endNode = endNode;
				m_nodes = new List<IProcessNode>();
				m_connections = new List<IDiagramConnection> { connection };
				this.CollectNodes(rootNode);
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="NodesToReprocess"/> class with the given nodes.
			/// </summary>
			/// <param name="nodes">The nodes.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public NodesToReprocess(List<IProcessNode> nodes) {
				// Sets built from a plain list take as root the first node with no inbound
				// connections, or null if there is none. Their end node is always null.
				m_rootNode = nodes.Find(node => node.InboundConnections.Count == 0);
				m_nodes = nodes;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the node the set starts from.
			/// </summary>
			public IProcessNode RootNode {
				[MethodImpl(MethodImplOptions.NoInlining)]
				get {
					return m_rootNode;
				}
			}

			/// <summary>
			/// Gets the nodes.
			/// </summary>
			public List<IProcessNode> Nodes {
				[MethodImpl(MethodImplOptions.NoInlining)]
				get {
					return m_nodes;
				}
			}

			/// <summary>
			/// Gets the area covered by the nodes.
			/// </summary>
			public Rect Bounds {
				[MethodImpl(MethodImplOptions.NoInlining)]
				get {
					// The bounds are cached until Shift clears them. Moving the nodes any other
					// way leaves the cached value stale.
					if (!m_bounds.HasValue && m_nodes != null && m_nodes.IsNotEmpty()) {
						var topLeft = new Point(m_nodes.Min(node => node.Bounds.Left), m_nodes.Min(node => node.Bounds.Top));
						var bottomRight = new Point(m_nodes.Max(node => node.Bounds.Right), m_nodes.Max(node => node.Bounds.Bottom));
						m_bounds = new Rect(topLeft, bottomRight);
					}

					if (m_bounds.HasValue) {
						return m_bounds.Value;
					}

					return Rect.Empty;
				}
			}

			#endregion

			#region Methods and Private Methods

			/// <summary>
			/// Adds the node and, along its outbound connections, the nodes after it up to the end node.
			/// </summary>
			private void CollectNodes(IProcessNode node) {
				if (node == null || m_nodes.Contains(node)) return;
				m_nodes.Add(node);
				if (node == m_endNode) return;
				foreach (IDiagramConnection connection in node.OutboundConnections) {
					m_connections.Add(connection);
					this.CollectNodes(connection.ToConnectionPoint?.Connectable as IProcessNode);
				}
			}

			/// <summary>
			/// Moves the nodes by the given offset.
			/// </summary>
			/// <param name="offsetX">The horizontal offset.</param>
			/// <param name="offsetY">The vertical offset.</param>
			/// <param name="includeEndNode">Whether the end node is moved as well.</param>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Shift(double offsetX, double offsetY, bool includeEndNode) {
				IEnumerable<IProcessNode> nodesToShift;
				if (!includeEndNode) {
					// Nodes are compared with the end node by reference. A null end node excludes
					// nothing.
					nodesToShift = m_nodes.Where(this.IsNotEndNode);
				} else {
					nodesToShift = m_nodes;
				}

				foreach (IProcessNode node in nodesToShift) {
					double newX = node.Bounds.Location.X + offsetX;
					double newY = node.Bounds.Location.Y + offsetY;
					node.Bounds = new Rect(newX, newY, node.Bounds.Width, node.Bounds.Height);
				}

				this.InvalidateBounds();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void InvalidateBounds() {
				m_bounds = null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private bool IsNotEndNode(IProcessNode node) {
				return node != m_endNode;
			}

			#endregion
		}
	}
}
