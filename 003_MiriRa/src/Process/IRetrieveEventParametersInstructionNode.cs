using System.Collections.Generic;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides access to the instruction node responsible for retrieving event parameters.
    /// </summary>
    public interface IRetrieveEventParametersInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        /// Each key in VariableMappings is mapped to a value variable; the suffix makes the names
        /// of intermediate variables distinct.
        /// </summary>
        IVariableDefinition ConvertedEventVariableDefinition { get; set; }
        string IntermediateVariableNameSuffix { get; set; }
        IDictionary<IVariableDefinition, IVariableDefinition> VariableMappings { get; set; }

        #endregion
    }
}
