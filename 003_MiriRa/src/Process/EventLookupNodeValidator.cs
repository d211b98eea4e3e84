/*
 * Validation rules for event lookup nodes. The validator uses the same placeholder variable name
 * as EventLookupNodeTranslator and types it as the element type of the lookup's source. It reports
 * an error and stops the source check when no target variable is set.
 */
using System.Collections.Generic;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.Process
{
	public class EventLookupNodeValidator : VariableOriginatingLookupNodeValidator<EventLookupNode>
	{
		protected override string GetVariablePlaceholder(EventLookupNode lookupNode)
		{
			return "ZZZEventLookupAccessorPlaceHolderZZZ";
		}

		protected override ITypeDefinition GetVariableType(EventLookupNode lookupNode)
		{
			// The inner type definition of the source's data type is used, which is the element
			// type when the source is a collection.
			return lookupNode.Source.DataType.InnerTypeDefinition;
		}

		protected override bool ValidateLookupSource(EventLookupNode lookupNode, List<ValidationResult> validationResults)
		{
			if (lookupNode.TargetVariable == null)
			{
				validationResults.Add(CreateError(lookupNode, "No variable specified for result of event lookup."));
				return false;
			}

			return true;
		}
	}
}
