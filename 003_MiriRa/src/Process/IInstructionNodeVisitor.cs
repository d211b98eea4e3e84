/*
 * Visitor for instruction trees. It has one Visit overload for each instruction node interface,
 * plus three notifications for the walk: started, node finished and completed.
 * IInstructionNode.Accept takes this visitor, and IInstructionNodeTreeWalker.Walk accepts several
 * visitors at once, so a single walk can feed several visitors. Adding a new instruction node
 * interface means adding an overload here and in every implementation.
 */
namespace MiriRa.Process
{
    public interface IInstructionNodeVisitor
    {
        /// <summary>
        /// Counterpart of RaiseStarted. When each of these notifications fires is decided by the
        /// caller, not by this interface.
        /// </summary>
        void RaiseCompleted();

        /// <summary>
        /// Receives the finished node, which the parameter name marks as the parent of a scope.
        /// </summary>
        void RaiseOnNodeFinished(IInstructionNode scopeParent);

        void RaiseStarted();

        void Visit(IStartInstructionNode startInstruction);

        void Visit(ICustomIlInstructionNode customIlInstruction);

        void Visit(IInputVariableInstructionNode inputVariableInstruction);

        void Visit(IOutputVariableInstructionNode outputVariableInstruction);

        void Visit(IVariableAssignmentInstructionNode variableAssignmentInstruction);

        /// <summary>
        /// The if, else-if and else branches are separate node kinds, and each has its own
        /// overload.
        /// </summary>
        void Visit(IConditionalIfInstructionNode conditionalIfInstructionNode);

        void Visit(IListManagementInstructionNode listManagementInstructionNode);

        void Visit(ICreateInstructionNode createInstruction);

        void Visit(IConditionalElseIfInstructionNode conditionalElseIfInstructionNode);

        void Visit(IConditionalElseInstructionNode conditionalElseInstructionNode);

        void Visit(IDataLookupInstructionNode dataLookupInstruction);

        void Visit(IExecuteProcessInstructionNode executeProcessInstruction);

        void Visit(IScheduleEventInstructionNode scheduleEventInstruction);

        void Visit(IListLookupInstructionNode listLookupInstruction);

        void Visit(ITestConditionInstructionNode testConditionInstruction);

        void Visit(IRepeatInstructionNode repeatInstructionNode);

        void Visit(IRunWebServiceInstructionNode runWebServiceInstructionNode);

        void Visit(IRunExternalProcessInstructionNode runExternalProcessInstructionNode);

        void Visit(IShapeCommentInstructionNode shapeCommentInstructionNode);

        void Visit(IValidationInstructionNode validationInstructionNode);

        void Visit(IReverseInstructionNode reverseInstructionNode);

        void Visit(IRaiseErrorsInstructionNode raiseErrorsInstructionNode);

        void Visit(IRunEventInstructionNode runEventInstructionNode);

        void Visit(IRunAsynchronousEventInstructionNode runAsynchronousEventInstructionNode);

        void Visit(ISelectOptionsInstructionNode selectOptionsInstructionNode);

        void Visit(ICreateUiParametersInstructionNode createUiParametersInstructionNode);

        void Visit(IRetrieveEventParametersInstructionNode retrieveEventParametersInstructionNode);

        void Visit(ISaveInstructionNode saveInstructionNode);

        void Visit(IDeleteInstructionNode deleteInstructionNode);

        /// <summary>
        /// IEventLookupInstructionNode extends IListLookupInstructionNode but has its own overload.
        /// Overload resolution picks the most specific static type, so a node typed as the event
        /// interface reaches this overload.
        /// </summary>
        void Visit(IEventLookupInstructionNode eventLookupInstructionNode);

        void Visit(IRetrieveEventHistoryInstructionNode retrieveEventHistoryInstructionNode);

        /// <summary>
        /// Four debug node kinds have their own overloads: begin process, end process, set variable
        /// value and begin instruction.
        /// </summary>
        void Visit(IDebugBeginProcessInstructionNode debugBeginProcessInstructionNode);

        /// <summary>
        /// IEventDataLookupInstructionNode extends IDataLookupInstructionNode, so this overload
        /// applies only when the node's static type is the event interface.
        /// </summary>
        void Visit(IEventDataLookupInstructionNode eventDataLookupInstructionNode);

        void Visit(IDebugEndProcessInstructionNode debugEndProcessInstructionNode);

        void Visit(IDebugSetVariableValueInstructionNode debugSetVariableValueInstructionNode);

        void Visit(IDebugBeginInstructionInstructionNode debugBeginInstructionInstructionNode);

        void Visit(IEndInstructionNode endInstructionNode);
    }
}
