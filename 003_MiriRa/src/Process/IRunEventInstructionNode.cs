/*
 * Holds what an instruction needs to run an event: the process property, the source expression,
 * the effective date, a converted event variable, per-input expressions, a user expression and the
 * RunEventType.
 */
using System.Collections.Generic;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public interface IRunEventInstructionNode : IInstructionNode
    {
        #region Properties

        IVariableDefinition ConvertedEventVariableDefinition { get; set; }
        IExpression EffectiveDate { get; set; }
        IExpression EventSourceVariable { get; set; }
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }
        ProcessEntityDefinitionProperty ProcessProperty { get; set; }
        RunEventType RunEventType { get; set; }
        IExpression UserVariable { get; set; }

        #endregion
    }
}
