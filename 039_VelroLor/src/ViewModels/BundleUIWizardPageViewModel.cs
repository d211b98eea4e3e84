/*
 * Base for every page in the installer wizards. New pages show the icon, the navigation bar and
 * their own navigation item. Cancelling asks the engine to confirm before the window closes, and a
 * page marks itself completed once the user moves past it.
 */
using EvneVex.UI.WizardFramework.ViewModels;

namespace VelroLor.ViewModels
{
    public abstract class BundleUIWizardPageViewModel<TWizard> : WizardPageViewModel<TWizard>
        where TWizard : BundleUIWizardViewModel
    {
        private bool _hasCompleted;
        private bool _showNavigationBarItem;

        protected BundleUIWizardPageViewModel(TWizard wizard) : base(wizard)
        {
            ShowIcon = true;
            ShowNavigationBar = true;
            ShowNavigationBarItem = true;
        }

        /// <summary>
        /// Returns true only when the user confirms, after setting the wizard's DialogResult to
        /// false and closing the main window; otherwise it returns false and nothing changes.
        /// </summary>
        public override bool OnCancel()
        {
            if (PromptCancel())
            {
                Wizard.DialogResult = false;
                BundleApplication.Current.Window.Close();

                return true;
            }

            return false;
        }

        protected static bool PromptCancel() =>
            BundleApplication.Current.Engine.PromptCancel("Are you sure you wish to cancel the installation?",
                "Cancel Installation");

        public bool HasCompleted
        {
            get => _hasCompleted;
            set => SetProperty(ref _hasCompleted, value, nameof(HasCompleted));
        }

        public bool ShowNavigationBarItem
        {
            get => _showNavigationBarItem;
            set => SetProperty(ref _showNavigationBarItem, value, nameof(ShowNavigationBarItem));
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            // Once true, HasCompleted stays true: leaving page 1 while page 2 is active sets it,
            // and later going back to page 0 leaves it set.
            HasCompleted |= Wizard.ActivePage.Index > GetPageIndex();
        }
    }
}
