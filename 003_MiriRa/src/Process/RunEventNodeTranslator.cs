/*
 * Translates a run-event process node into a tree of instruction nodes. Translate casts the node
 * and checks it with validate. It then builds a run-event instruction shared by every type and
 * fills it according to RunEventType. For Entity it may add a conversion assignment that becomes
 * the root, with the run-event instruction as its child; Entity and View then get a result
 * assignment appended, and All gets neither. Any exception is logged with the node and its
 * process, then rethrown wrapped in an IlTranslationException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Translation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    #region RunEventNodeTranslator

    public class RunEventNodeTranslator : ProcessNodeTranslatorBase
    {
        #region Initialization

        public RunEventNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        #endregion

        #region IProcessNodeTranslator Members

        public override IInstructionNode Translate(IProcessNode sourceNode,
                                                   TranslationContext context,
                                                   ProcessNodePath processNodePath)
        {
            try
            {
                RunEventNode runEventNode = (RunEventNode)sourceNode;
                validate(runEventNode);

                ProcessNodeTranslationHelper<RunEventNode> helper = new ProcessNodeTranslationHelper<RunEventNode>(
                    runEventNode, context, processNodePath);

                // Stays null if RunEventType matches none of the three cases, and Translate then
                // returns null.
                IInstructionNode instructionNode = null;

                // Built before the switch so that every type gets RunEventType and UserVariable
                // set; each case then adds only its own properties.
                IRunEventInstructionNode runEventInstructionNode = createRunEventInstruction(helper, runEventNode);

                switch (runEventNode.RunEventType)
                {
                    case RunEventType.Entity:
                        configureRunEventNode(runEventInstructionNode, runEventNode);

                        IVariableDefinitionCollection variables = helper.Context.VariableContext.VariableDefinitions;
                        EventDetailTypeDefinition eventDetailTypeDefinition = new EventDetailTypeDefinition();

                        // Looks in the current variable context for an input variable whose data
                        // type equals a new EventDetailTypeDefinition. The first match is used;
                        // with no match, the plain run-event instruction becomes the result.
                        IVariableDefinition eventVariableDefinition = variables.FirstOrDefault(variableDefinition => variableDefinition.VariableType.IsInputVariable() &&
                            Equals(variableDefinition.DataType, eventDetailTypeDefinition) );

                        if (eventVariableDefinition != null)
                        {
                            IVariableDefinition resultVariableDefinition =
                                helper.CreateDynamicVariable("ConvertedRunEvent", new EventRegistrationTypeDefinition());
                            // For an input variable whose member name is eventDetail, the text
                            // becomes "Event.ConvertToEventRegistration( eventDetail )", which is
                            // parsed against the same variables and operating context.
                            string conversionExpressionText = String.Format("Event.ConvertToEventRegistration( {0} )",
                                                                 eventVariableDefinition.MemberName);
                            IExpression conversionExpression = ExpressionParser.Current.Parse(conversionExpressionText,
                                                                      variables,
                                                                      context.OperatingContext);

                            // The conversion assignment becomes the root of the tree, and the
                            // run-event instruction is appended under it as a child. The run-event
                            // instruction refers to the converted value through
                            // ConvertedEventVariableDefinition.
                            IVariableAssignmentInstructionNode assignmentInstruction = helper.CreateInstruction<IVariableAssignmentInstructionNode>();
                            assignmentInstruction.Expression = conversionExpression;
                            assignmentInstruction.VariableDefinition = resultVariableDefinition;
                            instructionNode = assignmentInstruction;

                            runEventInstructionNode.ConvertedEventVariableDefinition = resultVariableDefinition;

                            instructionNode.AppendChildInstruction(runEventInstructionNode, processNodePath);
                        }
                        else
                        {
                            instructionNode = runEventInstructionNode;
                        }

                        // The result assignment is appended to whichever node is the root at this
                        // point: the conversion assignment or the run-event instruction.
                        appendResultAssignInstruction(helper, instructionNode, runEventNode, context);
                        break;

                    case RunEventType.View:
                        // View copies only the process property and the input assignments, not the
                        // event source or effective date that Entity copies.
                        runEventInstructionNode.ProcessProperty = runEventNode.ProcessProperty;
                        runEventInstructionNode.InputVariableAssignments = runEventNode.InputVariableAssignments;
                        instructionNode = runEventInstructionNode;

                        appendResultAssignInstruction(helper, instructionNode, runEventNode, context);
                        break;

                    case RunEventType.All:
                        // All carries only the event source and gets no result assignment, so it
                        // never reaches the ProcessProperty read in appendResultAssignInstruction.
                        runEventInstructionNode.EventSourceVariable = runEventNode.EventSourceVariable;
                        instructionNode = runEventInstructionNode;
                        break;
                }

                return instructionNode;

            }
            catch (Exception ex)
            {
                // The process definition here, and the description below, are read inside
                // ExceptionLogger.Try lambdas instead of directly. They feed the log entry and the
                // IlTranslationException, which keeps ex as its inner exception.
                IProcessDefinition definition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, definition);

                throw new IlTranslationException("error translating node", ex)
                    {
                        TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                    };
            }
        }

        /// <summary>
        /// Runs Guard checks before any instruction is built. It checks the target and user
        /// variables for every type, then ProcessProperty for Entity and View and
        /// EventSourceVariable for Entity and All, which are the properties each branch of
        /// Translate reads.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void validate(RunEventNode runEventNode)
        {
            Guard.Null(runEventNode.TargetVariable, "The run event node's variable ID cannot be null.");
            Guard.State(runEventNode.UserVariable,
                userVariable => userVariable == null || userVariable.DataType == null,
                "The run event's user cannot be null.");

            switch (runEventNode.RunEventType)
            {
                case RunEventType.Entity:

                    Guard.State(runEventNode.ProcessProperty == null, "The run event's process property cannot be null.");
                    Guard.State(runEventNode.EventSourceVariable,
                                eventSource => eventSource == null || eventSource.DataType == null,
                                "The run event's source cannot be null.");

                    break;

                case RunEventType.View:

                    Guard.State(runEventNode.ProcessProperty == null, "The run event's process property cannot be null.");

                    break;

                case RunEventType.All:
                    Guard.State(runEventNode.EventSourceVariable,
                                eventSource => eventSource == null || eventSource.DataType == null,
                                "The run event's source cannot be null.");
                    break;

            }
        }

        /// <summary>
        /// Appends an assignment under instruction that stores, into the variable found for
        /// TargetVariable, the verbatim text of the process property name followed by
        /// ProcessIlKeywordProviderService.ProcessResult. It then lets the base class add
        /// diagnostic instructions for that assignment. It dereferences ProcessProperty, which
        /// validate checks for Entity and View, the only types that call this method.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void appendResultAssignInstruction(ProcessNodeTranslationHelper<RunEventNode> helper, IInstructionNode instruction, RunEventNode runEventNode, TranslationContext context)
        {
            IVariableAssignmentInstructionNode assignResult = helper.AppendNewInstruction<IVariableAssignmentInstructionNode>(instruction);
            assignResult.VariableDefinition = context.VariableContext.FindVariable(runEventNode.TargetVariable);
            assignResult.VerbatimValue = runEventNode.ProcessProperty.Name + ProcessIlKeywordProviderService.ProcessResult;
            TryCreateAssignmentDiagnosticInstructions(context, assignResult, assignResult.VariableDefinition);
        }

        /// <summary>
        /// Used only by the Entity branch; the View branch sets two of these four properties
        /// itself.
        /// </summary>
        private static void configureRunEventNode(IRunEventInstructionNode instructionNode, RunEventNode sourceNode)
        {
            instructionNode.EventSourceVariable = sourceNode.EventSourceVariable;
            instructionNode.EffectiveDate = sourceNode.EffectiveDate;
            instructionNode.ProcessProperty = sourceNode.ProcessProperty;
            instructionNode.InputVariableAssignments = sourceNode.InputVariableAssignments;
        }

        /// <summary>
        /// Creates the run-event instruction through the helper and sets the two properties every
        /// type needs.
        /// </summary>
        private IRunEventInstructionNode createRunEventInstruction(ProcessNodeTranslationHelper<RunEventNode> helper,
            RunEventNode sourceNode)
        {
            IRunEventInstructionNode instructionNode = helper.CreateInstruction<IRunEventInstructionNode>();

            instructionNode.RunEventType = sourceNode.RunEventType;
            instructionNode.UserVariable = sourceNode.UserVariable;

            return instructionNode;
        }

        #endregion


    }
    #endregion

}
