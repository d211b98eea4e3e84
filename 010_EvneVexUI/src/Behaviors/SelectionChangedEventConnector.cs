/*
 * Defines the connector and payload that SelectionMonitor uses to pass a Selector's added and
 * removed items to a view-model action. The lists are the ones from the WPF
 * SelectionChangedEventArgs, passed through as-is.
 */
using System.Collections;

namespace EvneVex.UI.Behaviors
{
    public class SelectionChangedEventConnector : ViewEventConnector<SelectionChangedEventConnectorArgs>
    {
        public SelectionChangedEventConnector(System.Action<SelectionChangedEventConnectorArgs> executeHandler) : base(executeHandler)
        { }
    
    }

    public class SelectionChangedEventConnectorArgs
    {
        public SelectionChangedEventConnectorArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; }

        public IList RemovedItems { get; }
    }
}
