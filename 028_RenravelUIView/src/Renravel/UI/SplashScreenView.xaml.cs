using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using MiriRa.Events;
using Prism.Events;

namespace Renravel.UI
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window
    {
        private static SubscriptionToken renravelStartupStatusEventSubscription;
        private static SplashScreenView _view;

        /// <summary>
        /// Constructor
        /// </summary>
        public SplashScreenView()
        {
            this.InitializeComponent();
            this.Version.Text = $"v {"7.0.1.0".Split('.').Take(2).JoinString('.')}";
            this.FullBuildNumber.Text = $"v{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion}";
        }

        /// <summary>
        /// Shows a splash screen.
        /// </summary>
        public static void ShowSplash()
        {
            // The splash runs on its own STA thread with its own dispatcher loop, so it keeps
            // repainting while the main UI thread is busy starting up. Background lets the process
            // exit even if this loop is never shut down.
            var thread = new Thread(() =>
            {
                Thread.Sleep(100);
                _view = new SplashScreenView();
                _view.Show();
                System.Windows.Threading.Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Registers a status message event handler
        /// </summary>
        public static void BindStatusMessageEventHandler()
        {
            renravelStartupStatusEventSubscription = RenravelStartupStatusEvent.SubscribeUsing(o => UpdateStatusMessage(o.Status + "..."));
        }

        /// <summary>
        /// Updates a status message.
        /// </summary>
        /// <param name="status"></param>
        public static void UpdateStatusMessage(string status)
        {
            if (_view != null)
            {
                // Called from other threads, so the text is set through the splash dispatcher;
                // _view is checked again inside because CloseSplash may clear it before the queued
                // action runs.
                _view.Dispatcher.ExecAction(() =>
                {
                    if (_view != null &&
                        _view.StatusTextBlock != null)
                    {
                        _view.StatusTextBlock.Text = status;
                    }
                });
            }
        }

        /// <summary>
        /// Closes an already opened splash screen
        /// </summary>
        public static void CloseSplash()
        {
            if (_view != null)
            {
                //it is very important to unregister event and release view otherwise memory leak is going to happen
                if (renravelStartupStatusEventSubscription != null)
                {
                    // Unsubscribing first stops further status updates from reaching a closing
                    // view and releases the reference held by the event.
                    RenravelStartupStatusEvent.UnsubscribeFrom(renravelStartupStatusEventSubscription);
                    renravelStartupStatusEventSubscription = null;
                }

                // Close is queued on the splash thread before its dispatcher is shut down; _view
                // is cleared last because the queued lambda still reads it.
                _view.Dispatcher.ExecAction(() => _view.Close());
                _view.Dispatcher.InvokeShutdown();
                Application.Current.MainWindow.Activate();
                _view = null;
            }
        }

        /// <summary>
        /// React to loosing focus
        /// </summary>
        /// <param name="eventArgs"></param>
        protected override void OnDeactivated(EventArgs eventArgs)
        {
            base.OnDeactivated(eventArgs);
            // Reasserting Topmost keeps the splash above other windows after it loses focus during
            // loading.
            Topmost = true;
        }

        /// <summary>
        /// Close the application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, not just this window, because the main window may still be
            // starting.
            Environment.Exit(0);
        }
    }
}
