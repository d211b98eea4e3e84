/*
 * Declares one Visit overload per concrete node type, so an implementation handles each node kind
 * in its own method; IProcessNode.Accept takes such a visitor. C# picks an overload from the
 * argument's static type, and there is no Visit(IProcessNode), so a node held as IProcessNode
 * cannot be passed here directly. Dispatch has to go through the node's Accept.
 */
namespace MiriRa.Process
{
    /// <summary>
    ///     The visitor pattern provides a way of graphing the nodes from the execution start node in a translation context
    ///     void of overhead and tight coupling.
    /// </summary>
    public interface IProcessNodeVisitor
    {
        #region Methods

        /// <summary>
        /// Adding a node type means adding an overload to this interface, and every class
        /// implementing it must then provide that overload or it no longer compiles.
        /// </summary>
        void Visit(AssignNode assignNode);

        void Visit(CreateNode createNode);

        void Visit(CreateUiParametersNode createUiParametersNode);

        void Visit(CustomIlNode customIlNode);

        void Visit(DataLookupNode dataLookupNode);

        void Visit(DecisionNode decisionNode);

        void Visit(EndNode endNode);

        void Visit(EvaluationNode evaluationNode);

        void Visit(ExecuteProcessNode executeProcessNode);

        void Visit(ListLookupNode listLookupNode);

        void Visit(ListManagementNode listManagementNode);

        void Visit(RaiseErrorsNode raiseErrorsNode);

        void Visit(RepeatNode repeatNode);

        void Visit(RunEventNode runEventNode);

        void Visit(RunAsynchronousEventNode runAsynchronousEventNode);

        void Visit(RunWebServiceNode runWebServiceNode);

        void Visit(RunExternalProcessNode runExternalProcessNode);

        void Visit(ScheduleEventNode scheduleEventNode);

        void Visit(StartNode startNode);

        void Visit(TestConditionNode testConditionNode);

        void Visit(TestDecisionNode testDecisionNode);

        void Visit(ValidationNode validationNode);

        void Visit(ReverseNode reverseNode);

        void Visit(EventDataLookupNode eventDataLookupNode);

        void Visit(PageInstructionNode pageInstructionNode);

        void Visit(UiActionNode uiActionNode);

        void Visit(SelectOptionsNode selectOptionsNode);

        void Visit(RetrieveEventParametersNode retrieveEventParametersNode);

        void Visit(SaveNode saveNode);

        void Visit(CommentNode commentNode);

        void Visit(CreateFromNode createFromNode);

        void Visit(DeleteNode deleteNode);

        /// <summary>
        /// Overloads follow no strict name order, so search the whole list before adding one for a
        /// node type.
        /// </summary>
        void Visit(EventLookupNode eventLookupNode);

        #endregion
    }
}
