/*
 * Carries no fields; it exists so the visitor's overload for it can act when processing starts,
 * with any exception logged against this node and rethrown.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using System;

    public class DebugBeginProcessInstructionNode : InstructionNodeBase, IDebugBeginProcessInstructionNode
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
