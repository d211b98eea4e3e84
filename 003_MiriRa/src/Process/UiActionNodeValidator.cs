/*
 * Validates a UI action node. It gathers the node's expressions and records each one whose text
 * names a diagram variable as a read variable. When a behavior process is set, it checks each
 * behavior parameter against that process's input variables. Any exception is logged with the node
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class UiActionNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var validationResult = new List<ValidationResult>();
                // A node of another type makes this cast throw; the catch below logs that
                // exception and rethrows it.
                var node = (UiActionNode)processNode;

                // Handle expressions
                var expressions = new List<Expression.IExpression>(node.StaticUiParameters.AsNullSafe()
                    .Select(parameter => parameter.Value.ValueExpression));
                // Null expressions are not filtered out; Convert.ToString turns each null into an
                // empty string before the lookup.
                expressions.Add(node.DynamicUiParametersExpression);
                expressions.Add(node.ValueExpression);
                expressions.Add(node.ViewElementsExpression);
                expressions.Add(node.FileExpression);
                expressions.Add(node.FilesExpression);
                expressions.Add(node.ViewElementExpression);
                expressions.Add(node.SelectedViewElementIdSuffixExpression);

                foreach (var qualifiedName in expressions.Select(Convert.ToString))
                {
                    // A found member that is not an IVariableDefinition makes this cast throw.
                    var foundVariable = (TypeDefinition.IVariableDefinition)processNode.DiagramContext.VariableDefinitions.Searcher.FindMember(qualifiedName);
                    if (foundVariable != null)
                    {
                        ReadVariables.Add(foundVariable);
                    }
                }

                if (node.BehaviorProcessProperty != null)
                {
                    var variableDefinitions = node.BehaviorProcessProperty.ProcessDefinition.RetrieveInputVariables();
                    foreach (var parameter in node.BehaviorParameters)
                    {
                        // The first input variable whose MemberName equals the parameter name's
                        // string form is used.
                        var matchingDefinition = variableDefinitions.FirstOrDefault(variableDefinition =>
                            variableDefinition.MemberName == Convert.ToString(parameter.Name));

                        // An unknown name adds an error, and the loop goes on to check the
                        // remaining parameters.
                        if (matchingDefinition == null)
                        {
                            validationResult.Add(CreateError(processNode,
                                $"'{parameter.Name}' is not a valid input variable on the process '{node.BehaviorProcessProperty.ProcessDefinition.QualifiedName}'"));
                        }
                        else
                        {
                            // A known parameter without a value gets no checks and produces no
                            // error.
                            if (parameter.Value != null)
                            {
                                validationResult.AddRange(ValidateExpression(parameter.Value, processNode,
                                    false));
                                validationResult.AddRange(ValidateAssignment(matchingDefinition, parameter.Value, processNode,
                                    false));
                            }
                        }
                    }
                }
                // The list is empty when no behavior process is set or every parameter passed.
                return validationResult;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating ui action node "+processNode);
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
    }
}
