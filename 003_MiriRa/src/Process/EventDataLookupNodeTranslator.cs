/*
 * Translates an event data lookup shape into two chained instructions: one that retrieves event
 * history into an intermediate list variable, followed by the lookup instruction built by the base
 * translator, which reads from that list. Translate creates the intermediate variable and stores
 * it in a field. CreateInstructionNode later copies that field into the lookup instruction's
 * SourceList, so the field is the shared state that ties the two steps together. CreateVariables
 * supplies a cloned variable set holding a local placeholder typed as the source type, under the
 * same key that TypeAccessorVariableName returns.
 */
using System;
using System.Collections.Generic;
using MiriRa.Common;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Translation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public class EventDataLookupNodeTranslator : VariableOriginatingLookupNodeTranslator<EventDataLookupNode, EventDataLookupInstructionNode>
    {
        private const string EventDataLookupAccessorPlaceholderKey = "ZZZEventDataLookupAccessorPlaceHolderZZZ";
        /// <summary>
        /// Builds the intermediate variable name from the target variable's text, so a target of
        /// Orders gives OrdersList.
        /// </summary>
        private const string LookupIntermediateListVariableFormat = "{0}List";

        /// <summary>
        /// Set on every Translate call and read by CreateInstructionNode, so it holds the variable
        /// created for the node translated most recently.
        /// </summary>
        private IVariableDefinition intermediateVariable;

        protected override string TypeAccessorVariableName => EventDataLookupAccessorPlaceholderKey;

        public EventDataLookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var eventDataLookup = (EventDataLookupNode)sourceNode;

                var retrieveEventHistoryInstructionNode =
                    InstructionNodeFactory.CreateNode<IRetrieveEventHistoryInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);

                retrieveEventHistoryInstructionNode.LookupMode = eventDataLookup.LookupMode;
                retrieveEventHistoryInstructionNode.SourceTypeDefinition = eventDataLookup.SourceTypeDefinition;
                retrieveEventHistoryInstructionNode.UiEventVariable = context.VariableContext.FindVariable(Convert.ToString(eventDataLookup.UiEventVariable));

                var nodeHelper = new ProcessNodeTranslationHelper<EventDataLookupNode>(eventDataLookup, context, processNodePath);
                var intermediateVariableName = string.Format(LookupIntermediateListVariableFormat, Convert.ToString(eventDataLookup.TargetVariable));

                intermediateVariable = nodeHelper.CreateDynamicVariable(intermediateVariableName, eventDataLookup.EffectiveDataType);

                retrieveEventHistoryInstructionNode.IntermediateVariable = intermediateVariable;

                // Runs after intermediateVariable is assigned, because CreateInstructionNode reads
                // that field to set the lookup's SourceList. The resulting lookup becomes the next
                // step after history retrieval, and the retrieval node is returned as the head of
                // the chain.
                var lookupInstruction = base.Translate(sourceNode, context, processNodePath);

                retrieveEventHistoryInstructionNode.AppendNextInstruction(lookupInstruction);

                return retrieveEventHistoryInstructionNode;
            }
            catch (Exception exception)
            {
                // Failures are logged with the node and its process definition, then rethrown
                // wrapped in an IlTranslationException that carries the node description.
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                exception.LogException("translating node [{0}] on process [{1}]", sourceNode, processDefinition);

                var translationException = new IlTranslationException("Error translating Event Data Lookup shape", exception)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };

                throw translationException;
            }
        }

        protected override void ValidateSourceNode(EventDataLookupNode processNode)
        {
            // Checks the source type for null or an empty name, then checks the target and UI
            // event variables for null.
            Guard.State(processNode.SourceTypeDefinition,
                _ => _ == null || _.Name.IsEmpty(),
                "The event data lookup's source type cannot be null.");

            Guard.Null(processNode.TargetVariable, "sourceNode.TargetVariable");
            Guard.Null(processNode.UiEventVariable, "sourceNode.UiEventVariable");

            Guard.State(processNode.TargetVariable, variableId => variableId == null || processNode.TargetVariable.IsNullOrEmpty(), "The event data lookup's variable id cannot be null.");
        }

        protected override EventDataLookupInstructionNode CreateInstructionNode(EventDataLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            var eventDataLookupInstructionNode = base.CreateInstructionNode(lookupNode, context, processNodePath);

            // The source type is resolved through FindReplacementType for the current operating
            // context; the as cast leaves Source null when the result is not a complex type.
            var source = lookupNode.SourceTypeDefinition.FindReplacementType(context.OperatingContext) as IComplexTypeDefinition;

            eventDataLookupInstructionNode.Source = source;
            eventDataLookupInstructionNode.LookupMode = lookupNode.LookupMode;
            eventDataLookupInstructionNode.SourceList = intermediateVariable;

            return eventDataLookupInstructionNode;
        }

        protected override IVariableDefinitionCollection CreateVariables(EventDataLookupNode lookupNode, TranslationContext context)
        {
            var source = lookupNode.SourceTypeDefinition.FindReplacementType(context.OperatingContext) as IComplexTypeDefinition;
            // The placeholder is defined on the collection returned by Clone rather than on
            // context.VariableContext.VariableDefinitions itself, and its type is the resolved
            // complex source type.
            var cloneOfVariables = (VariableDefinitionCollection)context.VariableContext.VariableDefinitions.Clone();

            cloneOfVariables.DefineVariable(EventDataLookupAccessorPlaceholderKey, source, VariableType.Local);
            return cloneOfVariables;
        }
    }
}
