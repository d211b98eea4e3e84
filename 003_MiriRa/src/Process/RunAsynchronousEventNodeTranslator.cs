/*
 * Turns a RunAsynchronousEventNode into an IRunAsynchronousEventInstructionNode during
 * translation. Translate casts the source node and checks its effective date, process property and
 * event source. It then creates the instruction through a ProcessNodeTranslationHelper and assigns
 * it the node's five settings. Any exception on that path is logged together with the owning
 * process and rethrown as an IlTranslationException that carries the node description.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.Common;

namespace MiriRa.Process
{
    public class RunAsynchronousEventNodeTranslator : ProcessNodeTranslatorBase
    {
        public RunAsynchronousEventNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode,
                                                   TranslationContext context,
                                                   ProcessNodePath processNodePath)
        {
            try
            {
                // A node of any other type makes this cast throw, and the catch below reports that
                // as a translation error.
                var runAsynchronousEventNode = (RunAsynchronousEventNode)sourceNode;
                var processNodeTranslationHelper = new ProcessNodeTranslationHelper<RunAsynchronousEventNode>(runAsynchronousEventNode, context, processNodePath);

                // Each condition describes the invalid case named in its message: an effective
                // date that is null or converts to an empty string, a missing process property, or
                // an event source that is null or has no DataType. ExecutionPriority and
                // InputVariableAssignments are not checked and may pass through as null.
                Guard.State(runAsynchronousEventNode.EffectiveDate, expression => expression == null || Convert.ToString(expression).IsEmpty(), "The run asynchronous event's effective date cannot be null.");
                Guard.State(runAsynchronousEventNode.ProcessProperty == null, "The run asynchronous event's process property cannot be null.");
                Guard.State(runAsynchronousEventNode.EventSourceVariable, eventSource => eventSource == null || eventSource.DataType == null, "The run asynchronous event's source cannot be null.");

                var runAsynchronousEventInstructionNode = processNodeTranslationHelper.CreateInstruction<IRunAsynchronousEventInstructionNode>();

                runAsynchronousEventInstructionNode.EffectiveDate = runAsynchronousEventNode.EffectiveDate;
                runAsynchronousEventInstructionNode.ExecutionPriority = runAsynchronousEventNode.ExecutionPriority;
                runAsynchronousEventInstructionNode.ProcessProperty = runAsynchronousEventNode.ProcessProperty;
                runAsynchronousEventInstructionNode.EventSourceVariable = runAsynchronousEventNode.EventSourceVariable;
                runAsynchronousEventInstructionNode.InputVariableAssignments = runAsynchronousEventNode.InputVariableAssignments;

                return runAsynchronousEventInstructionNode;
            }
            catch (Exception exception)
            {
                var process = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, process);
                throw new IlTranslationException("Error translating Run Asynchronous shape", exception)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }
    }
}
