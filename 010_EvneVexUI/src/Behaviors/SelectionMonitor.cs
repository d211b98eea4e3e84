/*
 * Forwards a Selector's own SelectionChanged events to a view-model connector as lists of added
 * and removed items. Attaching a connector subscribes one shared handler and detaching removes it.
 * The property is typed on ItemsControl, but only Selector instances are wired.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvneVex.UI.Behaviors
{
    public static class SelectionMonitor
    {
        public static readonly DependencyProperty SelectionChangedConnectorProperty =
            DependencyProperty.RegisterAttached("SelectionChangedConnector", 
                typeof(SelectionChangedEventConnector), typeof(SelectionMonitor),
                new FrameworkPropertyMetadata(OnSelectionChangedConnectorChanged));

        /// <summary>
        /// Shared delegate instance, so RemoveHandler matches what AddHandler registered on any
        /// selector.
        /// </summary>
        static readonly SelectionChangedEventHandler SelectionChangedHandler = new SelectionChangedEventHandler(OnSelectionChanged);

        public static SelectionChangedEventConnector GetSelectionChangedConnector(ItemsControl itemsControl)
        {
            return (SelectionChangedEventConnector)itemsControl.GetValue(SelectionChangedConnectorProperty);
        }

        public static void SetSelectionChangedConnector(ItemsControl itemsControl, SelectionChangedEventConnector value)
        {
            itemsControl.SetValue(SelectionChangedConnectorProperty, value);
        }

        /// <summary>
        /// On an ItemsControl that is not a Selector, the value is stored but nothing is
        /// subscribed, so the connector is not called.
        /// </summary>
        private static void OnSelectionChangedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is Selector selector)
            {
                if (e.NewValue != null)
                {
                    selector.AddHandler(Selector.SelectionChangedEvent, SelectionChangedHandler, true);
                }
                if (e.OldValue != null)
                {
                    selector.RemoveHandler(Selector.SelectionChangedEvent, SelectionChangedHandler);
                }
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so a Selector nested inside this one, such as a ComboBox
            // in an item template, raises it through this control as well. Comparing
            // OriginalSource with sender drops those events.
            if (!ReferenceEquals(e.OriginalSource, sender))
            {
                return;
            }
            var selectedItem = (Selector)sender;
            var args = new SelectionChangedEventConnectorArgs(e.AddedItems, e.RemovedItems);
            var connector = GetSelectionChangedConnector(selectedItem);
            connector?.ExecuteHandler(args);
        }
    }
}
