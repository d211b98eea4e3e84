/*
 * Carries a selection veto: the connector wraps a function given the old and new values, and
 * SelectorUtilities cancels the change when that function returns false.
 */
namespace EvneVex.UI.Behaviors
{
    public class ConfirmSelectionConnector : ViewEventConnectorWithResult<ConfirmSelectionConnectorEventArgs, bool>
    {
        public ConfirmSelectionConnector(System.Func<ConfirmSelectionConnectorEventArgs, bool> confirmSelectionHandler) : base(confirmSelectionHandler)
        { }
    }

    public class ConfirmSelectionConnectorEventArgs
    {
        public ConfirmSelectionConnectorEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }
}
