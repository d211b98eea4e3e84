/*
 * Provides the list-specific pieces that the generic lookup validator needs for list lookup nodes.
 * These are a fixed placeholder, the list's element type as the variable type, and a source check
 * that records the read variable and requires a target variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
    public class ListLookupNodeValidator : VariableOriginatingLookupNodeValidator<ListLookupNode>
    {
        protected override string GetVariablePlaceholder(ListLookupNode lookupNode)
        {
            return "ZZZListLookupAccessorPlaceHolderZZZ";
        }

        protected override ITypeDefinition GetVariableType(ListLookupNode lookupNode)
        {
            // The lookup variable has the element type of the source list, so a list of X yields
            // X.
            return lookupNode.Source.DataType.InnerTypeDefinition;
        }

        protected override bool ValidateLookupSource(ListLookupNode lookupNode, List<ValidationResult> validationResults)
        {
            var sourceString = Convert.ToString(lookupNode.Source);
            // For a member access such as a.b, the owner text "a" is used instead, so the
            // underlying diagram variable is found and recorded in ReadVariables.
            var memberAccessExpression = lookupNode.Source as MemberAccessExpression;
            if (memberAccessExpression != null) {
                sourceString = Convert.ToString(memberAccessExpression.Owner);
            }

            var variable = (from v in lookupNode.DiagramContext.VariableDefinitions where v.VariableId == sourceString select v).FirstOrDefault();
            if (variable != null) {
                ReadVariables.Add(variable);
            }

            // A missing target variable is reported as an error, and the source is treated as
            // invalid.
            if (lookupNode.TargetVariable.IsNullOrEmpty())
            {
                validationResults.Add(CreateError(lookupNode, "No variable specified for result of list lookup."));
                return false;
            }
            return true;
        }
    }
}
