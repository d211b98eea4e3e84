/*
 * An abstract process definition node type that adds no members to its base.
 */
namespace VelroLor.Grammar.Process.Node
{
    public abstract class GrpcDataTransferProcessDefinitionNode : ProcessDefinitionNodeBase
    {
    }
}
