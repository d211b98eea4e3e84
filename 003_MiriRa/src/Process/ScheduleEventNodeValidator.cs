/*
 * Checks a schedule event node and returns every problem found as a list of errors and warnings,
 * rather than stopping at the first one. The entity source, the scheduled process and its input
 * assignments are checked in a chain, because finding the process and checking assignments both
 * need the source and the process to be present. The effective date and the optional user variable
 * are then checked on their own. Any exception is logged with the node and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
   public class ScheduleEventNodeValidator : NodeValidatorBase
   {
      public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
      {
         try
         {
            // The cast throws for any other node type, and the catch below logs that exception and
            // rethrows it.
            var scheduleEventNode = (ScheduleEventNode)processNode;
            var result = new List<ValidationResult>();

            // Without a source, none of the process or input checks run, and only the
            // missing-entity error is reported for this part.
            if (scheduleEventNode.EventSourceVariable != null)
            {
               result.AddRange(ValidateExpression(scheduleEventNode.EventSourceVariable, processNode));

               // A null data type is reported as not being an entity, and checking goes on so that
               // all problems are reported together.
               if (scheduleEventNode.EventSourceVariable.DataType == null || !scheduleEventNode.EventSourceVariable.DataType.IsEntity())
               {
                  result.Add(CreateError(processNode,
                     $"the specified entity '{scheduleEventNode.EventSourceVariable}' must be of type entity."));
               }

               if (scheduleEventNode.ProcessProperty == null)
               {
                  result.Add(CreateError(processNode, "A process must be specified."));
               }
               else
               {
                  var processDefinition = scheduleEventNode.ProcessProperty.ProcessDefinition;
                  // When the definition does not resolve, this error is added and no input checks
                  // are made, since those need the definition's variables.
                  if (processDefinition == null)
                  {
                     result.Add(CreateError(processNode,
                        $"The specified process '{scheduleEventNode.ProcessProperty.Name}' does not exist."));
                  }

                  if (processDefinition != null)
                  {
                     // Processes are matched by name, not by identity. A source that is not an
                     // entity adapter, such as a non-entity type reported above, skips this check.
                     var entityTypeDefinition = scheduleEventNode.EventSourceVariable.DataType as EntityTypeDefinitionAdapter;
                     if (entityTypeDefinition != null && entityTypeDefinition.ProcessDefinitions.All(
                            process => process.Name != scheduleEventNode.ProcessProperty.Name))
                     {
                        result.Add(CreateError(processNode,
                           $"The specified process '{processDefinition}' is not present on entity '{entityTypeDefinition.ModelDefinition}'"));
                     }

                     // Input checks still run after the not-on-entity error above. The filters
                     // below keep only the Input and InputOutput kinds from this list.
                     var inputVariables =
                        processDefinition.RetrieveInputOutputVariables(); // input or inputoutput variables

                     // validate input variables
                     if (scheduleEventNode.InputVariableAssignments != null &&
                         scheduleEventNode.InputVariableAssignments.Any())
                     {
                        // missing input variables which have not been assigned
                        foreach (var variableDefinition in inputVariables.Where(variableDefinition =>
                           variableDefinition.VariableType == VariableDefinition.VariableType.Input ||
                           variableDefinition.VariableType == VariableDefinition.VariableType.InputOutput))
                        {
                           // A variable counts as unassigned when no key has its member name, or
                           // when the first matching key maps to null, and optional variables are
                           // exempt. For example, a required 'amount' mapped to null yields a
                           // warning, not an error. These warnings only appear when at least one
                           // assignment exists, because an empty or null map skips every input
                           // check.
                           if (scheduleEventNode.InputVariableAssignments
                                  .Where(keyValuePair => keyValuePair.Key.MemberName == variableDefinition.MemberName)
                                  .Select(keyValuePair => keyValuePair.Value)
                                  .FirstOrDefault() == null
                               && !variableDefinition.IsOptional)
                           {
                              result.Add(CreateWarning(processNode,
                                 $"Input variable '{variableDefinition.MemberName}' for execution of behavior '{processDefinition.Name}' does not have a value assigned."));
                           }
                        }

                        // validate the assignments
                        foreach (var keyValuePair in scheduleEventNode.InputVariableAssignments)
                        {
                           var variableDefinition = keyValuePair.Key;
                           var assignment = keyValuePair.Value;

                           // check if input variable can be founded in process definition
                           if (inputVariables.FirstOrDefault(inputVariable =>
                                  (inputVariable.VariableType == VariableDefinition.VariableType.Input ||
                                   inputVariable.VariableType == VariableDefinition.VariableType.InputOutput) &&
                                  inputVariable.MemberName == keyValuePair.Key.MemberName) == null)
                           {
                              result.Add(CreateError(processNode,
                                 $"'{variableDefinition}' is not a valid input variable on the process '{processDefinition}'"));
                              // Skipping here keeps the expression of an unknown variable from
                              // being validated against a definition the process does not have.
                              continue;
                           }

                           // Null assignments are covered by the missing-value warnings above and
                           // are not validated as expressions.
                           if (assignment != null)
                           {
                              result.AddRange(ValidateExpression(assignment, processNode));
                              result.AddRange(ValidateAssignment(variableDefinition, assignment, processNode));
                           }
                        }
                     }
                  }
               }
            }
            else
            {
               result.Add(CreateError(processNode, "An entity must be specified."));
            }

            if (scheduleEventNode.EffectiveDate != null)
            {
               result.AddRange(ValidateExpression(scheduleEventNode.EffectiveDate, processNode));

               // The test is made on what StripNullable returns for the expression's type, and
               // that result must be a DateTypeDefinition.
               if (!(StripNullable(scheduleEventNode.EffectiveDate.DataType) is DateTypeDefinition))
               {
                  result.Add(CreateError(processNode, "Effective date must be of type Date."));
               }
            }
            else
            {
               result.Add(CreateError(processNode, "An effective date must be specified."));
            }

            // userVariable validation 
            if (scheduleEventNode.UserVariable != null)
            {
               // The user variable is optional, but when it is present it must be a valid
               // expression of an entity type.
               result.AddRange(ValidateExpression(scheduleEventNode.UserVariable, processNode));

               if (!scheduleEventNode.UserVariable.DataType.IsEntity())
               {
                  result.Add(CreateError(processNode,
                     $"the specified user variable '{scheduleEventNode.UserVariable}' must be an entity."));
               }
            }

            return result;
         }
         catch (Exception exception)
         {
            exception.LogException($"validating schedule event node {processNode}");
            // A bare throw rethrows the original exception with its stack trace after logging.
            throw;
         }
      }
   }
}
