/*
 * Checks a run-event process node and returns its problems as a list of ValidationResult instead
 * of throwing. Validate dispatches on RunEventType to a per-type check and then always checks the
 * user variable. The per-type checks add errors to one shared list, and validateInputVariables can
 * also add warnings. Entity and View resolve the node's process property to a process definition
 * and compare the node's input assignments with that process's input variables; Entity also
 * requires an effective date. Unexpected exceptions are logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    #region RunEventNodeValidator

    public class RunEventNodeValidator : NodeValidatorBase
    {
        #region IProcessNodeValidator Members

        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                List<ValidationResult> results = new List<ValidationResult>();
                RunEventNode runEventNode = (RunEventNode) processNode;

                // An unrecognized RunEventType skips the per-type checks but still gets the user
                // check.
                switch (runEventNode.RunEventType)
                {
                    case RunEventType.Entity:
                        validateEntity(runEventNode, results);
                        break;

                    case RunEventType.View:
                        validateView(runEventNode, results);
                        break;

                    case RunEventType.All:
                        validateAll(runEventNode, results);
                        break;
                }

                validateUser(runEventNode, results);

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating run event node " + processNode);
                // Rethrows the original exception with its stack trace after logging it.
                throw;
            }
        }

        #endregion

        /// <summary>
        /// A missing user gives one error. Otherwise the user expression's own results are added,
        /// and its data type must be an entity.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateUser(RunEventNode runEventNode, List<ValidationResult> results)
        {
            if (runEventNode.UserVariable == null)
            {
                results.Add(CreateError(runEventNode, "A user must be specified."));
            }
            else
            {
                results.AddRange(ValidateExpression(runEventNode.UserVariable, runEventNode));

                if (!runEventNode.UserVariable.DataType.IsEntity())
                {
                    results.Add(CreateError(runEventNode,
                          $"the specified user variable '{runEventNode.UserVariable}' must be an entity."));
                }
            }
        }

        /// <summary>
        /// Stops at the first missing view or process property. A process property whose
        /// ProcessDefinition is null gives an error and skips the view membership check and the
        /// input checks.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateView(RunEventNode runEventNode, List<ValidationResult> results)
        {
            if (runEventNode.ViewDefinition == null)
            {
                results.Add(CreateError(runEventNode, "A view must be specified."));
                return;
            }

            if (runEventNode.ProcessProperty == null)
            {
                results.Add(CreateError(runEventNode, "A process must be specified."));
                return;
            }

            IProcessDefinition behaviorService = runEventNode.ProcessProperty.ProcessDefinition;
            if (behaviorService == null)
            {
                results.Add(CreateError(runEventNode,
                    $"The specified process '{runEventNode.ProcessProperty.Name}' does not exist."));
            }

            if (behaviorService != null)
            {
                // The view must list a process property with the same Id as the node's. If it
                // doesn't, the error is added but the input variables are still checked.
                ProcessEntityDefinitionProperty targetProperty = runEventNode.ViewDefinition.ProcessProperties
                    .FirstOrDefault(property => Equals(property.Id, runEventNode.ProcessProperty.Id));
                if (targetProperty == null)
                {
                    results.Add(CreateError(runEventNode,
                        $"The specified process '{behaviorService}' is not present on the view '{runEventNode.ViewDefinition}'"));
                }

                validateInputVariables(runEventNode, behaviorService, runEventNode, results);
            }
        }

        /// <summary>
        /// Unlike validateView, a missing event source does not end the method. It skips the type
        /// and process checks but still reaches validateEffectiveDate, so an Entity node can report
        /// both a missing source and a missing date.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateEntity(RunEventNode runEventNode, List<ValidationResult> results)
        {
            if (runEventNode.EventSourceVariable == null)
            {
                results.Add(CreateError(runEventNode, "An event source must be specified."));
            }
            else
            {
                results.AddRange(ValidateExpression(runEventNode.EventSourceVariable, runEventNode));

                if (runEventNode.EventSourceVariable.DataType == null || !runEventNode.EventSourceVariable.DataType.IsEntity())
                {
                    results.Add(CreateError(runEventNode,
                        $"the specified entity '{runEventNode.EventSourceVariable}' must be of type entity."));
                }

                if (runEventNode.ProcessProperty == null)
                {
                    results.Add(CreateError(runEventNode, "A process must be specified."));
                }
                else
                {
                    IProcessDefinition process = runEventNode.ProcessProperty.ProcessDefinition;
                    if (process == null)
                    {
                        results.Add(CreateError(runEventNode,
                            $"The specified process '{runEventNode.ProcessProperty.Name}' does not exist."));
                    }

                    if (process != null)
                    {
                        // A data type that is not an entity skips the membership check; the
                        // IsEntity check above has already reported it.
                        EntityTypeDefinitionAdapter entityReferenceDefinition = runEventNode.EventSourceVariable.DataType as EntityTypeDefinitionAdapter;
                        // Membership is matched by process Name here, whereas validateView matches
                        // by Id. All returns true on an empty ProcessDefinitions, so an entity
                        // with no processes reports the process as absent.
                        if (entityReferenceDefinition != null && entityReferenceDefinition.ProcessDefinitions.All(p => p.Name != runEventNode.ProcessProperty.Name))
                        {
                            string message = $"The specified process '{process}' is not present on entity '{entityReferenceDefinition.ModelDefinition}'";
                            results.Add(CreateError(runEventNode, message));
                        }

                        // Input variables are checked even when the membership error was just
                        // added.
                        validateInputVariables(runEventNode, process, runEventNode, results);
                    }
                }
            }

            validateEffectiveDate(runEventNode, results);
        }

        /// <summary>
        /// Checks only the event source, in the same way as for Entity, with no process, input or
        /// effective-date checks.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateAll(RunEventNode runEventNode, List<ValidationResult> results)
        {
            if (runEventNode.EventSourceVariable == null)
            {
                results.Add(CreateError(runEventNode, "An event source must be specified."));
                return;
            }

            results.AddRange(ValidateExpression(runEventNode.EventSourceVariable, runEventNode));

            if (runEventNode.EventSourceVariable.DataType == null || !runEventNode.EventSourceVariable.DataType.IsEntity())
            {
                results.Add(CreateError(runEventNode,
                    $"the specified entity '{runEventNode.EventSourceVariable}' must be of type entity."));
            }
        }

        /// <summary>
        /// A null EffectiveDate ends the method after one error. Otherwise the type test runs on
        /// StripNullable of the date's data type, and the result must be a DateTypeDefinition.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateEffectiveDate(RunEventNode runEventNode, List<ValidationResult> results)
        {
            if (runEventNode.EffectiveDate == null)
            {
                results.Add(CreateError(runEventNode, "An effective date must be specified."));
                return;
            }

            results.AddRange(ValidateExpression(runEventNode.EffectiveDate, runEventNode));

            if (!(StripNullable(runEventNode.EffectiveDate.DataType) is DateTypeDefinition))
            {
                results.Add(CreateError(runEventNode, "Effective date must be of type Date."));
            }
        }

        /// <summary>
        /// Compares the node's input assignments, keyed by variable definition, with the process's
        /// Input and InputOutput variables, matching by MemberName. Nothing is checked when there
        /// are no assignments, so a required input then gets no warning. Example: a required amount
        /// and an optional note, with assignments {amount: null, extra: x}, give a warning for
        /// amount, an error for extra, and nothing for note.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validateInputVariables(IProcessNode node, IProcessDefinition process, RunEventNode runEventNode, List<ValidationResult> results)
        {
            // Where is deferred, so criterias is filtered again each time it is enumerated below.
            IEnumerable<IVariableDefinition> criterias = process.RetrieveInputOutputVariables()
                                                                       .Where(
                                                                           variableDefinition =>
                                                                           variableDefinition.VariableType == VariableType.Input ||
                                                                           variableDefinition.VariableType == VariableType.InputOutput);

            if ( runEventNode.InputVariableAssignments != null && runEventNode.InputVariableAssignments.Any() )
            { 
                foreach ( IVariableDefinition variableDefinition in criterias)
                {
                    // A missing key and a key mapped to a null expression both count as
                    // unassigned. Only non-optional variables are reported, and as warnings rather
                    // than errors.
                    if ( runEventNode.InputVariableAssignments.Where(
                                                   keyValuePair => keyValuePair.Key.MemberName == variableDefinition.MemberName)
                                               .Select(keyValuePair => keyValuePair.Value)
                                               .FirstOrDefault() == null &&
                       !variableDefinition.IsOptional)
                    {
                        string message = $"Input variable '{variableDefinition.MemberName}' for execution of behavior '{process.Name}' does not have a value assigned.";
                        results.Add(CreateWarning(node, message));
                    }
                }

                IDictionary<IVariableDefinition, IExpression> inputVariableAssignments = runEventNode.InputVariableAssignments;

                foreach (KeyValuePair<IVariableDefinition, IExpression> criteriaUserVariableKeyValuePair in inputVariableAssignments)
                {
                    IVariableDefinition criteriaVariableDefinition = criteriaUserVariableKeyValuePair.Key;
                    IExpression variableExpression = criteriaUserVariableKeyValuePair.Value;

                    // An assignment key with no Input or InputOutput variable of the same name on
                    // the process is an error.
                    IVariableDefinition inputVariableDefinition = criterias.FirstOrDefault(variableDefinition => variableDefinition.MemberName == criteriaVariableDefinition.MemberName);
                    if ( inputVariableDefinition == null )
                    {
                        results.Add(CreateError(node, $"'{criteriaVariableDefinition}' is not a valid input variable on the process '{process}'"));
                    }
                    else
                    {
                        // A null expression is skipped here; the first loop has already warned if
                        // the variable is required.
                        if (variableExpression != null)
                        {
                            results.AddRange(ValidateExpression(variableExpression, node));
                            // The assignment is checked against the assignment's own key
                            // definition, not against the matching process variable found above.
                            results.AddRange(ValidateAssignment(criteriaVariableDefinition, variableExpression, node));
                        }
                    }
                }
            }
        }

        #region Initialization

        [SuppressMessage("ReSharper", "UseStringInterpolation")]
        public RunEventNodeValidator()
        {
        }

        #endregion
    }
    #endregion
}
