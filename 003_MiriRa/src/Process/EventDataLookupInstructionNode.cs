/*
 * Extends the data-lookup node with a lookup mode and a source list variable. Accept dispatches to
 * the visitor overload for this type, so the visitor sees these extra fields.
 */
using Renravel.Common;
using MiriRa.TypeDefinition;
using System;

namespace MiriRa.Process
{
    public class EventDataLookupInstructionNode : DataLookupInstructionNode, IEventDataLookupInstructionNode
    {
        public LookupMode LookupMode { get; set; }

        public IVariableDefinition SourceList { get; set; }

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
