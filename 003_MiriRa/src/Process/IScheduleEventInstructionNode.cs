/*
 * Carries the same members as the run-event instruction without its RunEventType: process
 * property, source, effective date, converted event variable, user expression and input
 * expressions.
 */
using System.Collections.Generic;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public interface IScheduleEventInstructionNode : IInstructionNode
    {
        #region Properties

        IVariableDefinition ConvertedEventVariableDefinition { get; set; }
        IExpression EffectiveDate { get; set; }
        IExpression EventSourceVariable { get; set; }
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }
        ProcessEntityDefinitionProperty ProcessProperty { get; set; }
        IExpression UserVariable { get; set; }

        #endregion
    }
}
