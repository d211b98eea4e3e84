/*
 * Thin wrappers whose Execute calls the handler supplied to the constructor directly and
 * synchronously on the caller's thread. There is no deferral and no null check, because the base
 * constructor rejects a null handler.
 */
namespace EvneVex.UI.Behaviors
{
    using System;

    public class ViewEventConnector : ViewEventConnectorBase<Action>
    {
        public ViewEventConnector(Action executeHandler)
            : base(executeHandler)
        { }

        public void Execute()
        {
            this.ExecuteHandler();
        }
    }

    public class ViewEventConnector<TArgs> : ViewEventConnectorBase<Action<TArgs>>
    {
        public ViewEventConnector(Action<TArgs> executeHandler)
            : base(executeHandler)
        { }

        public void Execute(TArgs args)
        {
            this.ExecuteHandler(args);
        }
    }
}
