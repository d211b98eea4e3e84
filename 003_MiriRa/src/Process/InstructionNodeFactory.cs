/*
 * Builds instruction nodes of a requested type by resolving an instance from the current service
 * locator, then stamps it with the process node, node path and scope registry before returning it.
 */
using Renravel.Common;
using CommonServiceLocator;
using Microsoft.Practices.ServiceLocation;

namespace MiriRa.Process
{
    public class InstructionNodeFactory : IInstructionNodeFactory
    {
        public TNode CreateNode<TNode>(IProcessNode processNode, ProcessNodePath nodePath, PathScopeRegistry scopeRegistry) where TNode : IInstructionNode
        {
            try
            {
                // The three properties are assigned after resolution, so the container creates the
                // node without them. A resolution failure is logged with the requested type and
                // rethrown.
                var node = ServiceLocator.Current.ParameterizedResolve<TNode>();
                node.ProcessNode = processNode;
                node.NodePath = nodePath;
                node.ScopeRegistry = scopeRegistry;
                return node;
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating [{0}]", typeof(TNode));
                throw;
            }
        }
    }
}
