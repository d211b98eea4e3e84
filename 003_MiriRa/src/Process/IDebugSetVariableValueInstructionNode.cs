/*
 * Debug instruction node that refers to a single variable definition.
 */
#region

using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IDebugSetVariableValueInstructionNode : IInstructionNode
    {
        IVariableDefinition VariableDefinition { get; set; }
    }
}
