/*
 * Validates a Delete node. An empty entity list produces a warning, not an error. Every entity
 * expression is validated, and an error is added for each expression whose data type is not an
 * entity or is a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
	public class DeleteNodeValidator: NodeValidatorBase
	{
		public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
		{
			try
			{
				List<ValidationResult> validationResults = new List<ValidationResult>();

				DeleteNode deleteNode = (DeleteNode)processNode;
				// Casting a null processNode yields null, so this check skips all validation and
				// returns an empty result list.
				if (deleteNode != null)
				{
					if (!deleteNode.EntityExpressions.Any())
					{
						ValidationResult result = ValidationResult.CreateWarning(processNode.DiagramContext.ProcessDefinition,
						                                                         deleteNode,
						                                                         "At least one entity must be specified.");

						validationResults.Add(result);
					}

					foreach (IExpression expression in deleteNode.EntityExpressions)
					{
						validationResults.AddRange(ValidateExpression(expression, processNode, false));
						// For example, an expression typed as a list of entities fails here,
						// because it does not represent a single entity.
						if (!expression.DataType.IsEntity() || expression.DataType.IsList())
						{
							ValidationResult result = ValidationResult.CreateError(processNode.DiagramContext.ProcessDefinition,
							                                                      deleteNode,
							                                                      "Invalid expression '" + expression + "': Expression must represent a single entity.");
							validationResults.Add(result);
						}
					}
				}

				return validationResults;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "validating delete node " + processNode);
				throw;
			}
		}
	}
}
