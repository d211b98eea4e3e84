/*
 * Sets up the welcome page: hides the navigation bar, its item and the icon, labels Next with the
 * localized install text, and exposes the bundle version as a string.
 */
using VelroLor.Resources;

namespace VelroLor.ViewModels
{
    internal class WelcomePageViewModel : BundleUIWizardPageViewModel<InstallWizardViewModel>
    {
        internal WelcomePageViewModel(InstallWizardViewModel wizard)
            : base(wizard)
        {
            ShowNavigationBar = false;
            ShowIcon = false;
            ShowNavigationBarItem = false;
        }

        public override string NextButtonText => Localisation.InstallButtonText;

        public string ProductVersion => BundleApplication.Current.BundleVersion.ToString();
    }
}
