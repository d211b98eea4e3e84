/*
 * Instruction node for a closing else branch, which has no condition. Accept passes the node to
 * the visitor; on failure it logs the error with the node's text and rethrows it.
 */
using System;
using Renravel.Common;

namespace MiriRa.Process
{
    public class ConditionalElseInstructionNode : InstructionNodeBase, IConditionalElseInstructionNode
    {
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, $"processing instruction node [{this}]");

                throw;
            }
        }
    }
}
