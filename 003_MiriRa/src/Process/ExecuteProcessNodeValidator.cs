/*
 * Checks an execute-process node in a process diagram and returns the errors and warnings found in
 * its setup. Validate first checks the variable that receives the result. It then requires a model
 * definition, an optional model expression compatible with that model, and a process property
 * owned by the same model. When the process definition exists, the node's input and output
 * assignments are matched by member name against the variables the process declares. Any exception
 * is logged with the node's text and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System.Runtime.CompilerServices;

namespace MiriRa.Process
{
    public class ExecuteProcessNodeValidator : NodeValidatorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<Validation.ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<Validation.ValidationResult>();
                // The cast assumes only execute-process nodes reach this validator; any other node
                // throws here and goes through the catch block.
                var executeProcessNode = (ExecuteProcessNode)processNode;

                // A missing target adds an error, but validation goes on so the model and process
                // checks still report their own problems.
                if (executeProcessNode.TargetVariable.IsNullOrEmpty())
                {
                    results.Add(CreateError(processNode, "No variable specified for result."));
                }
                else
                {
                    // Passes false as the last argument, as the input assignments do; only output
                    // assignments pass true.
                    results.AddRange(ValidateAssignment(executeProcessNode.TargetVariable, executeProcessNode.EffectiveDataType, processNode, false));
                    // The target's definition is looked up by the target's string form and
                    // recorded in ReadVariables, which the base class holds.
                    ReadVariables.Add(executeProcessNode.DiagramContextVariableDefinitions[Convert.ToString(executeProcessNode.TargetVariable)]);
                }

                // Without a model definition, none of the process checks can run, so the node gets
                // the single "process source" error.
                if (executeProcessNode.ModelDefinition != null)
                {
                    // The model expression is optional, and its compatibility is checked only when
                    // one is set.
                    if (executeProcessNode.ModelVariableExpression != null)
                    {
                        results.AddRange(ValidateExpression(executeProcessNode.ModelVariableExpression, processNode, false));

                        // Compatibility is tested against the definition the service finds for the
                        // model's Id, together with the node's operating context and the diagram's
                        // process classification.
                        var modelDefinition = TypeDefinitionService.Current.FindById(executeProcessNode.ModelDefinition.Id);
                        if (!TypeDefinitionService.Current.AreDataTypesCompatible(modelDefinition, executeProcessNode.ModelVariableExpression.DataType, executeProcessNode.OperatingContext, processNode.DiagramContext.ProcessDefinition.Classification))
                        {
                            results.Add(CreateError(processNode, $"The expression '{executeProcessNode.ModelVariableExpression}' is not compatible with the entity '{executeProcessNode.ModelDefinition.QualifiedName}'"));
                        }
                    }

                    if (executeProcessNode.ProcessProperty == null)
                    {
                        results.Add(CreateError(processNode, "A process must be specified."));
                    }
                    else
                    {
                        var processDefinition = executeProcessNode.ProcessProperty.ProcessDefinition;

                        // A process owned by a different model and a process property with no
                        // definition both give this one error.
                        if (executeProcessNode.ProcessProperty.Owner.Id != executeProcessNode.ModelDefinition.Id || processDefinition == null)
                        {
                            results.Add(CreateError(processNode, $"The specified process '{processDefinition}' is not present on '{executeProcessNode.ModelDefinition.QualifiedName}'"));
                        }

                        // Assignment checks still run when the owner does not match, as long as a
                        // definition exists.
                        if (processDefinition != null)
                        {
                            var variableDefinitions = processDefinition.RetrieveInputOutputVariables();

                            // Returns pairs of variable definition and expression; the key is
                            // compared with the declared variables by MemberName, not by
                            // reference.
                            var modelVariableDefinitions = executeProcessNode.UpdateInputVariableAssignments();

                            // Warns for each declared Input or InputOutput variable that is not
                            // optional and has no pair with a non-null expression. For example,
                            // with required input A, optional input B and assignments {A: null},
                            // only A is warned about.
                            foreach (var iterator in variableDefinitions.Where(variableDefinition => variableDefinition.VariableType == VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput))
                            {
                                if (modelVariableDefinitions.Where(keyValuePair => keyValuePair.Key.MemberName == iterator.MemberName).Select(keyValuePair => keyValuePair.Value).FirstOrDefault() == null && !iterator.IsOptional)
                                {
                                    results.Add(CreateWarning(processNode, $"Input variable '{iterator.MemberName}' for execution of behavior '{processDefinition.Name}' does not have a value assigned."));
                                }
                            }

                            if (modelVariableDefinitions != null && modelVariableDefinitions.Any())
                            {
                                foreach (var keyValuePair in modelVariableDefinitions)
                                {
                                    var variableDefinition = keyValuePair.Key;
                                    var expression = keyValuePair.Value;

                                    // An assignment whose name matches no declared Input or
                                    // InputOutput variable is an error, and its expression is then
                                    // not validated.
                                    if (variableDefinitions.FirstOrDefault(variableDefinition1 => (variableDefinition1.VariableType == VariableType.Input || variableDefinition1.VariableType == VariableType.InputOutput) && variableDefinition1.MemberName == variableDefinition.MemberName) == null)
                                    {
                                        results.Add(CreateError(processNode, $"'{variableDefinition}' is not a valid input variable on the process '{processDefinition.QualifiedName}'"));
                                    }
                                    else
                                    {
                                        // A null expression is skipped here because the loop above
                                        // already warns about required inputs left unassigned.
                                        if (expression != null)
                                        {
                                            results.AddRange(ValidateExpression(expression, processNode, false));
                                            results.AddRange(ValidateAssignment(variableDefinition, expression, processNode, false));
                                        }
                                    }
                                }
                            }

                            var variableAssignments = executeProcessNode.UpdateOutputVariableAssignments();
                            if (variableAssignments != null && variableAssignments.Any())
                            {
                                foreach (var keyValuePair in variableAssignments)
                                {
                                    var variableDefinition = keyValuePair.Key;
                                    var expression = keyValuePair.Value;

                                    // Mirrors the input check, but an assignment is valid only
                                    // when it names a declared Output or InputOutput variable.
                                    if (variableDefinitions.FirstOrDefault(variableDefinition1 => (variableDefinition1.VariableType == VariableType.Output || variableDefinition1.VariableType == VariableType.InputOutput) && variableDefinition1.MemberName == variableDefinition.MemberName) == null)
                                    {
                                        results.Add(CreateError(processNode, $"'{variableDefinition}' is not a valid output variable on the process '{processDefinition.QualifiedName}'"));
                                    }
                                    else
                                    {
                                        if (expression != null)
                                        {
                                            results.AddRange(ValidateExpression(expression, processNode, false));
                                            // Passes true as the last argument, unlike the target
                                            // and input assignments.
                                            results.AddRange(ValidateAssignment(variableDefinition, expression, processNode, true));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    results.Add(CreateError(processNode, "A process source is required."));
                }

                // An empty list means no problems were found.
                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, $"validating execute process node {processNode}");
                // The bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }
    }
}
