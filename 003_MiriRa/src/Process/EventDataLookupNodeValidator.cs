/*
 * Validates event data lookup shapes by giving the base lookup validator the source type and a
 * placeholder name, and by checking that the result and event variables are set.
 */
using System.Collections.Generic;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;
using MiriRa.Common;

namespace MiriRa.Process
{
    public class EventDataLookupNodeValidator : VariableOriginatingLookupNodeValidator<EventDataLookupNode>
    {
        protected override string GetVariablePlaceholder(EventDataLookupNode lookupNode)
        {
            // Wraps the source type name, so a source type named Order gives zzzOrderzzz.
            return "zzz" + lookupNode.SourceTypeDefinition.Name + "zzz";
        }

        protected override ITypeDefinition GetVariableType(EventDataLookupNode lookupNode)
        {
            return lookupNode.SourceTypeDefinition;
        }

        protected override bool ValidateLookupSource(EventDataLookupNode lookupNode, List<ValidationResult> validationResults)
        {
            // Both checks always run, so a node missing both variables reports two errors and
            // returns false.
            var success = true;

            if (lookupNode.TargetVariable == null)
            {
                validationResults.Add(CreateError(lookupNode, "No variable specified for result."));
                success = false;
            }

            if (lookupNode.UiEventVariable == null)
            {
                validationResults.Add(CreateError(lookupNode, "No event instance specified."));
                success = false;
            }

            return success;
        }
    }
}
