/*
 * Checks a run-web-service process node and returns every problem found as a list of validation
 * results, rather than stopping at the first one. Validate casts the node, checks the result
 * variable and the chosen web service, and warns about required inputs that have no value. It then
 * passes the input and output assignments to checkVariables, which adds its errors to the same
 * list. Both methods also add variable definitions to the inherited ReadVariables collection as a
 * side effect. Any exception is logged with the node's description and then rethrown.
 */
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.WebService;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.CompilerServices;

namespace MiriRa.Process
{
    public class RunWebServiceNodeValidator : NodeValidatorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                // specialized node validations
                var errors = new List<ValidationResult>();
                // The cast throws InvalidCastException for any other node type, and the catch
                // below logs and rethrows it.
                var node = (RunWebServiceNode)processNode;

                if (node.TargetVariable.IsNullOrEmpty())
                {
                    errors.Add(CreateError(processNode, "No variable specified for result."));
                }
                else
                {
                    errors.AddRange(ValidateAssignment(node.TargetVariable, node.EffectiveDataType, node));

                    // The target variable is looked up in the diagram context by its string form
                    // and recorded as read.
                    ReadVariables.Add(node.DiagramContextVariableDefinitions[node.TargetVariable.ToString()]);
                }

                if (node.ServiceProcessDefinition == null)
                {
                    errors.Add(CreateError(processNode, "A web service must be specified."));
                }
                else
                {
                    var serviceProcessDefinition = node.ServiceProcessDefinition as IWebServiceProcessDefinition;
                    // A service process that is not a web service process gets no argument checks
                    // and adds no error here.
                    if (serviceProcessDefinition != null)
                    {
                        // check all required arguments
                        foreach (var inputParameter in serviceProcessDefinition.RetrieveInputParameters().Where(inputParameter => !inputParameter.IsOptional))
                        {
                            // FirstOrDefault yields null both when no assignment names the
                            // parameter and when that assignment's expression is null. Either case
                            // gives only a warning, not an error.
                            if (
                                node.InputVariableAssignments
                                    .Where(
                                        keyValuePair =>
                                        keyValuePair.Key.MemberName == inputParameter.Name)
                                    .Select(keyValuePair => keyValuePair.Value)
                                    .FirstOrDefault() == null
                                )
                            {
                                errors.Add(CreateWarning(processNode, string.Format("Input variable '{0}' for execution of web service '{1}' does not have a value assigned.", inputParameter.Name, serviceProcessDefinition.Name)));
                            }
                        }

                        // check all arguments
                        checkVariables(node.InputVariableAssignments, serviceProcessDefinition.InputParameterTypes,
                                       node, errors, serviceProcessDefinition);

                        // Output assignments get the same checks against the output parameter
                        // types, and isOutputParameter is passed on to ValidateAssignment.
                        checkVariables(node.OutputVariableAssignments,
                                       serviceProcessDefinition.OutputParameterTypes, node, errors,
                                       serviceProcessDefinition, isOutputParameter: true);
                    }
                }

                return errors;
            }
            catch (System.Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, $"validating run web service node {processNode}");
                // throw; keeps the original stack trace for callers.
                throw;
            }
        }

        /// <summary>
        /// Checks each assignment's member name against the given parameter-type dictionary. An
        /// unknown name gives an error. A known name with a null expression is skipped, because
        /// missing required inputs are already warned about in Validate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void checkVariables(Dictionary<IVariableDefinition, IExpression> variableAssignments, IDictionary<string, ITypeDefinition> currentInputParameterTypes, RunWebServiceNode node, List<ValidationResult> errors, IServiceProcessDefinition serviceProcessDefinition, bool isOutputParameter = false)
        {
            if (variableAssignments != null && variableAssignments.Any())
            {
                foreach (var keyValuePair in variableAssignments)
                {
                    var variable = keyValuePair.Key;
                    var expression = keyValuePair.Value;

                    if (!currentInputParameterTypes.ContainsKey(variable.MemberName))
                    {
                        errors.Add(
                            CreateError(node,
                                        string.Format(
                                            "'{0}' is not a valid output variable on the web service '{1}'",
                                            variable,
                                            serviceProcessDefinition)));
                    }
                    else if (expression != null)
                    {
                        errors.AddRange(ValidateExpression(expression, node));
                        errors.AddRange(ValidateAssignment(variable, expression, node, isOutputParameter));

                        if (isOutputParameter)
                        {
                            // For outputs, the diagram variable with the same VariableId as the
                            // assigned member is recorded as read.
                            ReadVariables.Add(node.DiagramContext.VariableDefinitions.FirstOrDefault(v => v.VariableId == variable.VariableId));
                        }
                    }
                }
            }
        }
    }
}
