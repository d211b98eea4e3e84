/*
 * Holds what a UI-parameters instruction needs: the assignments to apply, the list's type
 * definition and the target variable. Accept hands the node to the visitor's matching overload.
 */
namespace MiriRa.Process
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using MiriRa.TypeDefinition;

    public class CreateUiParametersInstructionNode : InstructionNodeBase, ICreateUiParametersInstructionNode
    {
        public IEnumerable<VariableAssignmentItem> Parameters { get; set; }

        public ITypeDefinition UiParametersListTypeDefinition { get; set; }

        public IVariableDefinition VariableDefinition { get; set; }

        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                visitor.Visit( this );
            }
            catch( Exception e )
            {
                ExceptionLogger.LogException( e, "processing instruction node [{0}]", this );
                // Rethrowing with a bare throw keeps the original stack trace after the failure is
                // logged.
                throw;
            }
        }
    }
}
