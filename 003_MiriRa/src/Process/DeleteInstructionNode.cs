/*
 * Holds two expressions, one for the current user and one for the entity, for the visitor to act
 * on. Accept dispatches through the visitor and rethrows after logging.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Expression;
    using System;

    public class DeleteInstructionNode : InstructionNodeBase, IDeleteInstructionNode
    {
        public IExpression CurrentUserExpression { get; set; }

        public IExpression EntityExpression { get; set; }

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
