/*
 * Links an instruction to an external process definition and names the variable that receives its
 * result.
 */
using System.Collections.Generic;
using MiriRa.ExternalService;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines a node that calls external assembly code.
    /// </summary>
    public interface IRunExternalProcessInstructionNode : IInstructionNode
    {
        IExternalProcessDefinition ExternalProcessDefinition { get; set; }
        /// <summary>
        /// The key is the variable definition, so each input variable maps to at most one
        /// expression.
        /// </summary>
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }
        IVariableDefinition ResultVariable { get; set; }
    }
}
