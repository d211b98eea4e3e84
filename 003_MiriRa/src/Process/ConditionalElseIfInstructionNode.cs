/*
 * Instruction node for an else-if branch, holding the branch's condition expression. Accept passes
 * the node to the visitor; on failure it logs the error with the node's text and rethrows it
 * unchanged.
 */
using System;
using Renravel.Common;
using MiriRa.Expression;

namespace MiriRa.Process
{
    public class ConditionalElseIfInstructionNode : InstructionNodeBase, IConditionalElseIfInstructionNode
    {
        public IExpression Expression { get; set; }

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
