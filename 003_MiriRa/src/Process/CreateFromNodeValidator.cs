/*
 * Checks a Create From node in two stages. First, each missing setting (source expression, target
 * type, target variable) adds its own error. Only when all three are present does the second stage
 * validate the expression, resolve the target variable by name and check the assignment. A
 * resolved variable is also added to ReadVariables. Exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
	public class CreateFromNodeValidator: NodeValidatorBase
	{
		public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
		{
			try
			{
				var validationResults = new List<ValidationResult>();
				var createFromNode = (CreateFromNode)processNode;

				// The three checks below do not stop at the first failure. For example, a node
				// with no expression and no target variable gets two errors, and the deeper checks
				// are skipped.
				bool variablesAreInvalid = false;

				if (createFromNode.FromExpression == null)
				{
					validationResults.Add(CreateError(processNode, "A source variable is required."));
					variablesAreInvalid = true;
				}

				if (createFromNode.CreateAsType == null)
				{
					validationResults.Add(CreateError(processNode, "A target data type is required."));
					variablesAreInvalid = true;
				}

				if (createFromNode.TargetVariable.IsNullOrEmpty())
				{
					validationResults.Add(CreateError(processNode, "A variable is required to hold the result of the expression."));
					variablesAreInvalid = true;
				}

				if (!variablesAreInvalid)
				{
					validationResults.AddRange(ValidateExpression(createFromNode.FromExpression, processNode));

					// The variable name is looked up as a string among the diagram context's
					// variable definitions. A member that is found but is not an
					// IVariableDefinition makes this cast throw.
					var variable = (IVariableDefinition)createFromNode.DiagramContextVariableDefinitions.Searcher.FindMember(Convert.ToString(createFromNode.TargetVariable));

					if (variable == null)
					{
						// A name that does not resolve produces an error, and no assignment check
						// is made.
						validationResults.Add(CreateError(processNode, string.Format("'{0}' is not a valid variable.", createFromNode.TargetVariable)));
					}
					else
					{
						validationResults.AddRange(ValidateAssignment(variable, createFromNode.FromExpression, processNode));
						ReadVariables.Add(variable);
					}
				}

				return validationResults;
			}

			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "validating create from node " + processNode);
				throw;
			}
		}
	}
}
