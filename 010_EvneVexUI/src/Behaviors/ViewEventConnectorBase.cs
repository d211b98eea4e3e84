/*
 * Base class for event connectors. The handler is fixed at construction, must be non-null
 * (otherwise ArgumentNullException is thrown) and cannot be replaced afterwards.
 */
using System;

namespace EvneVex.UI.Behaviors
{
    public abstract class ViewEventConnectorBase<TExecuteHandler> where TExecuteHandler : Delegate
    {
        protected ViewEventConnectorBase(TExecuteHandler executeHandler)
        {
            if (executeHandler == null)
            {
                throw new ArgumentNullException("executeHandler");
            }
            this.ExecuteHandler = executeHandler;
        }

        public virtual TExecuteHandler ExecuteHandler { get; }
    }
}
