/*
 * Walks instruction nodes from a starting node and applies any number of visitors along the way.
 */
namespace MiriRa.Process
{
    public interface IInstructionNodeTreeWalker
    {
        void Walk(IInstructionNode currentNode, params IInstructionNodeVisitor[] visitors);
    }
}
