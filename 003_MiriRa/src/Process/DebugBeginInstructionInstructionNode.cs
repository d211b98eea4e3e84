/*
 * Data-free instruction node that only marks a point for the visitor; Accept dispatches it and, on
 * failure, logs the exception with the node before rethrowing it unchanged.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using System;

    public class DebugBeginInstructionInstructionNode : InstructionNodeBase, IDebugBeginInstructionInstructionNode
    {
        public override void Accept( IInstructionNodeVisitor visitor )
        {
            try
            {
                visitor.Visit( this );
            }
            catch( Exception e )
            {
                ExceptionLogger.LogException( e, "processing instruction node [{0}]", this );
                throw;
            }
        }
    }
}
