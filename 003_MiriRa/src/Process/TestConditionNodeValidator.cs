/*
 * Validates a test condition node and collects every problem instead of stopping at the first one.
 * It reports a missing name and a missing or empty expression set. Otherwise, it converts each
 * boolean expression against the diagram's variable definitions and gathers the results of
 * validating it. When a diagram variable matches the node's name, that variable is added to the
 * base WrittenVariables. Exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System.Diagnostics.CodeAnalysis;
using MiriRa.Expression;

namespace MiriRa.Process
{
    /// <summary>
    /// a class that provides validation for a process node.
    /// </summary>
    public class TestConditionNodeValidator : NodeValidatorBase
    {
        /// <summary>
        /// Validates a specific process node.
        /// </summary>
        /// <param name="processNode">The process node.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "This function's complexity will be revealed during Cyclomatic complexity analysis.")]
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var results = new List<ValidationResult>();

                var testConditionNode = (TestConditionNode) processNode;

                if (testConditionNode.Name.IsNullOrEmpty())
                {
                    results.Add(CreateError(processNode, "A test condition name must be specified."));
                }

                if (testConditionNode.BooleanExpressions == null
                    || !testConditionNode.BooleanExpressions.Any())
                {
                    // The name is interpolated as it stands, so the message shows empty quotes
                    // when the name check above also failed.
                    results.Add(CreateError(processNode, $"No variables are defined for test condition '{testConditionNode.Name}'."));
                }
                else
                {
                    foreach (BooleanExpression expression in testConditionNode.BooleanExpressions)
                    {
                        results.AddRange(ValidateExpression(expression.ToExpression(processNode.DiagramContext.VariableDefinitions, processNode.OperatingContext),
                            processNode, false));
                    }
                }

                // The match is an exact, case-sensitive string comparison, and only the first
                // matching variable is taken.
                var testConditionVariable = processNode.DiagramContext.VariableDefinitions.FirstOrDefault(variable => variable.MemberName == testConditionNode.Name);

                if (testConditionVariable != null)
                {
                    // Nothing is recorded when no diagram variable carries the node's name, for
                    // example when the name is unset.
                    WrittenVariables.Add(testConditionVariable);
                }

                return results;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "validating test condition node " + processNode);

                throw;
            }
        }
    }
}
