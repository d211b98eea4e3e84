/*
 * Action connectors that a view model calls to run a view-side action, with or without an
 * argument. Both go through the base request path and reach the handler only through ExecuteCore.
 */
namespace EvneVex.UI.Behaviors
{
    public class ViewActionConnector : ViewActionConnectorBase<System.Action>
    {
        public void Execute()
        {
            RequestExecute(null);
        }

        /// <summary>
        /// Does nothing when no handler is set.
        /// </summary>
        protected override void ExecuteCore(object requestData)
        {
            if (ExecuteHandler != null)
            {
                ExecuteHandler();
            }
        }
    }

    public class ViewActionConnector<TArgs> : ViewActionConnectorBase<System.Action<TArgs>>
    {
        public virtual void Execute(TArgs args)
        {
            RequestExecute(args);
        }

        protected override void ExecuteCore(object requestData)
        {
            if (ExecuteHandler != null)
            {
                ExecuteHandler((TArgs)requestData);
            }
        }
    }
}
