/*
 * Checks a run-external-process node and returns its errors and warnings as a list. It requires a
 * result variable and an external process definition. Each declared input parameter without an
 * assigned value produces a warning. Both the input and output assignment dictionaries are then
 * passed through a shared helper that rejects keys matching no parameter of the process and
 * validates the remaining expressions. Referenced variables are recorded in ReadVariables as a
 * side effect. Any exception is logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class RunExternalProcessNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<ValidationResult>();

                // The cast assumes the validator is only registered for RunExternalProcessNode;
                // other node types throw and go through the catch.
                var node = (RunExternalProcessNode)processNode;

                if (node.TargetVariable.IsNullOrEmpty())
                {
                    results.Add(CreateError(processNode, "No variable specified for result."));
                }
                else
                {
                    results.AddRange(ValidateAssignment(node.TargetVariable, node.EffectiveDataType, node));
                    // The indexer lookup assumes the target variable's string form is a key of the
                    // diagram's variable definitions; a missing key throws.
                    ReadVariables.Add(node.DiagramContextVariableDefinitions[Convert.ToString(node.TargetVariable)]);
                }

                if (node.ExternalProcessDefinition == null)
                {
                    results.Add(CreateError(processNode, "A process must be specified."));
                }
                else
                {
                    var externalProcessDefinition = node.ExternalProcessDefinition;
                    if (externalProcessDefinition != null)
                    {
                        var inputParameters = externalProcessDefinition.InputParameters;
                        var outputParameters = externalProcessDefinition.OutputParameters;

                        // Check if there are input parameters that need to be assigned a value or the user is continued will use default values
                        if (inputParameters != null)
                        {
                            foreach (var param in inputParameters)
                            {
                                // An input counts as unassigned when no assignment has a matching
                                // MemberName or the first matching assignment holds a null
                                // expression, so missing values give warnings rather than errors.
                                if (node.InputVariableAssignments.Where(keyValuePair => keyValuePair.Key.MemberName == param.Name).Select(keyValuePair => keyValuePair.Value).FirstOrDefault() == null)
                                {
                                    results.Add(CreateWarning(processNode, $"Input parameter '{param.Name}' for execution of external process '{externalProcessDefinition.Name}' does not have a value assigned."));
                                }
                            }
                        }

                        // Validate Input Variable assignments
                        BuildVariablesAssignment(node.InputVariableAssignments, inputParameters, node, results, externalProcessDefinition, false);

                        //Validate Ouput Variables
                        BuildVariablesAssignment(node.OutputVariableAssignments, outputParameters, node, results, externalProcessDefinition, true);
                    }
                }

                return results;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"validating execute external process node {processNode}");
                // The exception is rethrown unchanged after logging, so callers still see the
                // original failure.
                throw;
            }
        }

        /// <summary>
        /// Validates both input and output assignments. The parameter collection passed in is the
        /// one matching the dictionary, and isOuput selects output-specific handling.
        /// </summary>
        private void BuildVariablesAssignment(Dictionary<IVariableDefinition, IExpression> variableAssigments, ExternalProcessParameterCollection ouputParameter, RunExternalProcessNode node, List<ValidationResult> results, IExternalProcessDefinition externalProccesDefinition, bool isOuput)
        {
            // A null or empty dictionary produces no results at all.
            if (variableAssigments != null && variableAssigments.Any())
            {
                foreach (var assignment in variableAssigments)
                {
                    var validateVariable = assignment.Key;

                    var assignmentExpression = assignment.Value;
                    // An assignment whose key MemberName matches none of the parameter names is
                    // reported once, and its expression is then not validated.
                    if (ouputParameter.All(parameter => parameter.Name != validateVariable.MemberName))
                    {
                        results.Add(CreateError(node, $"'{validateVariable}' is not a valid output variable on the external process '{externalProccesDefinition}'"));
                        continue;
                    }

                    // Entries with a null expression are skipped here because missing input values
                    // were already warned about in Validate.
                    if (assignmentExpression != null)
                    {
                        results.AddRange(ValidateExpression(assignmentExpression, node));
                        // For outputs, only the first diagram variable with the key's VariableId
                        // is added to ReadVariables, so duplicate IDs are recorded once.
                        results.AddRange(ValidateAssignment(validateVariable, assignmentExpression, node, isOuput));

                        //Add variable as used if it is output parameter
                        if (isOuput)
                            ReadVariables.AddRange(node.DiagramContext.VariableDefinitions.Where(variable => variable.VariableId == validateVariable.VariableId).Take(1));
                    }
                }
            }
        }
    }
}
