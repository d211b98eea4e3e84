/*
 * Validates save nodes by warning when no entity expression is given. For each expression it adds
 * the results of expression validation, plus an error unless the expression evaluates to a single
 * entity. Nodes of any other type yield an empty result.
 */
using Renravel.Common;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    public class SaveNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var validationResults = new List<ValidationResult>();

                if (processNode is SaveNode saveNode)
                {
                    // An empty list produces only a warning, not an error.
                    if (!saveNode.EntityExpressions.Any())
                    {
                        var result = ValidationResult.CreateWarning(processNode.DiagramContext.ProcessDefinition, saveNode, "At least one entity must be specified.");
                        validationResults.Add(result);
                    }

                    foreach (var entityExpression in saveNode.EntityExpressions)
                    {
                        validationResults.AddRange(ValidateExpression(entityExpression, processNode, false));

                        // Rejects both non-entity types and lists, so a list of entities fails
                        // just as a number would.
                        if (!entityExpression.DataType.IsEntity() || entityExpression.DataType.IsList())
                        {
                            var result = ValidationResult.CreateError(processNode.DiagramContext.ProcessDefinition, saveNode, "Invalid expression '" + entityExpression + "': Expression must represent a single entity.");
                            validationResults.Add(result);
                        }
                    }
                }
                return validationResults;
            }
            catch (Exception exception)
            {
                // Any exception is logged with the node and rethrown.
                exception.LogException("validating save node " + processNode);
                throw;
            }
        }
    }
}
