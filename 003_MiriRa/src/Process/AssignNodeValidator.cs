/*
 * Checks an assign node's assignments and collects every problem into one list instead of stopping
 * at the first. A missing or empty list gives a single error. Otherwise each assignment is checked
 * for a name, then a value, and then passed to the base class's expression and assignment checks,
 * with enumeration values handled apart. Any exception is logged and rethrown.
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
    /// <summary>
    ///     Validates <see cref="AssignNode" />
    /// </summary>
    /// <seealso cref="MiriRa.Process.NodeValidatorBase" />
    public class AssignNodeValidator : NodeValidatorBase
    {
        /// <summary>
        ///     Validates the specified node
        /// </summary>
        /// <param name="processNode">The node to be validated</param>
        /// <returns>
        ///     A sequence of <see cref="ValidationResult" /> indicating the issues that have been found.
        /// </returns>
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var result = new List<ValidationResult>();

                var assignNode = (AssignNode)processNode;
                // Null and empty are treated alike, so a node with no assignments yields exactly
                // one error and the loop never runs.
                if (assignNode.Assignments == null || !assignNode.Assignments.Any())
                {
                    result.Add(CreateError(processNode, "No assignments are defined."));
                }
                else
                {
                    foreach (var assignment in assignNode.Assignments)
                    {
                        // A name that converts to null, empty or whitespace counts as missing. The
                        // continue keeps that entry out of the checks below, so it reports one
                        // error only.
                        if (string.IsNullOrWhiteSpace(Convert.ToString(assignment.Name)))
                        {
                            result.Add(CreateError(processNode, "Cannot create an assignment with no name."));
                            continue;
                        }

                        if (assignment.Value == null)
                        {
                            result.Add(CreateError(processNode, string.Format("Cannot assign an empty value to '{0}'.", assignment.Name)));
                            continue;
                        }

                        // An enumeration value is checked only when its text starts with
                        // TranslationKeys, and then against a text type instead of its own data
                        // type. Any other enumeration value passes with no checks.
                        if (assignment.Value is SystemEnumerationExpression enumerationExpression)
                        {
                            if (Convert.ToString(enumerationExpression).StartsWith("TranslationKeys"))
                            {
                                result.AddRange(ValidateExpression(assignment.Value, assignNode, false).Union(ValidateAssignment(assignment.Name, new TextTypeDefinition(), assignNode, true)));
                            }

                            continue;
                        }

                        result.AddRange(ValidateExpression(assignment.Value, assignNode, false).Union(ValidateAssignment(assignment.Name, assignment.Value.DataType, assignNode, true)));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating assignment node " + processNode);
                throw;
            }
        }
    }
}
