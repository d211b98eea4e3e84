/*
 * Instruction node that runs another process. The process is chosen by a model definition or by a
 * model variable expression, input variables receive expressions, and the result goes to
 * ResultVariable.
 */
#region

using System;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System.Collections.Generic;

#endregion

namespace MiriRa.Process
{
    public interface IExecuteProcessInstructionNode : IInstructionNode
    {
        IPropertiesProviderModelDefinition ModelDefinition { get; set; }

        IExpression ModelVariableExpression { get; set; }

        /// <summary>
        /// Keys are the input variable definitions of the called process, and values are the
        /// expressions assigned to them.
        /// </summary>
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        IVariableDefinition ResultVariable { get; set; }

        RunProcessType RunProcessType { get; set; }

        Boolean SuppressValidations { get; set; }

        String GetEffectiveProcessName();

        String GetOutputAccessor();
    }
}
