/*
 * Checks a retrieve-event-parameters node and returns every problem found as error results instead
 * of stopping at the first. The event variable must exist and be of the event detail type. The
 * entity, process property and process definition are checked in turn, and each check runs only
 * when the one before it passed. With a resolved definition, the process must be on the entity and
 * the node's parameter targets must name input variables of that process. Unexpected exceptions
 * are logged and rethrown.
 */
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    public class RetrieveEventParametersNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<Validation.ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var retrieveEventParametersNode = (RetrieveEventParametersNode)processNode;

                List<Validation.ValidationResult> validationResults = new List<Validation.ValidationResult>();

                if (retrieveEventParametersNode.UiEventVariable == null)
                {
                    validationResults.Add(CreateError(retrieveEventParametersNode, "An event instance must be specified."));
                }
                else if (!(retrieveEventParametersNode.UiEventVariable.DataType is EventDetailTypeDefinition))
                {
                    validationResults.Add(CreateError(retrieveEventParametersNode, $"The specified event instance '{retrieveEventParametersNode.UiEventVariable}' is not of the expected type '{new EventDetailTypeDefinition()}'"));
                }

                // Runs whatever the event checks found, so one node can report an event error and
                // an entity error together.
                if (retrieveEventParametersNode.EntityDefinition == null)
                {
                    validationResults.Add(CreateError(retrieveEventParametersNode, "An entity must be specified."));
                }
                else if (retrieveEventParametersNode.ProcessProperty == null)
                {
                    validationResults.Add(CreateError(retrieveEventParametersNode, "A process must be specified."));
                }
                else
                {
                    IProcessDefinition processDefinition = retrieveEventParametersNode.ProcessProperty.ProcessDefinition;

                    // When the definition is missing, the entity membership and parameter checks
                    // below are skipped.
                    if (processDefinition == null)
                    {
                        validationResults.Add(CreateError(retrieveEventParametersNode, $"The specified process '{retrieveEventParametersNode.ProcessProperty.Name}' does not exist."));
                    }

                    if (processDefinition != null)
                    {
                        // Membership is tested by process name, not by Id, so any same-named
                        // process property on the entity passes.
                        if (!retrieveEventParametersNode.EntityDefinition.ProcessProperties.Any(process => process.Name == retrieveEventParametersNode.ProcessProperty.Name))
                        {
                            var message = $"The specified process '{processDefinition}' is not present on entity '{retrieveEventParametersNode.EntityDefinition}'";
                            validationResults.Add(CreateError(retrieveEventParametersNode, message));
                        }

                        // Runs even when the membership check above added an error, so parameter
                        // errors are reported alongside it.
                        CreateInputParameterValidationResults(retrieveEventParametersNode, processDefinition, validationResults);
                    }
                }

                return validationResults;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating retrieve event parameters node " + processNode);
                // throw; keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Adds one error per mapping whose target variable's MemberName matches no input variable
        /// of the process. Example: targets Amount and Currency checked against inputs holding only
        /// Amount give a single error naming Currency.
        /// </summary>
        private void CreateInputParameterValidationResults(RetrieveEventParametersNode retrieveEventParametersNode, IProcessDefinition processDefinition, List<Validation.ValidationResult> validationResults)
        {
            Dictionary<IExpression, IVariableDefinition> expressionVariableMappings = retrieveEventParametersNode.RetrieveParameterMappings();

            if (expressionVariableMappings == null || !expressionVariableMappings.IsNotEmpty())
            {
                return;
            }

            IEnumerable<IVariableDefinition> inputVariableDefinitions = processDefinition.RetrieveInputVariables();

            // A process with no input variables yields no errors here, even when the node has
            // mappings.
            if (!inputVariableDefinitions.IsNotEmpty())
            {
                return;
            }

            foreach (var expressionVariableMapping in expressionVariableMappings)
            {
                IVariableDefinition targetVariableDefinition = expressionVariableMapping.Value;
                // Matching compares MemberName only; data types are not compared.
                IVariableDefinition inputVariableDefinition = inputVariableDefinitions.FirstOrDefault(variableDefinition => variableDefinition.MemberName == targetVariableDefinition.MemberName);

                if (inputVariableDefinition == null)
                {
                    validationResults.Add(CreateError(retrieveEventParametersNode, $"'{targetVariableDefinition}' is not a valid input variable on the process '{processDefinition}'"));
                }
            }
        }
    }
}
