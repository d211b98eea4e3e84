using System.Linq;
using System.Windows;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Attached properties that run a ViewEventConnector when the element loads or unloads.
    /// </summary>
    public static class ElementMonitor
    {
        public static readonly DependencyProperty LoadedConnectorProperty =
            DependencyProperty.RegisterAttached("LoadedConnector", typeof(ViewEventConnector), typeof(ElementMonitor), new FrameworkPropertyMetadata(OnLoadedConnectorChanged));

        /// <summary>
        /// This instance is saved off in a static field to allow the Loaded and Unloaded handlers to be
        /// removed from the event without worrying about creating a temporary anonymous delegate for them.
        /// </summary>
        private static readonly RoutedEventHandler LoadedHandler = OnLoaded;

        private static ViewEventConnector GetLoadedConnector(FrameworkElement element)
        {
            return (ViewEventConnector)element.GetValue(LoadedConnectorProperty);
        }

        public static void SetLoadedConnector(FrameworkElement element, ViewEventConnector value)
        {
            element.SetValue(LoadedConnectorProperty, value);
        }

        private static void OnLoadedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElement targets work; any other target fails the cast.
            FrameworkElement element = (FrameworkElement)target;

            if (e.NewValue is ViewEventConnector)
            {
                // Passing true as handledEventsToo makes the connector run even when another
                // handler has already marked Loaded as handled.
                element.AddHandler(FrameworkElement.LoadedEvent, LoadedHandler, true);
            }

            if (e.OldValue is ViewEventConnector)
            {
                // Removal only matches because the same static delegate instance was added.
                element.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The connector is read when the event fires, so a replaced value takes effect without
            // re-subscribing, and a cleared value does nothing.
            GetLoadedConnector((FrameworkElement)sender)?.ExecuteHandler();
        }

        public static readonly DependencyProperty UnloadedConnectorProperty =
            DependencyProperty.RegisterAttached("UnloadedConnector", typeof(ViewEventConnector), typeof(ElementMonitor), new FrameworkPropertyMetadata(OnUnloadedConnectorChanged));

        /// <summary>
        /// This instance is saved off in a static field to allow the Loaded and Unloaded handlers to be
        /// removed from the event without worrying about creating a temporary anonymous delegate for them.
        /// </summary>
        private static readonly RoutedEventHandler UnloadedHandler = OnUnloaded;

        private static ViewEventConnector GetUnloadedConnector(FrameworkElement element)
        {
            return (ViewEventConnector)element.GetValue(UnloadedConnectorProperty);
        }

        public static void SetUnloadedConnector(FrameworkElement element, ViewEventConnector value)
        {
            element.SetValue(UnloadedConnectorProperty, value);
        }

        private static void OnUnloadedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)target;

            if (e.NewValue is ViewEventConnector)
            {
                // Passing true as handledEventsToo, as for Loaded, makes this run even if Unloaded
                // was already handled.
                element.AddHandler(FrameworkElement.UnloadedEvent, UnloadedHandler, true);
            }

            if (e.OldValue is ViewEventConnector)
            {
                element.RemoveHandler(FrameworkElement.UnloadedEvent, UnloadedHandler);
            }
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Looked up when the event fires, so a cleared connector is simply skipped.
            GetUnloadedConnector((FrameworkElement)sender)?.ExecuteHandler();
        }
    }
}
