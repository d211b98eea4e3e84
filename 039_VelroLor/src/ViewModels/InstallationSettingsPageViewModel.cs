/*
 * Final install page for the target folder and the core libraries option. Both values live on the
 * sequence step model. The folder box reads and writes Model.InstallFolder through delegates and
 * checks each value with ValidateInstallFolder, and the browse command can fill it from a folder
 * dialog.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;
using EvneVex.UI;
using EvneVex.UI.Controls;
using EvneVex.UI.WizardFramework.ViewModels;
using VelroLor.Resources;

namespace VelroLor.ViewModels
{
    internal class InstallationSettingsPageViewModel : BundleUIWizardPageViewModel<InstallWizardViewModel>
    {
        internal InstallationSettingsPageViewModel(InstallWizardViewModel wizard, SequenceSteps.InstallationSettingsStep model) :
            base(wizard)
        {
            Model = model;
            Title = "Installation Settings";

            BrowseCommand = new RelayCommand(ExecuteBrowse);

            // This runs after Model is assigned because the setter reads and writes the model; it
            // makes the option default to on.
            InstallCoreLibraries = true;
            InstallFolder = new TextBoxViewModel(ValidateInstallFolder, () => Model.InstallFolder, t => Model.InstallFolder = t);
        }

        public SequenceSteps.InstallationSettingsStep Model { get; }
        
        /// <summary>
        /// There is no Next button: this is the last page, and Finish installs.
        /// </summary>
        public override WizardButtons VisibleButtons => WizardButtons.PreviousButton | WizardButtons.CancelButton |
                                                        WizardButtons.FinishButton;

        public override string FinishButtonText => Localisation.InstallButtonText;

        public bool InstallCoreLibraries
        {
            get => Model.InstallCoreLibraries;
            set
            {
                // Equal values return early, so no change notice is raised.
                if (value == Model.InstallCoreLibraries) return;
                Model.InstallCoreLibraries = value;
                NotifyPropertyChanged(nameof(InstallCoreLibraries));
            }
        }

        public ITextBoxViewModel InstallFolder { get; }

        public string BrowseButtonText => Localisation.BrowseButtonText;

        public ICommand BrowseCommand { get; }

        private string ValidateInstallFolder(string text)
        {
            // A null result means valid. Empty text asks for a folder, and other text gets the
            // step's failure message when IsValidInstallFolder rejects it.
            if (!string.IsNullOrEmpty(text))
                return SequenceSteps.InstallationSettingsStep.IsValidInstallFolder(text, out string validationFailure)
                    ? null
                    : validationFailure;
            return "Please enter the installation folder.";
        }

        private void ExecuteBrowse()
        {
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
                folderBrowserDialog.SelectedPath = InstallFolder.Text;
                folderBrowserDialog.ShowNewFolderButton = true;

                // Only OK writes the chosen path back; a canceled dialog leaves the text
                // unchanged.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    InstallFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
