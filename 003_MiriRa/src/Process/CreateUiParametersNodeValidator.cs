/*
 * Checks a CreateUiParametersNode in a fixed order: target variable, assignment of the list type
 * to that variable, parameter source container, process, process ownership, then each parameter
 * assignment. A missing target variable, container or process returns at once with the errors
 * found so far, because later checks depend on those values. A process not owned by the container
 * also returns early. Parameter problems are collected and the loop goes on. Unexpected exceptions
 * are logged with the node and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Validates UI parameters nodes
    /// </summary>
    public class CreateUiParametersNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var uiParametersNode = (CreateUiParametersNode)processNode;

                var validationResults = new List<ValidationResult>();
                if(uiParametersNode.TargetVariable.IsNullOrEmpty())
                {
                    validationResults.Add(CreateError(processNode, "No variable has been defined."));
                    // Without a variable nothing else is checked, so the result holds this single
                    // error.
                    return validationResults;
                }

                // Assignment problems are added to the results but do not stop validation.
                validationResults.AddRange(ValidateAssignment(uiParametersNode.TargetVariable, uiParametersNode.EffectiveDataType, uiParametersNode, false));

                if(uiParametersNode.ViewElementContainer == null)
                {
                    validationResults.Add(CreateError(processNode, "No parameter source has been defined."));
                    return validationResults;
                }

                if(uiParametersNode.ProcessProperty == null)
                {
                    validationResults.Add(CreateError(processNode, "No process has been defined."));
                    return validationResults;
                }

                var processDefinition = uiParametersNode.ProcessProperty.ProcessDefinition;
                // The process property must belong to the chosen container, compared by Id. A null
                // process definition also fails here, so the loop below never sees a null
                // definition.
                if(uiParametersNode.ProcessProperty.Owner.Id != uiParametersNode.ViewElementContainer.Id || processDefinition == null)
                {
                    validationResults.Add(CreateError(processNode, string.Format("The specified process '{0}' is not present on '{1}'", processDefinition, uiParametersNode.ViewElementContainer.QualifiedName)));
                    return validationResults;
                }

                if(uiParametersNode.Parameters.IsNotEmpty())
                {
                    var processInputOutputVariables = processDefinition.RetrieveInputOutputVariables();
                    foreach(var parameterAssignmentItem in uiParametersNode.Parameters)
                    {
                        // A parameter matches only an Input or InputOutput variable with the same
                        // member name. For example, if the process has input A and output B, a
                        // parameter named B is reported as invalid.
                        var variableDefinition = processInputOutputVariables.FirstOrDefault(i => (i.VariableType == VariableType.Input || i.VariableType == VariableType.InputOutput) && (i.MemberName == Convert.ToString(parameterAssignmentItem.Name)));
                        if(variableDefinition == null)
                        {
                            validationResults.Add(CreateError(processNode, string.Format("'{0}' is not a valid input variable on the process '{1}'",parameterAssignmentItem.Name, processDefinition.QualifiedName)));
                            // An unmatched name skips value validation for that parameter.
                            continue;
                        }

                        if(parameterAssignmentItem.Value == null)
                        {
                            // A parameter with no value is accepted without an error.
                            continue;
                        }

                        validationResults.AddRange(ValidateExpression(parameterAssignmentItem.Value, processNode, false));
                    }
                }

                return validationResults;
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating create UI parameters node {0}", processNode);
                throw;
            }
        }
    }
}
