/*
 * Instruction node that builds a UI parameters list. Assignment items supply the parameter values,
 * UiParametersListTypeDefinition gives the list type, and VariableDefinition is the target
 * variable.
 */
#region

using System.Collections.Generic;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Process
{
    public interface ICreateUiParametersInstructionNode : IInstructionNode
    {
        IEnumerable<VariableAssignmentItem> Parameters { get; set; }

        ITypeDefinition UiParametersListTypeDefinition { get; set; }

        IVariableDefinition VariableDefinition { get; set; }
    }
}
