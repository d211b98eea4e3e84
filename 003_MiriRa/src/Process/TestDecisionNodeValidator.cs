/*
 * Checks that a test decision node has a condition variable and that the variable's data type is a
 * TestTypeDefinition. Both problems are returned as validation errors instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
	public class TestDecisionNodeValidator : NodeValidatorBase
	{
		public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
		{
			try
			{
				var validationResults = new List<ValidationResult>();
				var testNode = (TestDecisionNode)processNode;
				if (testNode.TestConditionVariable == null)
				{
					validationResults.Add(CreateError(processNode, "A condition must be specified."));
				}
				else
				{
					// The variable is recorded as read even when the type check below then fails.
					ReadVariables.Add(testNode.TestConditionVariable);

					if (!(testNode.TestConditionVariable.DataType is TestTypeDefinition))
					{
						validationResults.Add(CreateError(processNode, $"The condition '{testNode.TestConditionVariable.VariableId}' must be of type Test Condition."));
					}
				}

				return validationResults;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "validating test decision node " + processNode);
				throw;
			}
		}
	}
}
