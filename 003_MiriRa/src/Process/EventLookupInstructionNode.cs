/*
 * Lookup node that adds a source expression and an intermediate variable to the inherited lookup
 * data. Accept passes it to the visitor and logs, then rethrows, any failure.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;
    using System;

    public class EventLookupInstructionNode : VariableOriginatingLookupInstructionNode, IEventLookupInstructionNode
    {
        public IExpression Source { get; set; }

        public IVariableDefinition IntermediateVariable { get; set; }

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
