/*
 * Checks every input/output variable declared on a start node and returns the collected validation
 * errors, or an empty list when there are none. Identity-token variables are type-checked only in
 * ExposureCenter projects, against the identity data type that TypeDefinitionService reports.
 * Other variables are type-checked only when they are OverridableVariableDefinition instances, by
 * comparing their current type with their original type. Every variable's name is then checked by
 * the base ValidateVariableName. The checks read ProjectDefinition.Current and
 * TypeDefinitionService.Current, and any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.Process
{
    /// <summary>
    /// A class that provides validation for a process node.
    /// </summary>
    public class StartNodeValidator : NodeValidatorBase
    {
        /// <summary>
        /// Validates a specific process node.
        /// </summary>
        /// <param name="processNode">The process node.</param>
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                List<ValidationResult> errors = new List<ValidationResult>();

                // The cast throws if the node is not a StartNode, and the catch below logs and
                // rethrows that exception.
                StartNode startNode = (StartNode) processNode;
                
                // A null or empty variable collection skips all checks and yields an empty result.
                if (startNode.InputOutputVariableDefinitions != null &&
                    startNode.InputOutputVariableDefinitions.Count > 0)
                {
                    foreach (IVariableDefinition inputOutputVariableDefinition in startNode.InputOutputVariableDefinitions)
                    {
                        if (inputOutputVariableDefinition.IsIdentityToken)
                        {
                            // In any other project type, identity-token variables get no type
                            // check, only the name check below.
                            if (
                                ProjectDefinition.Current.ProjectType == ProjectType.ExposureCenter &&
                                !TypeDefinitionService.Current.IsIdentityDataType(
                                    inputOutputVariableDefinition.DataType, ProjectDefinition.Current.Context))
                            {
                                var errorMessage = string.Format(@"Type '{0}' of variable '{1}' is not the same as Type of Identity Entity or Data Contract.",
                                                                             inputOutputVariableDefinition.DataType.Name,
                                                                             inputOutputVariableDefinition.MemberName);
                                errors.Add(CreateError(processNode, errorMessage));
                            }
                        }
                        else
                        {
                            // Non-overridable variables have no original type to compare against,
                            // so they get only the name check.
                            var overridableVariableDefinition = inputOutputVariableDefinition as OverridableVariableDefinition;

                            // The original type is passed first and the current type second,
                            // together with the process classification, which can affect which
                            // types count as compatible.
                            if (overridableVariableDefinition != null &&
                                !TypeDefinitionService.Current.AreDataTypesCompatible(
                                    overridableVariableDefinition.OriginalDataType,
                                    overridableVariableDefinition.DataType, ProjectDefinition.Current.Context,
                                    processNode.DiagramContext.ProcessDefinition.Classification))
                            {
                                var errorMessage = string.Format(
                                    @"Type '{0}' of variable '{1}' is incompatible with original type '{2}'.",
                                    overridableVariableDefinition.DataType.Name,
                                    overridableVariableDefinition.MemberName,
                                    overridableVariableDefinition.OriginalDataType.Name);

                                errors.Add(CreateError(processNode, errorMessage));
                            }
                        }

                        // This runs for each variable whichever branch it took, so one variable
                        // can add both a type error and name errors.
                        errors.AddRange(ValidateVariableName(inputOutputVariableDefinition.MemberName, processNode));
                    }

                }

                return errors;
            }
            catch (Exception exception)
            {
                // The throw below is a bare rethrow, so callers still receive the original
                // exception with its stack trace.
                ExceptionLogger.LogException(exception, "validating start node " + processNode);

                throw;
            }
        }
    }
}
