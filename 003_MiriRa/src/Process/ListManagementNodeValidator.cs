/*
 * Validates list management nodes. It first checks the destination expression and requires it to
 * be a list. Then, only when a modifier item is present, it checks that the item's type fits the
 * chosen action. All problems are collected into one result list instead of stopping at the first.
 * A node without a destination produces an empty list.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class ListManagementNodeValidator : NodeValidatorBase
    {
        public override IEnumerable<ValidationResult> Validate(IProcessNode processNode)
        {
            try
            {
                var validationResults = new List<ValidationResult>();

                var node = (ListManagementNode) processNode;

                if (node.DestinationListVariable != null)
                {
                    validationResults.AddRange(ValidateExpression(node.DestinationListVariable, processNode, false));

                    // The modifier item is validated only when the destination really is a list,
                    // because its element type is needed for the comparisons below.
                    if (!node.DestinationListVariable.DataType.IsList())
                    {
                        validationResults.Add(CreateError(processNode,
                            "The variable '" + node.DestinationListVariable + "' must be a list."));
                    }
                    else if (node.ListModifierItem != null)
                    {
                        validationResults.AddRange(ValidateExpression(node.ListModifierItem, processNode, false));

                        // Action types not listed in this switch get expression validation only,
                        // with no type compatibility check.
                        switch (node.ListActionType)
                        {
                            // Single-item actions compare the destination's element type with the
                            // item's own type, for example a list of X against an X.
                            case ListActionType.Add:
                            case ListActionType.Remove:
                            case ListActionType.Merge:
                                if (!TypeDefinitionService.Current.AreDataTypesCompatible(
                                    node.DestinationListVariable.DataType.InnerTypeDefinition,
                                    node.ListModifierItem.DataType, node.OperatingContext,
                                    processNode.DiagramContext.ProcessDefinition.Classification))
                                {
                                    var uxErrorMessage = string.Format(
                                        "Cannot apply the variable '{0}' of type '{1}' to a list of type '{2}'",
                                        node.ListModifierItem,
                                        node.ListModifierItem.DataType.QualifiedName,
                                        node.DestinationListVariable.DataType.InnerTypeDefinition.QualifiedName);

                                    validationResults.Add(CreateError(processNode, uxErrorMessage));
                                }

                                break;

                            // Range actions need the modifier to be a list too, and its element
                            // type is compared with the destination's element type. Both the
                            // not-a-list error and the compatibility error can be reported for the
                            // same node.
                            case ListActionType.AddRange:
                            case ListActionType.MergeRange:
                            case ListActionType.Replace:

                                if (!node.ListModifierItem.DataType.IsList())
                                {
                                    validationResults.Add(CreateError(processNode, "The variable '" +
                                        node.ListModifierItem +
                                        "' must be a list."));
                                }

                                if (!TypeDefinitionService.Current.AreDataTypesCompatible(
                                    node.DestinationListVariable.DataType.InnerTypeDefinition,
                                    node.ListModifierItem.DataType.InnerTypeDefinition, node.OperatingContext,
                                    processNode.DiagramContext.ProcessDefinition.Classification))
                                {
                                    var uxErrorMessage = string.Format(
                                        "Cannot operate on the list '{0}' of type '{1}' with a list of type '{2}'",
                                        node.ListModifierItem,
                                        node.ListModifierItem.DataType.InnerTypeDefinition.QualifiedName,
                                        node.DestinationListVariable.DataType.InnerTypeDefinition.QualifiedName);

                                    validationResults.Add(CreateError(processNode, uxErrorMessage));
                                }

                                break;
                        }
                    }
                }

                return validationResults;
            }
            catch (Exception e)
            {
                // The exception is logged with the node's text and then rethrown unchanged.
                ExceptionLogger.LogException(e, "validating decision node " + processNode);
                throw;
            }
        }
    }
}
