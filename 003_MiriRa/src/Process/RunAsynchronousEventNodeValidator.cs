/*
 * Collects validation errors and warnings for a RunAsynchronousEventNode into one list, so one
 * problem does not hide the others. It checks the event source first. Only when a source is
 * present does it check the target process, whether that process is on the entity, and the input
 * assignments. The effective date and the optional priority are checked afterwards in every case.
 * Expression checks use ValidateExpression and assignment checks use ValidateAssignment from the
 * base validator, and unexpected exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;
using MiriRa.Common;

namespace MiriRa.Process
{

    public class RunAsynchronousEventNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var validationResults = new List<ValidationResult>();
                var runAsynchronousEventNode = (RunAsynchronousEventNode)processNode;

                // Without an event source, none of the process or input checks run, so a missing
                // process goes unreported until an entity is set.
                if (runAsynchronousEventNode.EventSourceVariable == null)
                {
                    validationResults.Add(CreateError(processNode, "An entity must be specified."));
                }
                else
                {
                    validationResults.AddRange(ValidateExpression(runAsynchronousEventNode.EventSourceVariable, processNode, false));

                    // A missing DataType is reported as a non-entity source.
                    if (runAsynchronousEventNode.EventSourceVariable.DataType == null || !runAsynchronousEventNode.EventSourceVariable.DataType.IsEntity())
                        validationResults.Add(CreateError(processNode, $"the specified entity '{runAsynchronousEventNode.EventSourceVariable}' must be of type entity."));
                    if (runAsynchronousEventNode.ProcessProperty == null)
                    {
                        validationResults.Add(CreateError(processNode, "A process must be specified."));
                    }
                    else
                    {
                        var processDefinition = runAsynchronousEventNode.ProcessProperty.ProcessDefinition;

                        // A process property whose ProcessDefinition is null gets an error, and
                        // every check that needs the definition is skipped.
                        if (processDefinition == null)
                            validationResults.Add(CreateError(processNode, $"The specified process '{runAsynchronousEventNode.ProcessProperty.Name}' does not exist."));

                        if (processDefinition != null)
                        {
                            // The process is matched to the entity by name alone. Sources that are
                            // not an EntityTypeDefinitionAdapter are skipped here, as their type
                            // error is already reported above.
                            var entityTypeDefinition = runAsynchronousEventNode.EventSourceVariable.DataType as EntityTypeDefinitionAdapter;
                            // This error is raised when none of the entity's process definitions
                            // has the property's name. For example, an entity with processes
                            // Approve and Close fails against a property named Archive.
                            if (
                                entityTypeDefinition != null && entityTypeDefinition.ProcessDefinitions.All(process => process.Name != runAsynchronousEventNode.ProcessProperty.Name))
                            {
                                validationResults.Add(
                                    CreateError(processNode,
                                                $"The specified process '{processDefinition}' is not present on entity '{entityTypeDefinition.ModelDefinition}'"));
                            }

                            var processInputOutputVariables = processDefinition.RetrieveInputOutputVariables();

                            // Input checks run only when at least one assignment exists. With a
                            // null or empty dictionary, no missing-input warnings are produced,
                            // even for required inputs.
                            if (runAsynchronousEventNode.InputVariableAssignments != null && runAsynchronousEventNode.InputVariableAssignments.Any())
                            {
                                var unAssignedVariables = processInputOutputVariables
                                    .Where(variableDefinition => variableDefinition.VariableType == VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput);

                                foreach (var variableDefinition in unAssignedVariables)
                                {
                                    // Assignments are matched to process variables by MemberName,
                                    // not by key identity. A required Input or InputOutput
                                    // variable gets a warning, not an error, when no key matches
                                    // it or when the first matching key holds a null value.
                                    // Optional variables are skipped.
                                    if (runAsynchronousEventNode.InputVariableAssignments.Where(keyValuePair => keyValuePair.Key.MemberName == variableDefinition.MemberName).Select(pair => pair.Value).FirstOrDefault() == null)
                                    {
                                        if (!variableDefinition.IsOptional)
                                        {
                                            validationResults.Add(CreateWarning(processNode,
                                                                     $"Input variable '{variableDefinition.MemberName}' for execution of behavior '{processDefinition.Name}' does not have a value assigned."));
                                        }
                                    }
                                }

                                foreach (var variableKeyPair in runAsynchronousEventNode.InputVariableAssignments)
                                {
                                    var inputVariableName = variableKeyPair.Key;
                                    var variableExpressionValue = variableKeyPair.Value;

                                    // Each key must name an Input or InputOutput variable of the
                                    // process. Example: with inputs A (required) and B (optional)
                                    // and output C, the assignments {A: null, C: x} give a warning
                                    // for A above and an error for C here, because an output is
                                    // not a valid input. A's null value skips both the expression
                                    // check and the assignment check.
                                    if (processInputOutputVariables.FirstOrDefault(variableDefinition => (variableDefinition.VariableType == VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput) && variableDefinition.MemberName == inputVariableName.MemberName) == null)
                                    {
                                        validationResults.Add(
                                            CreateError(processNode,
                                                        $"'{inputVariableName}' is not a valid input variable on the process '{processDefinition}'"));
                                    }
                                    else if (variableExpressionValue != null)
                                    {
                                        validationResults.AddRange(ValidateExpression(variableExpressionValue, processNode, false));

                                        validationResults.AddRange(ValidateAssignment(inputVariableName, variableExpressionValue, processNode, false));
                                    }
                                }
                            }
                        }
                    }
                }

                if (runAsynchronousEventNode.EffectiveDate == null)
                {
                    validationResults.Add(CreateError(processNode, "An effective date must be specified."));
                }
                else
                {
                    validationResults.AddRange(ValidateExpression(runAsynchronousEventNode.EffectiveDate, processNode, false));

                    // StripNullable is applied first, so a nullable date type also counts as Date.
                    if (!(StripNullable(runAsynchronousEventNode.EffectiveDate.DataType) is DateTypeDefinition))
                        validationResults.Add(CreateError(processNode, "Effective date must be of type Date."));
                }

                // Priority is optional. A null ExecutionPriority adds no result, while a set one
                // must be an Integer or a nullable Integer.
                if (runAsynchronousEventNode.ExecutionPriority != null)
                {
                    validationResults.AddRange(ValidateExpression(runAsynchronousEventNode.ExecutionPriority, processNode, false));

                    if (!(StripNullable(runAsynchronousEventNode.ExecutionPriority.DataType) is IntegerTypeDefinition))
                        validationResults.Add(CreateError(processNode, "Priority must be of type Integer."));
                }
                return validationResults;
            }
            catch (Exception exception)
            {
                // The exception is logged with the node and rethrown unchanged, so the caller gets
                // no partial results.
                ExceptionLogger.LogException(exception, "validating run asynchronous event node " + processNode);
                throw;
            }
        }
    }
}
