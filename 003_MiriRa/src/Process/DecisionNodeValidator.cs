/*
 * Checks that a decision node has a condition. When it does, the condition is turned into an
 * expression and validated. Any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class DecisionNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<ValidationResult>();
                var decisionNode = (DecisionNode)processNode;
                if (decisionNode.BooleanExpression == null)
                {
                    results.Add(CreateError(processNode,"No decision has been specified."));
                }
                else
                {
                    // The condition is converted using the diagram's variable definitions and the
                    // node's operating context, so it is checked against the variables in scope.
                    results.AddRange(ValidateExpression(decisionNode.BooleanExpression.ToExpression(processNode.DiagramContext.VariableDefinitions, processNode.OperatingContext), processNode, false));
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating decision node " + processNode);
                throw;
            }
        }
    }
}
