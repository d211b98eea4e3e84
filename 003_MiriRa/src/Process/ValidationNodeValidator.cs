/*
 * Checks a validation node before it is used: the node must hold at least one validation, and each
 * validation must hold at least one condition. Every condition is turned into an expression and
 * checked, and all problems found are collected into one list.
 */
using Renravel.Common;
using MiriRa.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents the node validator for <see cref="ValidationNode"/> instances.
    /// </summary>
    public class ValidationNodeValidator : NodeValidatorBase
    {
        /// <summary>
        /// Perform process node-specific validation, returning the resulting <see cref="ValidationResult"/> instance.
        /// </summary>
        /// <param name="processNode">The source <see cref="IProcessNode"/> that is to be validated.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> of type <see cref="ValidationResult"/>.</returns>
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var result = new List<ValidationResult>();
                // The cast throws for any other node type; the catch below logs that and rethrows
                // it.
                var validationNode = (ValidationNode)processNode;

                // Null is tested before Any(), so a node with no list gets one error instead of an
                // exception.
                if(validationNode.Validations == null || !validationNode.Validations.Any())
                    result.Add(CreateError(processNode, "No validations are defined."));
                else
                {
                    foreach (var validation in validationNode.Validations)
                    {
                        // The error names the validation, e.g. "No conditions are defined for
                        // validation 'AgeCheck'."
                        if (validation.Conditions == null || !validation.Conditions.Any())
                            result.Add(CreateError(processNode, string.Format("No conditions are defined for validation '{0}'.", validation.Name)));
                        else
                        {
                            foreach (var expression in validation.Conditions)
                            {
                                // Conditions are built from the diagram context's variable
                                // definitions and the node's own operating context.
                                result.AddRange(ValidateExpression(expression.ToExpression(processNode.DiagramContext.VariableDefinitions, processNode.OperatingContext), processNode, false));
                            }
                        }
                    }
                }

                // An empty list means no problems were found.
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating validation node " + processNode);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
