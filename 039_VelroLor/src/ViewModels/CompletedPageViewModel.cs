/*
 * Base for the result pages: it hides the icon and navigation bar and offers a restart choice when
 * the completion data requires one.
 */
using System.Windows.Media;
using EvneVex.UI;
using EvneVex.UI.WizardFramework.ViewModels;

namespace VelroLor.ViewModels
{
    public abstract class CompletedPageViewModel : BundleUIWizardPageViewModel<BundleUIWizardViewModel>
    {
        protected CompletedPageViewModel(BundleUIWizardViewModel wizard, CompleteEventArgs eventArgs) : base(wizard)
        {
            ShowIcon = false;
            ShowNavigationBar = false;

            EventArgs = eventArgs;

            CustomButton1Command = new RelayCommand(RestartNow);
        }

        private CompleteEventArgs EventArgs { get; }

        /// <summary>
        /// With RestartRequired set, the page shows a restart-now button beside the cancel button,
        /// which then reads RESTART LATER; otherwise only a CLOSE button appears.
        /// </summary>
        public override WizardButtons VisibleButtons =>
            EventArgs.RestartRequired
                ? WizardButtons.CustomButton1 | WizardButtons.CancelButton
                : WizardButtons.CancelButton;

        public override string CustomButton1Text => BundleUIWizardViewModel.RestartNowButtonText;

        public override string CancelButtonText => EventArgs.RestartRequired
            ? BundleUIWizardViewModel.RestartLaterButtonText
            : BundleUIWizardViewModel.CloseButtonText;

        public string Summary { get; protected set; }

        public string Details { get; protected set; }

        public bool ShowViewLogButton { get; protected set; }

        public ImageSource Image { get; protected set; }

        private void RestartNow() => BundleApplication.Current.Window.Close();

        /// <summary>
        /// Cancel here closes without a prompt. Unlike RestartNow, it first calls DisallowRestart,
        /// and that call is what separates restart later from restart now.
        /// </summary>
        public override bool OnCancel()
        {
            BundleApplication.Current.Engine.DisallowRestart();
            BundleApplication.Current.Window.Close();

            return true;
        }
    }
}
