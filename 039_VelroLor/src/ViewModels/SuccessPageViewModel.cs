/*
 * Builds the completion page shown after a successful install, repair or uninstall. It sets a
 * success image, hides the view-log button, and gives an action-specific summary. A restart notice
 * goes into Details only when the completion arguments say a restart is required. Any other action
 * type throws.
 */
using EvneVex.UI.WizardFramework.ViewModels;
using System;
using System.Windows;

namespace VelroLor.ViewModels
{
    public class SuccessPageViewModel : CompletedPageViewModel
    {
        public SuccessPageViewModel(BundleUIWizardViewModel wizard, CompleteEventArgs eventArgs, InstallActionType actionType) : base(wizard, eventArgs)
        {
            Image = BundleUIImages.Success;
            ShowViewLogButton = false;

            switch (actionType)
            {
                case InstallActionType.Install:
                    Summary = "The installation was successful!";
                    // With no restart required, Details is not assigned here and keeps whatever
                    // the base class gave it.
                    if (eventArgs.RestartRequired)
                    {
                        Details = "Your newly installed software will not perform correctly until you restart your computer.";
                    }
                    break;
                case InstallActionType.Repair:
                    Summary = "The repair was successful!";
                    if (eventArgs.RestartRequired)
                    {
                        // Repair and uninstall share this wording, while install uses its own
                        // message about the new software.
                        Details = "You must restart your computer for changes to take effect.";
                    }
                    break;
                case InstallActionType.Uninstall:
                    Summary = "The uninstall was successful!";
                    if (eventArgs.RestartRequired)
                    {
                        Details = "You must restart your computer for changes to take effect.";
                    }
                    break;
                // An unexpected action type stops construction, so no page exists for it.
                default:
                    throw new InvalidOperationException($"Unexpected {nameof(InstallActionType)}: {actionType}");
            }
        }
    }
}
