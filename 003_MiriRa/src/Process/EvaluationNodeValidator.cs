/*
 * Validates an evaluation node in stages: an expression is required, then a target variable, which
 * is resolved by name and checked for assignment. A missing expression yields that single error,
 * because the variable checks run only inside the else branch. Exceptions are logged with the node
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class EvaluationNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<ValidationResult>();
                var evaluationNode = (EvaluationNode)processNode;
                if (evaluationNode.EvaluationExpression == null)
                {
                    results.Add(CreateError(processNode, "An evaluation expression is required."));
                }
                else
                {
                    // The expression is validated before the target is looked at, so errors in
                    // both can be returned together.
                    results.AddRange(ValidateExpression(evaluationNode.EvaluationExpression, processNode,false));
                    if (evaluationNode.TargetVariable.IsNullOrEmpty())
                    {
                        results.Add(CreateError(processNode, "A variable is required to hold the result of the expression."));
                    }
                    else
                    {
                        // The variable is looked up by the string form of the target. The cast
                        // throws if the member found is not a variable definition, but a null
                        // result passes through to the check below.
                        var variable = (IVariableDefinition)evaluationNode.DiagramContextVariableDefinitions.Searcher.FindMember(Convert.ToString(evaluationNode.TargetVariable));

                        if (variable == null)
                        {
                            results.Add(CreateError(processNode, $"'{evaluationNode.TargetVariable}' is not a valid variable."));
                        }
                        else
                        {
                            // Checks that the expression's result can be assigned to the resolved
                            // variable.
                            results.AddRange(ValidateAssignment(variable,evaluationNode.EvaluationExpression, processNode,false));
                        }

                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating evaluation node " + processNode);
                throw;
            }
        }
    }
}
