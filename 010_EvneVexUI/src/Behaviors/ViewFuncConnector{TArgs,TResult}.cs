using System;
using System.Windows.Threading;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// This class is used to expose a function from the view
    /// support multiple input parameter and return value
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public class ViewFuncConnector<TArgs, TResult>
    {
        private Func<TArgs, TResult> _executeHandler;

        /// <summary>
        /// The hander function of the view. Be aware that this functions is not always run on the UI thread.
        /// </summary>
        public Func<TArgs, TResult> ExecuteHandler
        {
            get { return _executeHandler; }
            set
            {
                _executeHandler = value;
                // The hook runs later at DataBind priority on the setter's dispatcher, not inline,
                // so subclasses see it after binding settles.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OnExecuteHandlerSet), DispatcherPriority.DataBind);
            }
        }

        protected virtual void OnExecuteHandlerSet()
        {
        }

        /// <summary>
        /// This function should be called in viewmodel to get the return value.
        /// It will call into the view function.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual TResult Execute(TArgs args)
        {
            // Reads the property twice; a handler cleared in between would throw.
            if (ExecuteHandler != null)
            {
                return ExecuteHandler(args);
            }
            else
            {
                return default(TResult);
            }
        }
    }
}
