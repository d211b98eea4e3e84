/*
 * Result page shown after a canceled run: it uses the failure image, hides the log button and
 * picks its summary from the recorded action type.
 */
using System;

namespace VelroLor.ViewModels
{
    public class CancelPageViewModel : CompletedPageViewModel
    {
        public CancelPageViewModel(BundleUIWizardViewModel wizard, CompleteEventArgs eventArgs,
            InstallActionType actionType) : base(wizard, eventArgs)
        {
            Image = BundleUIImages.Fail;
            ShowViewLogButton = false;

            switch (actionType)
            {
                case InstallActionType.Install:
                {
                    Summary = "Installation canceled";
                    break;
                }
                case InstallActionType.Repair:
                {
                    Summary = "Repair canceled";
                    break;
                }
                case InstallActionType.Uninstall:
                {
                    Summary = "Uninstall canceled";
                    break;
                }
                // Any action type other than the three handled ones throws, so a new action type
                // needs its own summary here.
                default:
                    throw new InvalidOperationException($"Unexpected {nameof(InstallActionType)}: {actionType}");
            }
        }
    }
}
