/*
 * View model for a confirmation dialog that offers confirm, discard and cancel choices. When its
 * view first loads, it may blur the main window's content grid and fade in the dialog window. Each
 * of the three commands routes through one handler, which closes the dialog and then reports the
 * chosen result, together with the Content collection, to the caller's callback. DisplayContent
 * exposes a sorted copy of Content for the view, built the first time it is read.
 */
namespace Renravel.UI.Common.UserControls.MessageBox
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Configuration;
    using MiriRa.Events;
    using MiriRa.TypeDefinition;
    using Prism.Commands;

    public class ConfirmationMessageBoxViewModel : ViewModelBase, IConfirmationMessageBoxViewModel
    {
        /// <summary>
        /// Cached sorted copy of Content; stays null until EvaluateDisplayContent finds Content not
        /// empty.
        /// </summary>
        private ObservableCollection<INamespaceProvider> displayContent;

        /// <summary>
        /// Callback invoked at most once per assignment: HandleResult clears it after calling it.
        /// </summary>
        public Action<ConfirmationResult> ConfirmationResultAction { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand ConfirmCommand { get; set; }

        public DelegateCommand DiscardCommand { get; set; }

        public ObservableCollection<INamespaceProvider> DisplayContent
        {
            // Built lazily; if Content is empty when read, this returns null and the sort is
            // retried on the next read.
            get
            {
                if (this.displayContent == null)
                {
                    this.EvaluateDisplayContent();
                }

                return this.displayContent;
            }
        }

        public string CancelButtonText { get; set; }

        public CancelableEventData CancelableEventData { get; set; }

        public string ConfirmButtonText { get; set; }

        public string Description { get; set; }

        public ObservableCollection<string> Details { get; set; }

        public string DiscardButtonText { get; set; }

        /// <summary>
        /// Setting Content also raises a change notification for DisplayContent, so bindings
        /// re-read it.
        /// </summary>
        [PropertyChanged.AlsoNotifyFor(nameof(DisplayContent))]
        public ObservableCollection<INamespaceProvider> Content { get; set; }

        public string Message { get; set; }

        public ConfirmationType ConfirmationType { get; set; }

        public bool IsError { get; set; }

        public ConfirmationMessageBoxViewModel(IConfirmationMessageBoxView view) : base(view)
        {
            // Defaults give a Yes/No/Cancel dialog; callers may overwrite these texts and the type
            // before showing it.
            this.ConfirmButtonText = "Yes";
            this.DiscardButtonText = "No";
            this.CancelButtonText = "Cancel";
            this.ConfirmationType = ConfirmationType.ConfirmDiscardCancel;
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            this.CancelCommand = new DelegateCommand(this.ExecuteCancel);
            this.ConfirmCommand = new DelegateCommand(this.ExecuteConfirm);
            this.DiscardCommand = new DelegateCommand(this.ExecuteDiscard);
        }

        protected override void OnViewInitiallyLoaded()
        {
            base.OnViewInitiallyLoaded();

            // The blur and fade effect runs only when the performance overlay setting is off.
            if (this.IsPerformanceOverlayEnabled())
            {
                return;
            }

            if (!(Application.Current.MainWindow?.Content is Grid contentGrid))
            {
                return;
            }

            Window window = null;
            var contentControl = (this.View as ViewUserControlBase)?.Content as ContentControl;

            if (contentControl != null)
            {
                window = Window.GetWindow(contentControl);
            }

            if (window == null)
            {
                return;
            }

            // Exact type match: window types derived from Window are left untouched.
            if (window.GetType() != typeof(Window))
            {
                return;
            }

            window.Background = (Brush)new BrushConverter().ConvertFromString("#66000000");

            // Both animations start from their initial values: the blur radius goes from 0 to 10
            // and the window opacity from 0 to 1, each over 300 ms.
            contentGrid.Effect = new BlurEffect() { Radius = 0 };
            window.Opacity = 0;

            contentGrid.Effect.BeginAnimation(BlurEffect.RadiusProperty, this.CreateAnimation(0, 10));
            window.BeginAnimation(UIElement.OpacityProperty, this.CreateAnimation(0, 1));
        }

        /// <summary>
        /// Reads loaded user settings first, falls back to global settings, and returns true if
        /// neither is available, which skips the effect.
        /// </summary>
        private bool IsPerformanceOverlayEnabled()
        {
            var isPerformanceOverlayEnabled = true;

            if (UserSettings.Current is IUserSettings userSettings &&
                userSettings.IsLoaded)
            {
                isPerformanceOverlayEnabled = userSettings.GetPerformanceOverlayEnabled();
            }
            else if (Settings.Current is ISettings settings)
            {
                isPerformanceOverlayEnabled = settings.PerformanceOverlayEnabled;
            }

            return isPerformanceOverlayEnabled;
        }

        private DoubleAnimation CreateAnimation(int from, int to) => new DoubleAnimation()
        {
            From = from,
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(300)),
            AutoReverse = false,
        };

        private void EvaluateDisplayContent()
        {
            if (this.Content.IsNotEmpty())
            {
                // Sorted by Name, with ties broken by Namespace; for example, two providers with
                // the same Name are ordered by their Namespace.
                this.displayContent = this.Content.OrderBy(namespaceProvider => namespaceProvider.Name).ThenBy(namespaceProvider => namespaceProvider.Namespace).ToObservable();
            }
        }

        private void HandleResult(ConfirmationResultType confirmationResult)
        {
            // The dialog is closed before the callback runs, so the callback sees the dialog
            // already gone.
            NavigationService.Current.Close(this, true);

            if (this.ConfirmationResultAction != null)
            {
                // Passes the original Content collection, not the sorted DisplayContent.
                var result = new ConfirmationResult(confirmationResult) { Content = this.Content };

                this.ConfirmationResultAction(result);
                // Clearing the callback stops a second command execution from reporting another
                // result.
                this.ConfirmationResultAction = null;
            }
        }

        private void ExecuteCancel()
        {
            this.HandleResult(ConfirmationResultType.Cancel);
        }

        private void ExecuteConfirm()
        {
            this.HandleResult(ConfirmationResultType.Confirm);
        }

        private void ExecuteDiscard()
        {
            this.HandleResult(ConfirmationResultType.Discard);
        }
    }
}
