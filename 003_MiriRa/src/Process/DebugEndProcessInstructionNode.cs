/*
 * Data-free node that the visitor handles through its own overload; exceptions from that visit are
 * logged with the node and then rethrown unchanged.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using System;

    public class DebugEndProcessInstructionNode : InstructionNodeBase, IDebugEndProcessInstructionNode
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
