/*
 * Walks a process diagram from its start node along outbound connections and records each route as
 * a path. CollectPaths checks the model and falls back to the diagram's start node when none is
 * given. It then calls EnumerateNodes recursively; each step passes the node reached and a source
 * that pairs the previous node with the connection used. HandleNode adds nodes to a shared
 * ProcessNodePathTree and opens a nested sub-tree whenever the previous node has more than one
 * outbound connection, so each branch of a split gets its own tree. The finished tree becomes a
 * ProcessNodePathCollection, and any failure is logged with the diagram's process definition and
 * rethrown.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming.Foundation;


namespace MiriRa.Process
{
	public class ProcessDiagramPathCollector
	{
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public ProcessNodePathCollection CollectPaths( IProcessDiagramModel diagramModel, IProcessNode startNode )
		{
			try
			{
				Guard.NullArgument( diagramModel );
				Guard.NullArgument( diagramModel.Nodes );

				if ( startNode == null )
					startNode = (IProcessNode)diagramModel.RetrieveStartNode();

				if ( startNode == null )
					throw new InvalidDiagramException( "Diagram must contain a start node." );

				var tree = new ProcessNodePathTree();
				EnumerateNodes( startNode, null, tree );
				return new ProcessNodePathCollection( tree.CreatePaths().ToList() );
			}
			catch ( Exception e )
			{
				var definition = ExceptionLogger.Try( () => diagramModel.DiagramContext.ProcessDefinition );
				ExceptionLogger.LogException( e, "walking diagram model for [{0}]", definition );
				throw;
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private static ProcessNodePathTree HandleNode( IProcessNode node, ProcessPathNodeSource source, ProcessNodePathTree tree )
		{
			var currentTree = tree;
			// we create a sub-tree as soon as we see a node with multiple outputs
			if ( source != null && source.Node != null && source.Node.OutboundConnectedNodes.Count > 1 )
			{
				var subTree = new ProcessNodePathTree();
				subTree.AddNode( node, source );
				currentTree.AddSubTree( subTree );
				currentTree = subTree;
			}
			else
				currentTree.AddNode( node, source );

			return currentTree;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private void EnumerateNodes( IProcessNode node, ProcessPathNodeSource source, ProcessNodePathTree tree )
		{
			// A node with no outbound connections ends a path, so it is added to the tree and the
			// recursion stops here.
			if ( node.OutboundConnections.Count == 0 )
			{
				HandleNode( node, source, tree );
				return;
			}

			foreach ( var connectionPoint in node.ConnectionPoints )
			{
				// Only connections that start at this node are followed, so inbound connections
				// sharing the connection point are skipped.
				foreach ( var connection in connectionPoint.Connections.Where( connection => connection.FromConnectionPoint.Connectable == node ) )
				{
					var nextConnectionPoint = connection.ToConnectionPoint;
					if ( nextConnectionPoint != null )
					{
						if ( ( nextConnectionPoint.Connectable as IProcessNode ) is IProcessNode nextNode )
						{
							// HandleNode runs once per followed connection, so a node with two
							// exits is added once ahead of each branch.
							var currentTree = HandleNode( node, source, tree );
							var nextSource = new ProcessPathNodeSource( node, connection );
							EnumerateNodes( nextNode, nextSource, currentTree );
						}
					}
				}
			}
		}
	}
}
