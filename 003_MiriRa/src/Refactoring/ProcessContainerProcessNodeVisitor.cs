/*
 * Base visitor for walking the nodes of a process and collecting found usages. Every node kind
 * that a subclass has no interest in gets an empty Visit here. A subclass then implements only the
 * eight abstract overloads and exposes the FoundUsages collection it fills. The caller drives the
 * walk by calling Accept on each node with the visitor, and it reads FoundUsages once the walk is
 * over. This class keeps no state of its own.
 */
namespace MiriRa.Refactoring
{
    using System.Runtime.CompilerServices;

    using Renravel.Common.Collection;
    using MiriRa.Process;

    /// <summary>
    /// This class is used to visit the process nodes of a process container looking for usages.
    /// </summary>
    public abstract class ProcessContainerProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        /// <summary>
        /// Subclasses supply the storage. The finders copy it into a list only after every node has
        /// been visited, so it must stay the same instance for the whole walk.
        /// </summary>
        public abstract OrderedHashSet<IFoundUsage> FoundUsages { get; }

        /// <summary>
        /// These empty overloads are not virtual, so a subclass cannot add checks for these node
        /// kinds by overriding them. Handling one of them requires making it abstract or virtual
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(AssignNode assignNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CreateNode createNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CustomIlNode customIlNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DataLookupNode dataLookupNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DecisionNode decisionNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EndNode endNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EvaluationNode evaluationNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ListLookupNode listLookupNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ListManagementNode listManagementNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RepeatNode repeatNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(StartNode startNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(TestConditionNode testConditionNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(TestDecisionNode testDecisionNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ValidationNode validationNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ReverseNode reverseNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(PageInstructionNode pageInstructionNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(UiActionNode uiActionNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(SaveNode saveNode)
        {
            // Nothing here
        }

        /// <summary>
        /// These eight overloads are the node kinds a concrete subclass must declare; leaving any
        /// of them out stops the subclass from compiling.
        /// </summary>
        public abstract void Visit(CreateUiParametersNode createUiParametersNode);

        public abstract void Visit(ExecuteProcessNode executeProcessNode);

        public abstract void Visit(RunEventNode runEventNode);

        public abstract void Visit(RunAsynchronousEventNode runAsynchronousEventNode);

        public abstract void Visit(RunWebServiceNode runWebServiceNode);

        /// <summary>
        /// RunExternalProcessNode and RunWebServiceNode are abstract as well, so a subclass must
        /// declare them even when, as in the process finder, it records nothing for them.
        /// </summary>
        public abstract void Visit(RunExternalProcessNode runExternalProcessNode);

        public abstract void Visit(ScheduleEventNode scheduleEventNode);

        public abstract void Visit(RetrieveEventParametersNode retrieveEventParametersNode);
        
        /// <summary>
        /// More empty overloads; like those above, they never add to FoundUsages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CommentNode commentNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CreateFromNode createFromNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DeleteNode deleteNode)
        {
            // Nothing here
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EventLookupNode eventLookupNode)
        {
            // Nothing here
        }
    }
}
