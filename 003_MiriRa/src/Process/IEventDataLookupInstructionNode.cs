/*
 * Data lookup extended with a lookup mode and a source list variable, for event data.
 */
#region

using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IEventDataLookupInstructionNode : IDataLookupInstructionNode
    {
        LookupMode LookupMode { get; set; }

        IVariableDefinition SourceList { get; set; }
    }
}
