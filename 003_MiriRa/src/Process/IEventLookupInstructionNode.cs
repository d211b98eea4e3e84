/*
 * List lookup that adds an intermediate variable definition used by event lookups.
 */
#region

using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IEventLookupInstructionNode : IListLookupInstructionNode
    {
        IVariableDefinition IntermediateVariable { get; set; }
    }
}
