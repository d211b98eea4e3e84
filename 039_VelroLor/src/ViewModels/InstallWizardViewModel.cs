/*
 * Install wizard whose pages run welcome, license, user registration, then installation settings.
 * Finish applies both step models before asking the engine to install.
 */
using EvneVex.BundleApplicationFramework;
using EvneVex.UI;
using VelroLor.Resources;
using VelroLor.Sequences;

namespace VelroLor.ViewModels
{
    public sealed class InstallWizardViewModel : BundleUIWizardViewModel
    {
        public InstallWizardViewModel(IBundleUIEvents bundleUIEvents, InstallSequence sequence) : base(bundleUIEvents)
        {
            Sequence = sequence;

            Pages.Add(new WelcomePageViewModel(this));
            Pages.Add(new LicensePageViewModel(this));
            // The two step pages are kept in properties so that Finish can reach their models.
            UserRegistrationPage = new UserRegistrationPageViewModel(this, Sequence.UserRegistrationStep);
            Pages.Add(UserRegistrationPage);
            InstallationSettingsPage = new InstallationSettingsPageViewModel(this, Sequence.InstallationSettingsStep);
            Pages.Add(InstallationSettingsPage);

            // Start runs only after all four pages are in Pages.
            Start();
        }

        public InstallSequence Sequence { get; }

        public override string DefaultFinishButtonText => Localisation.InstallButtonText;

        internal UserRegistrationPageViewModel UserRegistrationPage { get; }

        internal InstallationSettingsPageViewModel InstallationSettingsPage { get; }

        protected override void Finish()
        {
            // apply all the steps and then go with action
            UserRegistrationPage.Model.Apply();
            InstallationSettingsPage.Model.Apply();

            // The install begins only after both Apply calls return; an exception from either one
            // stops it before GoWithAction.
            BundleApplication.Current.Engine.GoWithAction(BundleAction.Install);
        }
    }
}
