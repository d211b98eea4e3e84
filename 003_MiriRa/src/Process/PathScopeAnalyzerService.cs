/*
 * Works out, for every path from a start node through a process diagram, which nested scope each
 * node on that path belongs to. It first finds all paths, then maps each scoped node to the node
 * where its branches rejoin. Finally it walks each path, opening an inner scope at every scoped
 * node and closing scopes again when the walk reaches the recorded rejoin node. Results for all
 * paths go into one PathScopeRegistry chained to the caller's parent scope.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public partial class PathScopeAnalyzerService : IPathScopeAnalyzerService
    {
        private readonly IPathFinderService pathFinderService;

        public PathScopeAnalyzerService(IPathFinderService pathFinderService)
        {
            this.pathFinderService = pathFinderService;
        }

        public PathScopeRegistry DetermineScope(IProcessNode startNode, IProcessDiagramModel diagramModel, ParentScopeChain parentScope, out ProcessNodePathCollection processNodePathCollection)
        {
            try
            {
                processNodePathCollection = this.pathFinderService.Process(diagramModel, startNode);
                // Built once before the per-path walk, so every path looks up rejoin nodes in the
                // same shared map.
                var pathSectionDivergingNodes = this.CollectPathSectionDivergingNodes(processNodePathCollection, diagramModel);
                var pathRegistry = new PathScopeRegistry(parentScope);
                // The out parameter is copied to a local because a lambda may not capture an out
                // parameter.
                var nodePathCollection = processNodePathCollection;

                nodePathCollection
                    .Paths
                    .ForEachParallel(
                        currentNodePath =>
                            this.AnalyzeScopeForPath(
                                currentNodePath,
                                nodePathCollection,
                                pathRegistry,
                                pathSectionDivergingNodes));

                return pathRegistry;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, $"determining scope");

                // A bare throw keeps the original stack trace after the context has been logged.
                throw;
            }
        }

        private static bool ExceptionSurfacesWithinScopedSubsectionShared(IProcessNode divergingNode, List<ProcessNodePath> processNodePaths)
        {
            var exceptionNodeScopeNodes = new HashSet<IProcessNode>();
            var exceptionNodeScopeConnections = new HashSet<IDiagramConnection>();

            processNodePaths.ForEach(
                processNodePath =>
                {
                    exceptionNodeScopeConnections.AddRange(processNodePath.Connections);

                    if (processNodePath.Nodes.IsNotEmpty())
                    {
                        var exceptionNodeScopedChildren = processNodePath.Nodes.TakeWhile(node => node != divergingNode).Where(node => node is IScopedProcessNode && !(node is StartNode));

                        exceptionNodeScopeNodes.AddRange(exceptionNodeScopedChildren);
                    } 
                });

            // We need to check whether any of the scoped nodes are reachable by connections
            // beyond those discovered in connection tracing. If we can access a node via any
            // other means, parts of the path that were not detected are being used.
            if (exceptionNodeScopeNodes.IsNotEmpty())
            {
                var reachableConnections = new HashSet<IDiagramConnection>();

                reachableConnections.AddRange(exceptionNodeScopeNodes.SelectMany(processNode => processNode.OutboundConnections));

                return !reachableConnections.IsSubsetOf(exceptionNodeScopeConnections);
            }

            return false;
        }

        /// <summary>
        /// Intersects the first path's node set with each later path, leaving the nodes that all
        /// paths share. The list must hold at least one path, because First throws on an empty
        /// list.
        /// </summary>
        private static IList<IProcessNode> GetPathScopedSection(List<ProcessNodePath> processNodePaths)
        {
            Guard.NullArgument(processNodePaths, nameof(processNodePaths));

            var worker = new HashSet<IProcessNode>(processNodePaths.First().Nodes);

            foreach (var processNodePath in processNodePaths.Skip(1))
            {
                worker.IntersectWith(processNodePath.Nodes);
            }

            return worker.ToList();
        }

        /// <summary>
        /// Returns the node where the branches of the scoped node join again: the first node after
        /// it that every given path holds. Null when its branches never rejoin.
        /// </summary>
        private static IProcessNode GetPathScopedSection(IProcessNode scopedNode, List<ProcessNodePath> processNodePaths)
        {
            var sharedNodes = GetPathScopedSection(processNodePaths);

            // Scanning only the first path is enough, since a shared node lies on every path. The
            // scan starts just after the scoped node. A shared node with a single inbound
            // connection is passed over.
            return processNodePaths.First().Nodes.SkipWhile(node => node != scopedNode).Skip(1).FirstOrDefault(node => sharedNodes.Contains(node) && IsDivergingNode(node));
        }

        private static bool IsScopedNode(IProcessNode processNode) => 
            processNode is IScopedProcessNode && !(processNode is StartNode);

        private static bool IsDivergingNode(IProcessNode processNode) =>
            processNode.InboundConnections.Count > 1;

        /// <summary>
        /// Walks one path while tracking the current scope and the node that will close it.
        /// Example: in path S, A, B, C, J, A and B are scoped and both rejoin at J. At A the scope
        /// becomes A's with J as closer, and at B it becomes B's, again with J. At J the loop steps
        /// out to A's scope, finds that A also closes at J, steps out to the root and stops, so J
        /// is registered in the root scope.
        /// </summary>
        private void AnalyzeScopeForPath(ProcessNodePath currentNodePath, ProcessNodePathCollection processNodePathCollection, PathScopeRegistry pathRegistry, ConcurrentDictionary<IProcessNode, IProcessNode> divergingNodes)
        {
            var currentScope = new Scope(processNodePathCollection);
            IProcessNode previousGloballyDivergingNode = null;

            foreach (var pathNode in currentNodePath.Nodes)
            {
                // A loop rather than an if, because several nested scopes can close at the same
                // node. Reaching the root scope, which has no point of origin, ends the unwinding.
                while (pathNode == previousGloballyDivergingNode)
                {
                    currentScope = currentScope.OuterScope;

                    if (currentScope.PathSection.PointOfOrigin != null)
                    {
                        divergingNodes.TryGetValue(currentScope.PathSection.PointOfOrigin, out previousGloballyDivergingNode);
                    }
                    else
                    {
                        previousGloballyDivergingNode = null;
                    }
                }

                // Registering after closing scopes and before opening one puts a rejoin node in
                // the outer scope and a scoped node in the scope enclosing it.
                pathRegistry.RegisterScope(currentNodePath, pathNode, currentScope);

                // If the current node is a 'scoped process node', this means there may be
                // branches emanating from it, as well as additional scopes introduced by one
                // or more of its branches. While we process the whole path, we need to treat
                // this particular node as a new path that starts at the scoped process node
                // and treat this section separately.
                if (IsScopedNode(pathNode))
                {
                    currentScope = currentScope.CreateInnerScope(pathNode, currentNodePath);
                    // Overwriting the closer is fine, because the outer scope's closer is looked
                    // up again from its point of origin when this scope is left. A missing entry
                    // or a null rejoin yields null, so the scope stays open to the path's end.
                    divergingNodes.TryGetValue(pathNode, out previousGloballyDivergingNode);
                }
            }
        }

        /// <summary>
        /// Maps each scoped node that lies on at least one path to its rejoin node, which may be
        /// null; nodes on no path get no entry. Each node is visited once, so TryAdd meets no
        /// duplicate keys. The dictionary is concurrent because the callbacks may run in parallel.
        /// </summary>
        private ConcurrentDictionary<IProcessNode, IProcessNode> CollectPathSectionDivergingNodes(ProcessNodePathCollection processNodePathCollection, IProcessDiagramModel diagramModel)
        {
            var exceptionNodes = new ConcurrentDictionary<IProcessNode, IProcessNode>();

            diagramModel.Nodes
                .Cast<IProcessNode>()
                .Where(IsScopedNode)
                .ForEachParallel(
                    divergingNode =>
                    {
                        var exceptionPaths = processNodePathCollection.ContainingPaths(divergingNode);

                        if (exceptionPaths.IsNotEmpty())
                        {
                            var exceptionNode = GetPathScopedSection(divergingNode, exceptionPaths);

                            exceptionNodes.TryAdd(divergingNode, exceptionNode);
                        }
                    });

            return exceptionNodes;
        }
    }
}
