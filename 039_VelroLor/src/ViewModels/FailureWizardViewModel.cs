/*
 * Wizard whose only page is a failure page, activated at once and always worded with the Install
 * action type.
 */
namespace VelroLor.ViewModels
{
    public class FailureWizardViewModel : BundleUIWizardViewModel
    {
        public FailureWizardViewModel(IBundleUIEvents bundleUIEvents, FailureCompleteEventArgs eventArgs) : base(
            bundleUIEvents)
        {
            FailurePage = new FailurePageViewModel(this, eventArgs, InstallActionType.Install);
            Pages.Add(FailurePage);
            ActivePage = FailurePage;
        }

        public FailurePageViewModel FailurePage { get; }
    }
}
