/*
 * Translates an event lookup node into an event lookup instruction. It rewrites filter and sort
 * expressions so that event-detail members are reached through a placeholder accessor variable.
 * CreateVariables defines that placeholder as a local list of event details on a cloned variable
 * collection, so the qualified text can be parsed. The same placeholder name is used by the
 * validator. CreateInstructionNode adds the source and an intermediate dynamic variable to the
 * base instruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
	public class EventLookupNodeTranslator : VariableOriginatingLookupNodeTranslator<EventLookupNode, EventLookupInstructionNode>
	{
		protected override string TypeAccessorVariableName => "ZZZEventLookupAccessorPlaceHolderZZZ";

		public EventLookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory) { }

		/// <summary>
		/// The result always begins with the placeholder accessor. For a member access whose member
		/// is DisplayName, this gives
		/// "ZZZEventLookupAccessorPlaceHolderZZZ.EventProcess.DisplayName"; otherwise the
		/// expression text is appended unchanged.
		/// </summary>
		protected override string QualifyLeftHandSideExpression(IExpression leftExpression, BooleanOperatorType operatorType)
		{
			var memberAccessExpression = leftExpression as IMemberAccessExpression;

			if (memberAccessExpression != null && QualifyExpressionWithDefinition(memberAccessExpression.Member, new EventDetailTypeDefinition(), memberAccessExpression.Member is IIdentifierExpression, operatorType, out string qualifiedBooleanExpression))
				return string.Format("{0}.{1}", TypeAccessorVariableName, qualifiedBooleanExpression);

			return string.Format("{0}.{1}", TypeAccessorVariableName, Convert.ToString(leftExpression));
		}

		protected override void QualifySortCriteria(IEnumerable<SortCriteria> sortCriteriaCollection, TranslationContext context)
		{
			foreach (var sortCriteria in sortCriteriaCollection)
			{
				var memberAccessExpression = sortCriteria.PropertyName as IMemberAccessExpression;

				// Sort members are qualified with isIdentifierExpression false and no operator.
				// For example, ScheduledByEvent becomes "ScheduledByEventRegistration", with no
				// ".Id" suffix.
				if (memberAccessExpression != null && QualifyExpressionWithDefinition(memberAccessExpression.Member, new EventDetailTypeDefinition(), false, BooleanOperatorType.None, out string qualifiedBooleanExpression))
					sortCriteria.PropertyName = ExpressionParser.Current.Parse(qualifiedBooleanExpression, context.VariableContext.VariableDefinitions, context.OperatingContext);
			}
		}

		protected override void ValidateSourceNode(EventLookupNode processNode)
		{
			Guard.State(processNode.Source, source => source == null, "The lookup's source cannot be null.");
			Guard.Null(processNode.TargetVariable, "eventLookupNode.TargetVariable");
			Guard.State(!processNode.Source.DataType.IsEntity(), "Lookup's source should be an entity");
		}

		protected override EventLookupInstructionNode CreateInstructionNode(EventLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			var eventLookupInstruction = base.CreateInstructionNode(lookupNode, context, processNodePath);
			eventLookupInstruction.Source = lookupNode.Source;

			var translationHelper = new ProcessNodeTranslationHelper<EventLookupNode>(lookupNode, context, processNodePath);
			// The name is the source's text followed by "Events", so a source printed as "Order"
			// gives "OrderEvents".
			var intermediateVariableName = string.Format("{0}{1}", lookupNode.Source, "Events");
			eventLookupInstruction.IntermediateVariable = translationHelper.CreateDynamicVariable(intermediateVariableName, lookupNode.EffectiveDataType);

			return eventLookupInstruction;
		}

		protected override IVariableDefinitionCollection CreateVariables(EventLookupNode lookupNode, TranslationContext context)
		{
			// The variable collection is cloned so the placeholder local is added only to this
			// translation's copy and not to the context's own definitions.
			var newVariableCollection = (VariableDefinitionCollection)context.VariableContext.VariableDefinitions.Clone();

			newVariableCollection.DefineVariable("ZZZEventLookupAccessorPlaceHolderZZZ", new ListTypeDefinition(new EventDetailTypeDefinition()), VariableType.Local);

			return newVariableCollection;
		}

		/// <summary>
		/// Maps event-detail member names onto the stored shapes they are reached through. For a
		/// member access, it first qualifies the member against its owner's data type, then
		/// qualifies the owner against the given definition. It joins both results with a dot and
		/// returns true whether or not either part matched. For a plain name, it returns true only
		/// for the listed event-detail members; otherwise it returns the text unchanged and false.
		/// </summary>
		private bool QualifyExpressionWithDefinition(IExpression expression, ITypeDefinition definition, bool isIdentifierExpression, BooleanOperatorType operatorType, out string qualifiedBooleanExpression)
		{
			var memberAccessExpression = expression as IMemberAccessExpression;

			if (memberAccessExpression != null)
			{
				QualifyExpressionWithDefinition(memberAccessExpression.Member, memberAccessExpression.Owner.DataType, memberAccessExpression.Member is IIdentifierExpression, operatorType, out string temporalExpression);
				QualifyExpressionWithDefinition(memberAccessExpression.Owner, definition, false, operatorType, out string leftExpression);

				qualifiedBooleanExpression = string.Format("{0}.{1}", leftExpression, temporalExpression);

				return true;
			}

			var memberExpression = Convert.ToString(expression);

			if (definition is EventDetailTypeDefinition)
				switch (memberExpression)
				{
					case "Tags":
					case "ExecutionPriority":
					case "DisplayName":
					case "ResultView":
					case "InputView":
						// These members are reached through EventProcess, for example "Tags"
						// becomes "EventProcess.Tags".
						qualifiedBooleanExpression = string.Format("EventProcess.{0}", memberExpression);
						return true;

					case "ScheduledByEvent":
					case "DeletedByEvent":
						// For identifier expressions, ".Id" is appended, so "DeletedByEvent"
						// becomes "DeletedByEventRegistration.Id"; otherwise it is just
						// "DeletedByEventRegistration".
						qualifiedBooleanExpression = string.Format("{0}Registration{1}", memberExpression, isIdentifierExpression ? ".Id" : string.Empty);
						return true;

					case "ReversedByEvent":
					case "ResetToPendingByEvent":
						// Here ".EventRegistrationId" is appended for identifiers, except under
						// IsMissing or IsNotMissing. Those operators test the registration itself,
						// so "ReversedByEvent" then stays "ReversedByEventRegistration".
						qualifiedBooleanExpression = string.Format("{0}Registration{1}", memberExpression, isIdentifierExpression && !operatorType.HasAnyFlag(BooleanOperatorType.IsMissing, BooleanOperatorType.IsNotMissing) ? ".EventRegistrationId" : string.Empty);
						return true;

					case "ScheduledByUser":
						// ScheduledByUser is expressed as a check that the scheduling registration
						// has an attached entity.
						qualifiedBooleanExpression = "ScheduledByEventRegistration.HasAttachedEntity()";
						return true;
				}

			qualifiedBooleanExpression = memberExpression;
			return false;
		}
	}
}
