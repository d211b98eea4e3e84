/*
 * Event connector whose Execute passes one argument to the fixed, non-null handler and returns the
 * handler's result directly.
 */
using System;

namespace EvneVex.UI.Behaviors
{
    public class ViewEventConnectorWithResult<TArgs, TResult> : ViewEventConnectorBase<Func<TArgs, TResult>>
    {
        public ViewEventConnectorWithResult(Func<TArgs, TResult> executeHandler)
            : base(executeHandler)
        { }

        public TResult Execute(TArgs args)
        {
            return this.ExecuteHandler(args);
        }
    }
}
