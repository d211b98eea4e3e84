/*
 * Holds the handler that the view supplies for an action connector. Whenever a handler is set, it
 * queues a DataBind-priority dispatcher callback. That callback replays any request stored in
 * HasPendingRequest and PendingRequestData through the subclass's ExecuteCore, then clears it.
 */
using System;
using System.Windows.Threading;

namespace EvneVex.UI.Behaviors
{
    public abstract partial class ViewActionConnectorBase<TExecuteHandler> where TExecuteHandler : Delegate
    {
        protected abstract void ExecuteCore(object requestData);

        protected TExecuteHandler ExecuteHandler { get; private set; }

        public void SetExecuteHandler(TExecuteHandler executeHandler)
        {
            ExecuteHandler = executeHandler;
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so this must be called
            // on the UI thread for the callback to run there.
            SchedulePendingRequestHandlerAfterDataBinding();
        }

        private void SchedulePendingRequestHandlerAfterDataBinding()
        {
            // Run after data binding, such as that in the view setting the ExecuteHandler, has completed. This is executed
            // at DispatcherPriority.DataBind which is higher than DispatcherPriority.Loaded.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(delegate
                {
                    if (HasPendingRequest)
                    {
                        // The handler is read when the callback runs, not when it is queued.
                        // Setting null before then drops the pending request: ExecuteCore finds no
                        // handler, and the flags are still cleared afterwards.
                        ExecuteCore(PendingRequestData);
                        HasPendingRequest = false;
                        PendingRequestData = null;
                    }
                }),
                DispatcherPriority.DataBind);
        }

        protected virtual bool SupportDeferredActions
        {
            get
            {
                return false;
            }
        }

        private bool HasPendingRequest { get; set; }

        private object PendingRequestData { get; set; }
    }
}
