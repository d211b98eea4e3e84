using System;
using System.Collections.Concurrent;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    /// <summary>
    /// The scope registry
    /// </summary>
    public class PathScopeRegistry
    {
        /// <summary>
        /// Gets the parent (base) scope for all scopes in the registry
        /// </summary>
        public ParentScopeChain ParentScope { get; private set; }

        /// <summary>
        /// registry holds the first scope seen for each node. pathRegistry holds scopes for a node
        /// on a specific path, and only when they differ from that first scope.
        /// </summary>
        private readonly ConcurrentDictionary<IProcessNode, Scope> registry;
        private readonly ConcurrentDictionary<Tuple<IProcessNode, ProcessNodePath>, Scope> pathRegistry;

        /// <summary>
        /// Initializes a new instance of <see cref="PathScopeRegistry"/> class.
        /// </summary>
        /// <param name="parentScope">The parent (base) scope for all scopes in the registry</param>
        public PathScopeRegistry(ParentScopeChain parentScope)
        {
            ParentScope = parentScope;
            pathRegistry = new ConcurrentDictionary<Tuple<IProcessNode, ProcessNodePath>, Scope>();
            registry = new ConcurrentDictionary<IProcessNode, Scope>();
        }

        /// <summary>
        /// Registers the scope for the given node
        /// </summary>
        /// <param name="currentNodePath">The path from the start node to the process node</param>
        /// <param name="processNode">The process node to register</param>
        /// <param name="scope">The scope to register for the provided node</param>
        public void RegisterScope(ProcessNodePath currentNodePath, IProcessNode processNode, Scope scope)
        {
            try
            {
                // This is a fast path without the lock: re-registering an equal scope is a no-op.
                if (registry.TryGetValue(processNode, out var registeredScope) && registeredScope.Equals(scope))
                {
                    return;
                }

                // Locks on the node itself, so registrations for the same node are serialized
                // while different nodes proceed in parallel.
                lock (processNode)
                {
                    // Checked again under the lock because another thread may have registered the
                    // node after the fast-path check.
                    if (registry.TryGetValue(processNode, out var retrievedScope))
                    {
                        if (!retrievedScope.Equals(scope))
                        {
                            pathRegistry[Tuple.Create(processNode, currentNodePath)] = scope;
                        }
                    }
                    else
                    {
                        // If a second path generates an equivalent scope then leave the scratch path scope in place to avoid path invalidation issues in the diagnostic process.
                        registry[processNode] = scope;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering scope for the node [{0}]", processNode);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the scope for the given node
        /// </summary>
        /// <param name="processNode">The node to retrieve the scope for</param>
        /// <param name="path">The path from the start node to the process node</param>
        /// <returns>The scope registered for the node and path, or for the node alone; otherwise null.</returns>
        public Scope RetrieveScope(IProcessNode processNode, ProcessNodePath path)
        {
            try
            {
                Guard.State(pathRegistry == null, "Scopes have not been processed");

                // A path-specific scope takes precedence; the node-wide scope is the fallback, and
                // null is returned when neither exists.
                pathRegistry.TryGetValue(Tuple.Create(processNode, path), out var scope);

                if (scope == null)
                {
                    registry.TryGetValue(processNode, out scope);
                }

                return scope;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the scope for [{0}]", processNode);
                throw;
            }
        }
    }
}
