/*
 * Instruction node that declares input variables. It keeps them in a dictionary keyed by string,
 * and AddVariable adds one definition at a time.
 */
#region

using System.Collections.Generic;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IInputVariableInstructionNode : IInstructionNode
    {
        bool RetrievePageVersion { get; set; }

        IDictionary<string, IVariableDefinition> VariableDefinitionCollection { get; set; }

        void AddVariable(IVariableDefinition variableDefinition);
    }
}
