/*
 * Supplies the data-lookup specifics to a generic lookup validator: a placeholder name, the
 * variable type, and the check on the result variable. The variable type is the lookup's source
 * type definition.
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
    public class DataLookupNodeValidator : VariableOriginatingLookupNodeValidator<DataLookupNode>
    {
        protected override string GetVariablePlaceholder(DataLookupNode lookupNode)
        {
            // The source type name is wrapped in markers, so a type named Order gives
            // "zzzOrderzzz".
            return "zzz" + lookupNode.SourceTypeDefinition.Name + "zzz";
        }

        protected override ITypeDefinition GetVariableType(DataLookupNode lookupNode)
        {
            return lookupNode.SourceTypeDefinition;
        }

        protected override bool ValidateLookupSource(DataLookupNode lookupNode,List<ValidationResult> validationResults)
        {
            var currentVariable =
                lookupNode.DiagramContext.VariableDefinitions.FirstOrDefault(variable => variable.VariableId == Convert.ToString(lookupNode.TargetVariable));

            if (currentVariable != null)
            {
                // The variable is recorded as read before the empty check, and only when a match
                // was found.
                ReadVariables.Add(currentVariable);
            }

            if (lookupNode.TargetVariable.IsNullOrEmpty())
            {
                validationResults.Add(CreateError(lookupNode, "No variable specified for result."));
                // Returning false reports the lookup source as invalid, in addition to the error
                // added here.
                return false;
            }
            return true;
        }
    }
}
