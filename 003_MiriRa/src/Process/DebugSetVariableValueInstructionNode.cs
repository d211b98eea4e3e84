/*
 * Instruction node naming one variable definition for the visitor to act on. Accept routes it to
 * the matching Visit overload and logs and rethrows any exception.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.TypeDefinition;
    using System;

    public class DebugSetVariableValueInstructionNode : InstructionNodeBase, IDebugSetVariableValueInstructionNode
    {
        /// <summary>
        /// Null unless set by whoever builds the node; nothing here checks it.
        /// </summary>
        public IVariableDefinition VariableDefinition { get; set; }        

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
