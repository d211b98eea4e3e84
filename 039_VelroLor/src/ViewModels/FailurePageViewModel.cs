/*
 * Result page for a failed run. The summary comes from the action type, the details come from the
 * error code, and a command opens the engine's log file.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using EvneVex.UI;

namespace VelroLor.ViewModels
{
    public class FailurePageViewModel : CompletedPageViewModel
    {
        public FailurePageViewModel(BundleUIWizardViewModel wizard, FailureCompleteEventArgs eventArgs,
            InstallActionType actionType) : base(wizard, eventArgs)
        {
            Image = BundleUIImages.Fail;
            ShowViewLogButton = true;

            OpenLogFileCommand = new RelayCommand(OnOpenLogFile);

            switch (actionType)
            {
                case InstallActionType.Install:
                {
                    Summary = "Installation failed";
                    break;
                }
                case InstallActionType.Repair:
                {
                    Summary = "Repair failed";
                    break;
                }
                case InstallActionType.Uninstall:
                {
                    Summary = "Uninstall failed";
                    break;
                }
                // An unhandled action type throws before the details are set.
                default:
                    throw new InvalidOperationException($"Unexpected {nameof(InstallActionType)}: {actionType}");
            }

            // Only ERROR_PRODUCT_VERSION gets specific details; every other code gets the generic
            // message.
            switch (eventArgs.ErrorCode)
            {
                case ErrorCodes.ERROR_PRODUCT_VERSION:
                    // Another version is already installed. See whether it's the same or a later version.
                {
                    // A BundleSameVersionInstalled value of 1 means the same version is installed;
                    // any other value, 0 included, is reported as a later version.
                    if (BundleApplication.Current.Engine.GetNumericVariable("BundleSameVersionInstalled") == 1)
                    {
                        Details =
                            "The same version of this bundle is already installed. Uninstall it if you wish to reinstall.";
                    }
                    else
                    {
                        Details =
                            "A later version of this bundle is already installed. Uninstall it if you wish to downgrade.";
                    }

                    break;
                }
                default:
                {
                    Details =
                        "The installer encountered an error that caused the installation to fail.";

                    break;
                }
            }
        }

        public ICommand OpenLogFileCommand { get; }

        private void OnOpenLogFile()
        {
            // The log path is read from the engine's WixBundleLog variable on each click and
            // handed to Process.Start.
            Process.Start(BundleApplication.Current.Engine.GetStringVariable("WixBundleLog"));
        }
    }
}
