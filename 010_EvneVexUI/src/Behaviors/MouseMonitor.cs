/*
 * Routes a control's mouse double-clicks and single-clicks to view-model connectors through two
 * attached properties. Setting a connector subscribes a shared static handler that also receives
 * events already marked handled, and clearing it unsubscribes. A single click is not reported at
 * once. It is delayed by the system double-click interval on a background task, then marshalled
 * back to the UI thread. A follow-up click inside that interval cancels the pending delay through
 * a static CancellationTokenSource shared by all controls.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvneVex.UI.Behaviors
{
    public static class MouseMonitor
    {
        #region DoubleClickConnectorProperty

        /// <summary>
        /// Attaching a connector here is what subscribes the control; the change callback adds or
        /// removes the MouseDoubleClick handler.
        /// </summary>
        public static readonly DependencyProperty DoubleClickConnectorProperty = DependencyProperty.RegisterAttached(
            "DoubleClickConnector", typeof(ViewEventConnector), typeof(MouseMonitor), new FrameworkPropertyMetadata(OnDoubleClickConnectorChanged));

        /// <summary>
        /// A single delegate instance is kept so that RemoveHandler is given the same delegate that
        /// AddHandler registered.
        /// </summary>
        private static readonly MouseButtonEventHandler MouseDoubleClickHandler = new MouseButtonEventHandler(OnDoubleClick);

        /// <summary>
        /// Win32 call that returns the user's double-click interval in milliseconds; it sets how
        /// long a single click waits.
        /// </summary>
        [DllImport("user32.dll")]
        private extern static uint GetDoubleClickTime();

        private static ViewEventConnector GetDoubleClickConnector(Control control)
        {
            return (ViewEventConnector)control.GetValue(DoubleClickConnectorProperty);
        }

        public static void SetDoubleClickConnector(Control control, ViewEventConnector value)
        {
            control.SetValue(DoubleClickConnectorProperty, value);
        }

        /// <summary>
        /// Passing true to AddHandler lets the connector fire even when the control or a child has
        /// already marked the event handled.
        /// </summary>
        private static void OnDoubleClickConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)target;
            if (e.NewValue != null)
            {
                control.AddHandler(Control.MouseDoubleClickEvent, MouseDoubleClickHandler, true);
            }

            if (e.OldValue != null)
            {
                control.RemoveHandler(Control.MouseDoubleClickEvent, MouseDoubleClickHandler);
            }
        }

        /// <summary>
        /// The connector is read from the sender when the event arrives, so the value currently
        /// attached is the one invoked.
        /// </summary>
        private static void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var connector = GetDoubleClickConnector((Control)sender);
            connector?.ExecuteHandler();
        }

        #endregion

        #region SingleClickConnectorProperty

        public static readonly DependencyProperty SingleClickConnectorProperty = DependencyProperty.RegisterAttached(
            "SingleClickConnector", typeof(ViewEventConnector), typeof(MouseMonitor), new FrameworkPropertyMetadata(OnSingleClickConnectorChanged));

        private static readonly MouseButtonEventHandler MouseDownHandler = new MouseButtonEventHandler(OnMouseDown);

        private static ViewEventConnector GetSingleClickConnector(Control control)
        {
            return (ViewEventConnector)control.GetValue(SingleClickConnectorProperty);
        }

        public static void SetSingleClickConnector(Control control, ViewEventConnector value)
        {
            control.SetValue(SingleClickConnectorProperty, value);
        }

        private static void OnSingleClickConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)target;
            if (e.NewValue != null)
            {
                control.AddHandler(Control.MouseDownEvent, MouseDownHandler, true);
            }

            if (e.OldValue != null)
            {
                control.RemoveHandler(Control.MouseDownEvent, MouseDownHandler);
            }
        }

        /// <summary>
        /// Holds the pending single-click delay. Each first click replaces it, so a later second
        /// click cancels only the most recent delay.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = (Control)sender;
            // ClickCount is 1 for a fresh press and 2 or more for presses within the double-click
            // interval. Example with a 500 ms interval: press at 0 ms starts the delay, press at
            // 200 ms has ClickCount 2 and cancels it, so only the double-click path runs.
            if (e.ClickCount == 1)
            {
                _cancellationTokenSource = new CancellationTokenSource();

                try
                {
                    // Captured here on the UI thread; inside Task.Run, CurrentDispatcher would
                    // belong to a pool thread instead.
                    var uiThreadDispatcher = Dispatcher.CurrentDispatcher;

                    async Task DelayExecutionAsync()
                    {
                        // If the token is cancelled during the wait, Task.Delay throws and the
                        // single-click handler below is skipped.
                        await Task.Delay((int)GetDoubleClickTime(), _cancellationTokenSource.Token);
                        // Invoke runs the lambda synchronously on the UI thread. The connector is
                        // re-read there, so if it was cleared during the delay nothing runs.
                        uiThreadDispatcher.Invoke(() =>
                        {
                            var connector = GetSingleClickConnector(control);
                            connector?.ExecuteHandler();
                        }, DispatcherPriority.Normal);
                    }

                    // Started without awaiting so the mouse-down handler returns immediately.
                    _ = Task.Run(DelayExecutionAsync);
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                // A second or later click in the same sequence suppresses the single-click that is
                // still waiting.
                _cancellationTokenSource?.Cancel();
            }
        }

        #endregion
    }
}
