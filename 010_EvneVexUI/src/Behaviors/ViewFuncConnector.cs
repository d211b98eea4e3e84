using System;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// This class is used to expose a function from the view
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    public class ViewFuncConnector<TResult>
    {
        /// <summary>
        /// The hander function of the view. Be aware that this function can run on any thread.
        /// </summary>
        public Func<TResult> ExecuteHandler { get; set; }

        /// <summary>
        /// This method should be called from the viewmodel to get the result.
        /// It will call into the view function.
        /// </summary>
        /// <returns></returns>
        public TResult Execute()
        {
            // With no view attached, the caller gets default(TResult), which is false for the bool
            // validation connectors and indistinguishable from a real false.
            if (ExecuteHandler != null)
            {
                return ExecuteHandler();
            }
            else
            {
                return default(TResult);
            }
        }
    }
}
