/*
 * Instruction node that declares output variables in a string-keyed dictionary. AddVariable adds
 * them one at a time, and the node also carries a process classification.
 */
#region

using System.Collections.Generic;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Process
{
    public interface IOutputVariableInstructionNode : IInstructionNode
    {
        ProcessClassificationType ProcessClassification { get; set; }

        IDictionary<string, IVariableDefinition> VariableDefinitionCollection { get; set; }

        void AddVariable(IVariableDefinition variableDefinition);
    }
}
