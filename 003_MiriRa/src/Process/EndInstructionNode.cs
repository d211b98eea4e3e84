/*
 * Field-free node handled by its own visitor overload; a failure inside that visit is logged with
 * this node and rethrown unchanged.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using System;

    public class EndInstructionNode : InstructionNodeBase, IEndInstructionNode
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
