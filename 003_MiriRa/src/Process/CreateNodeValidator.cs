/*
 * Validates a create node and returns every problem found as a list of results. The type to create
 * is checked first, and property assignments are checked only when that type exists, is not
 * missing and has initialization members. The dynamic type provider and the target variable are
 * then checked whatever the type checks found, so one call can report several errors. Any
 * exception is logged with the node and rethrown.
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
    public class CreateNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                // The cast throws if a node of another kind is passed, and the catch below logs
                // and rethrows it.
                var createNode = (CreateNode)processNode;
                var results = new List<ValidationResult>();

                if (createNode.TypeDefinition == null)
                {
                    results.Add(CreateError(processNode,"No type has been specified to create."));
                }
                else if (createNode.TypeDefinition.IsMissing())
                {
                    results.Add(CreateError(processNode, "Missing the item specified to create."));
                }
                else if (createNode.TypeDefinition.InitializationMembers.Any() && createNode.Properties != null)
                {
                    // Assignments with a null value are skipped entirely, so they are neither
                    // matched nor reported.
                    foreach (var assignmentItem in createNode.Properties.Where(assignmentItem => assignmentItem.Value != null))
                    {
                        // Names are compared as strings, and the first member with that name wins;
                        // the result is null when no member matches.
                        var property =
                          createNode.TypeDefinition.InitializationMembers.FirstOrDefault(
                            member => member.MemberName == Convert.ToString(assignmentItem.Name));
                        // An assignment named RawValue is accepted without any check, even when
                        // the type has no such member.
                        if (Convert.ToString(assignmentItem.Name) == "RawValue") continue;
                        if (property == null)
                        {
                            results.Add(CreateError(processNode, $"No property with the name \'{assignmentItem.Name}\' is found on the type \'{createNode.TypeDefinition.QualifiedName}\'"));
                        }
                        else
                        {
                            results.AddRange(ValidateExpression(assignmentItem.Value, createNode, false));
                            // The cast throws if the matched member is not a variable definition.
                            results.AddRange(ValidateAssignment((IVariableDefinition)property, assignmentItem.Value, createNode, false));
                        }
                    }
                }
                if (createNode.DynamicTypeProvider != null)
                {
                    results.AddRange(ValidateExpression(createNode.DynamicTypeProvider, createNode,false));
                }

                if (createNode.TargetVariable.IsNullOrEmpty())
                {
                    results.Add(CreateError(processNode, "No variable as been specified as the destination of the create."));
                }
                else
                {
                    // This runs even after an error was recorded for a null or missing type, since
                    // the chain above does not return early.
                    results.AddRange(ValidateAssignment(createNode.TargetVariable, createNode.TypeDefinition, createNode, false));
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating create node " + processNode);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
