/*
 * Describes a validation instruction by its condition expressions, error message and fix
 * expressions, a name, and flags for overriding and suppression; severity and type are held as
 * plain strings.
 */
using System.Collections.Generic;
using MiriRa.Expression;

namespace MiriRa.Process
{
    public interface IValidationInstructionNode : IInstructionNode
    {
        #region Properties

        bool AutoOverride { get; set; }
        IEnumerable<IExpression> ConditionExpressions { get; set; }
        IExpression ErrorFix { get; set; }
        IExpression ErrorMessage { get; set; }
        bool IsOverridable { get; set; }
        string Name { get; set; }
        bool Suppress { get; set; }
        string ValidationSeverity { get; set; }
        string ValidationType { get; set; }

        #endregion
    }
}
