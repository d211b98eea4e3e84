/*
 * Creates an instruction node of the requested type for a given process node, node path and scope
 * registry.
 */
#region


#endregion

namespace MiriRa.Process
{
    public interface IInstructionNodeFactory
    {
        TNode CreateNode<TNode>(IProcessNode processNode, ProcessNodePath nodePath, PathScopeRegistry scopeRegistry) where TNode : IInstructionNode;
    }
}
