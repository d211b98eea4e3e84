/*
 * Walks an instruction tree depth-first. Each node is offered to every visitor in turn, then its
 * child chain is walked, then each visitor is told the node finished, and only then does the walk
 * move to the next sibling.
 */
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    public class InstructionNodeTreeWalker : IInstructionNodeTreeWalker
    {
        public void Walk(IInstructionNode currentNode, params IInstructionNodeVisitor[] visitors)
        {
            try
            {
                Guard.NullArgument(visitors, "visitors");

                foreach (var visitor in visitors)
                {
                    try
                    {
                        currentNode.Accept(visitor);
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionLogger.LogException(ex, "processing instruction " + currentNode);
                        // A visitor failure is wrapped so its message names the failing node.
                        // Every enclosing Walk level then logs it again and rethrows.
                        throw new System.ApplicationException(string.Format("Error processing instruction [{0}].", currentNode), ex);
                    }
                }
                if (currentNode.ChildInstructionNodeRoot != null)
                {
                    Walk(currentNode.ChildInstructionNodeRoot, visitors);
                }

                foreach (var visitor in visitors)
                {
                    visitor.RaiseOnNodeFinished(currentNode);
                }

                // Siblings are walked by recursion rather than a loop, so stack depth grows with
                // the length of a sibling chain as well as with nesting depth.
                if (currentNode.NextInstructionNode != null)
                {
                    Walk(currentNode.NextInstructionNode, visitors);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "walking instruction node [{0}]", currentNode);
                throw;
            }
        }
    }
}
