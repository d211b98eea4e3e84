/*
 * Single page for an installed bundle: it hides the icon and navigation, shows the bundle version,
 * and offers repair, uninstall and cancel.
 */
using EvneVex.BundleApplicationFramework;
using EvneVex.UI;
using EvneVex.UI.WizardFramework.ViewModels;
using VelroLor.Resources;
using VelroLor.Sequences;

namespace VelroLor.ViewModels
{
    public class MaintenancePageViewModel : BundleUIWizardPageViewModel<MaintenanceWizardViewModel>
    {
        public MaintenancePageViewModel(MaintenanceWizardViewModel wizard) : base(wizard)
        {
            ShowNavigationBar = false;
            ShowIcon = false;
            ShowNavigationBarItem = false;

            // The two custom buttons hand Repair or Uninstall straight to the engine, with no
            // confirmation step on this page.
            CustomButton1Command = new RelayCommand(ExecuteRepair);
            CustomButton2Command = new RelayCommand(ExecuteUninstall);
        }

        public override WizardButtons VisibleButtons =>
            WizardButtons.CustomButton1 | WizardButtons.CustomButton2 | WizardButtons.CancelButton;

        public override string CustomButton1Text => Localisation.WelcomePage_RepairButtonText;

        public override string CustomButton2Text => Localisation.WelcomePage_UninstallButtonText;
        
        /// <summary>
        /// Formatted from the running bundle's version each time it is read.
        /// </summary>
        public string ProductVersion => BundleApplication.Current.BundleVersion.ToString();

        private void ExecuteRepair() => BundleApplication.Current.Engine.GoWithAction(BundleAction.Repair);

        private void ExecuteUninstall() => BundleApplication.Current.Engine.GoWithAction(BundleAction.Uninstall);
    }
}
