/*
 * Attached MinimizeConnector property. Putting a ViewActionConnector on any element inside a
 * window lets a view model minimise that window by executing the connector.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Behaviors
{
    public static class WindowUtilities
    {
        public static readonly DependencyProperty MinimizeConnectorProperty = DependencyProperty.RegisterAttached(
            "MinimizeConnector",
            typeof(ViewActionConnector),
            typeof(WindowUtilities),
            new FrameworkPropertyMetadata(OnMinimizeConnectorChanged));

        public static ViewActionConnector GetMinimizeConnector(FrameworkElement element)
        {
            return (ViewActionConnector)element.GetValue(MinimizeConnectorProperty);
        }

        public static void SetMinimizeConnector(FrameworkElement element, ViewActionConnector value)
        {
            element.SetValue(MinimizeConnectorProperty, value);
        }

        private static void OnMinimizeConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The window is looked up once, when the connector changes. If
            // FirstAncestorOrSelfOfType returns null, the old connector is not detached and the
            // new one is not attached.
            var window = target.FirstAncestorOrSelfOfType<Window>(true);
            if (window != null)
            {
                var oldConnector = e.OldValue as ViewActionConnector;
                if (oldConnector != null)
                {
                    oldConnector.SetExecuteHandler(null);
                }

                var newConnector = e.NewValue as ViewActionConnector;
                if (newConnector != null)
                {
                    // The lambda captures the window found here, so executing the connector always
                    // minimises that same window. SetExecuteHandler also replays any request made
                    // before the handler existed.
                    newConnector.SetExecuteHandler(new Action(() => window.WindowState = WindowState.Minimized));
                }
            }
        }
    }
}
