/*
 * Base for visitors over instruction nodes. A subclass implements one Visit overload per node
 * interface, and each node's Accept picks the overload by casting itself to its own interface. The
 * class also carries three events, Started, NodeFinished and Completed. Only subclasses can
 * subscribe to them, but the Raise methods are public so walking code can fire them.
 * InstructionNodeTreeWalker raises NodeFinished once a node and its whole child chain have been
 * visited. Subscription uses a lock-free compare-and-swap loop, so concurrent adds and removes are
 * not lost.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    public abstract class InstructionNodeVisitorBase : IInstructionNodeVisitor
    {

        #region Completed Event

        /// <summary>
        /// Holds the current Completed invocation list, where null means no handlers. Only the add
        /// and remove accessors write it, each time by swapping in a whole new delegate.
        /// </summary>
        private EventHandler mCompletedEvent;

        protected event EventHandler Completed
        {
            add
            {
                EventHandler original;
                EventHandler comparand;
                // Retry loop: read the current list, build a new list that includes the handler,
                // and store it only if the field still holds what was read. If another thread
                // changed the field in the meantime, CompareExchange returns that newer value, the
                // references differ and the loop starts over. Example: threads add A and B at once
                // to a null field. A's swap succeeds, B's CompareExchange returns A instead of
                // null, so B retries and stores A+B.
                do
                {
                    original = mCompletedEvent;
                    // Delegates are immutable, so Combine yields a new instance. When the field is
                    // null, it returns the added handler itself.
                    var newHandler = (EventHandler)Delegate.Combine(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mCompletedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
            remove
            {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = mCompletedEvent;
                    // Remove drops the last occurrence of the handler. If the handler is absent,
                    // the original list comes back unchanged. Removing the only handler yields
                    // null, so the raise methods skip the call.
                    var newHandler = (EventHandler)Delegate.Remove(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mCompletedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
        }

        public void RaiseCompleted()
        {
            try
            {
                // Copying the field to a local means a handler removed by another thread between
                // the null check and the call cannot leave a null to invoke. Handlers added after
                // this read are not called for this raise.
                var eventHandler = mCompletedEvent;
                if (eventHandler != null)
                {
                    // Handlers run in subscription order. If one throws, the remaining handlers in
                    // the list are not called, and the exception is logged and rethrown to the
                    // caller.
                    eventHandler(this, EventArgs.Empty);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "raising Completed event");
                throw;
            }
        }
        
        #endregion

        #region NodeFinished Event

        /// <summary>
        /// Backing list for NodeFinished, updated under the same compare-and-swap rules as the
        /// Completed field.
        /// </summary>
        private EventHandler<InstructionNodeEventArgs> mNodeFinishedEvent;

        protected event EventHandler<InstructionNodeEventArgs> NodeFinished
        {
            add
            {
                EventHandler<InstructionNodeEventArgs> original;
                EventHandler<InstructionNodeEventArgs> comparand;
                do
                {
                    original = mNodeFinishedEvent;
                    var newHandler = (EventHandler<InstructionNodeEventArgs>)Delegate.Combine(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mNodeFinishedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
            remove
            {
                EventHandler<InstructionNodeEventArgs> original;
                EventHandler<InstructionNodeEventArgs> comparand;
                do
                {
                    original = mNodeFinishedEvent;
                    var newHandler = (EventHandler<InstructionNodeEventArgs>)Delegate.Remove(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mNodeFinishedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
        }

        /// <summary>
        /// Despite the parameter name, the walker passes whichever node it has just finished,
        /// whether or not that node has children. The node is wrapped in a fresh
        /// InstructionNodeEventArgs for each raise.
        /// </summary>
        public void RaiseOnNodeFinished(IInstructionNode scopeParent)
        {
            try
            {
                var eventHandler = mNodeFinishedEvent;
                if (eventHandler != null)
                {
                    eventHandler(this, new InstructionNodeEventArgs(scopeParent));
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "raising NodeFinished event for instruction node [{0}]", scopeParent);
                throw;
            }
        }
        
        #endregion

        #region Started Event

        /// <summary>
        /// Backing list for Started, handled like the other two event fields.
        /// </summary>
        private EventHandler mStartedEvent;

        protected event EventHandler Started
        {
            add
            {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = mStartedEvent;
                    var newHandler = (EventHandler)Delegate.Combine(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mStartedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
            remove
            {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = mStartedEvent;
                    var newHandler = (EventHandler)Delegate.Remove(original, value);
                    comparand = original;
                    original = System.Threading.Interlocked.CompareExchange(ref mStartedEvent, newHandler, comparand);
                } while (!ReferenceEquals(original, comparand));
            }
        }

        /// <summary>
        /// Uses the same snapshot-then-invoke steps as RaiseCompleted and passes empty event args.
        /// </summary>
        public void RaiseStarted()
        {
            try
            {
                var eventHandler = mStartedEvent;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "raising Started event");
                throw;
            }
        }

        #endregion

        #region IInstructionNodeVisitor Members

        /// <summary>
        /// Overloads are chosen at compile time from the static type used in each node's Accept, so
        /// a node must cast itself to its own interface to land on the right one. Adding a node
        /// interface means adding an overload here, which every concrete visitor must then
        /// implement.
        /// </summary>
        public abstract void Visit(IStartInstructionNode startInstruction);

        public abstract void Visit(ICustomIlInstructionNode customIlInstructionNode);

        /// <summary>
        /// Reached from InputVariableInstructionNode.Accept, which casts itself to
        /// IInputVariableInstructionNode.
        /// </summary>
        public abstract void Visit(IInputVariableInstructionNode inputVariableInstruction);

        public abstract void Visit(IOutputVariableInstructionNode outputVariableInstruction);

        /// <summary>
        /// Reached from VariableAssignmentInstructionNode.Accept through the same self-cast.
        /// </summary>
        public abstract void Visit(IVariableAssignmentInstructionNode variableAssignmentInstruction);

        public abstract void Visit(IConditionalIfInstructionNode conditionalIfInstructionNode);

        public abstract void Visit(IListManagementInstructionNode listManagementInstruction);

        public abstract void Visit(ICreateInstructionNode createInstruction);

        public abstract void Visit(ICreateUiParametersInstructionNode createUiParametersInstructionNode);

        public abstract void Visit(IRetrieveEventParametersInstructionNode retrieveEventParametersInstructionNode);

        public abstract void Visit(ISaveInstructionNode saveInstructionNode);

        public abstract void Visit(IDeleteInstructionNode deleteInstructionNode);

        public abstract void Visit(IEventLookupInstructionNode eventLookupInstructionNode);

        public abstract void Visit(IRetrieveEventHistoryInstructionNode retrieveEventHistoryInstructionNode);

        public abstract void Visit(IDebugBeginProcessInstructionNode debugBeginProcessInstructionNode);

        public abstract void Visit(IEventDataLookupInstructionNode eventDataLookupInstructionNode);

        public abstract void Visit(IDebugEndProcessInstructionNode debugEndProcessInstructionNode);

        public abstract void Visit(IDebugSetVariableValueInstructionNode debugSetVariableValueInstructionNode);

        public abstract void Visit(IDebugBeginInstructionInstructionNode debugBeginInstructionInstructionNode);

        public abstract void Visit(IEndInstructionNode endInstructionNode);

        public abstract void Visit(IConditionalElseIfInstructionNode conditionalElseIfInstructionNode);

        public abstract void Visit(IConditionalElseInstructionNode conditionalElseInstructionNode);

        public abstract void Visit(IDataLookupInstructionNode dataLookupInstruction);

        public abstract void Visit(IExecuteProcessInstructionNode executeProcessInstruction);

        public abstract void Visit(IScheduleEventInstructionNode scheduleEventInstruction);

        public abstract void Visit(IRunEventInstructionNode runEventInstructionNode);

        public abstract void Visit(IRunAsynchronousEventInstructionNode runAsynchronousEventInstructionNode);

        public abstract void Visit(ISelectOptionsInstructionNode selectOptionsInstructionNode);

        public abstract void Visit(IListLookupInstructionNode listLookupInstruction);

        public abstract void Visit(ITestConditionInstructionNode testConditionInstruction);

        public abstract void Visit(IRepeatInstructionNode repeatInstructionNode);

        public abstract void Visit(IRunWebServiceInstructionNode runWebServiceInstructionNode);

        public abstract void Visit(IRunExternalProcessInstructionNode runExternalProcessInstructionNode);

        public abstract void Visit(IShapeCommentInstructionNode shapeCommentInstructionNode);

        public abstract void Visit(IValidationInstructionNode validationInstructionNode);

        public abstract void Visit(IReverseInstructionNode reverseInstructionNode);

        public abstract void Visit(IRaiseErrorsInstructionNode raiseErrorsInstructionNode);

        #endregion
    }
}
