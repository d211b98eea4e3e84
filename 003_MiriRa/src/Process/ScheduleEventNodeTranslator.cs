/*
 * Turns a schedule-event diagram node into instruction nodes after checking that its effective
 * date, event source and process property are present. If the variable context holds an input
 * variable of the event detail type, an assignment converting it to an event registration is
 * emitted first and the schedule instruction is appended after it. Both paths then copy the node's
 * settings onto the schedule instruction. Any failure is logged and rethrown as an
 * IlTranslationException.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public class ScheduleEventNodeTranslator : ProcessNodeTranslatorBase
    {
        public ScheduleEventNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                // A node of any other type fails this cast, and the catch below reports that as a
                // translation error.
                var node = (ScheduleEventNode)sourceNode;
                var translationHelper = new ProcessNodeTranslationHelper<ScheduleEventNode>(node, context, processNodePath);

                // Each predicate is true for the rejected state: the effective date is also
                // rejected when its string form is empty, and the source is rejected when it has
                // no data type.
                Guard.State(node.EffectiveDate, expression => expression == null || Convert.ToString(expression).IsEmpty(), "The schedule event's effective date cannot be null.");
                Guard.State(node.EventSourceVariable, eventSource => eventSource == null || eventSource.DataType == null, "The schedule event's source cannot be null.");
                Guard.State(node.ProcessProperty, processProperty => processProperty == null || processProperty.ProcessDefinition == null, "The schedule event's process property cannot be null.");

                var eventType = new EventDetailTypeDefinition();
                IInstructionNode triggerEventNode;
                IScheduleEventInstructionNode scheduleEventNode;

                var variables = translationHelper.Context.VariableContext.VariableDefinitions;
                // Only the first input variable whose data type equals an event detail type is
                // used; the fresh EventDetailTypeDefinition is only the value compared with
                // Equals.
                var eventSourceVariableDefinition = variables.FirstOrDefault(variableDefinition => variableDefinition.VariableType.IsInputVariable() && Equals(variableDefinition.DataType, eventType));
                if (eventSourceVariableDefinition != null)
                {
                    var eventRegistrationVariableDefinition = translationHelper.CreateDynamicVariable("ConvertedScheduledEvent", new EventRegistrationTypeDefinition());
                    // The conversion is written as expression text around the variable's member
                    // name and parsed against the current variables and operating context.
                    var convertedEventExpressionText = $"Event.ConvertToEventRegistration( {eventSourceVariableDefinition.MemberName} )";
                    var convertedEventExpression = ExpressionParser.Current.Parse(convertedEventExpressionText, variables, context.OperatingContext);

                    var triggerEvent = translationHelper.CreateInstruction<IVariableAssignmentInstructionNode>();
                    triggerEventNode = triggerEvent;
                    triggerEvent.Expression = convertedEventExpression;
                    triggerEvent.VariableDefinition = eventRegistrationVariableDefinition;

                    // The schedule instruction follows the assignment and is told which variable
                    // holds the converted registration.
                    scheduleEventNode = translationHelper.AppendNewInstruction<IScheduleEventInstructionNode>(triggerEvent);
                    scheduleEventNode.ConvertedEventVariableDefinition = eventRegistrationVariableDefinition;
                }
                else
                {
                    scheduleEventNode = translationHelper.CreateInstruction<IScheduleEventInstructionNode>();
                    triggerEventNode = scheduleEventNode;
                }

                // Both branches reach this point, so the node's settings are copied to whichever
                // schedule instruction was created.
                scheduleEventNode.UserVariable = node.UserVariable;
                scheduleEventNode.EffectiveDate = node.EffectiveDate;
                scheduleEventNode.ProcessProperty = node.ProcessProperty;
                scheduleEventNode.EventSourceVariable = node.EventSourceVariable;
                scheduleEventNode.InputVariableAssignments = node.InputVariableAssignments;

                // Returns the head of the chain: the assignment when a conversion was added,
                // otherwise the schedule instruction itself.
                return triggerEventNode;
            }
            catch (Exception ex)
            {
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
                // The original exception becomes the inner exception, with the node's description
                // attached.
                throw new IlTranslationException("Error translating Schedule Event shape", ex) { TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description) };
            }
        }
    }
}
