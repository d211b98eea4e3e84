using System;
using System.ComponentModel;
using EvneVex.UI.Controls;

namespace EvneVex.UI.WizardFramework.ViewModels
{
    /// <summary>
    /// View model interface for a Wizard Page.
    /// </summary>
    public interface IWizardPageViewModel : IViewModel, IServiceProvider, IPersistUIState, IDragSourceViewModel, IDropTargetViewModel, INotifyPropertyChanged, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Page has been chosen by the user to not participate in the wizard.
        /// </summary>
        bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the Headline of the Wizard page.
        /// </summary>
        string Headline { get; set; }

        /// <summary>
        /// Gets a value indicating whether validation passed or not.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the page can be skipped.
        /// </summary>
        bool IsSkippable { get; set; }

        /// <summary>
        /// Gets a value indicating whether to show an image for the page or not.
        /// </summary>
        bool ShowIcon { get; }

        /// <summary>
        /// Gets a value indicating whether or not to show the Breadcrumb bar on the page.
        /// </summary>
        bool ShowNavigationBar { get; }

        /// <summary>
        /// Gets or sets the title of the Wizard Page.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets a value indicating whether the page has been visited by the user before or not.
        /// </summary>
        bool Visited { get; }

        /// <summary>
        /// Gets a value indicating which buttons should be visible.
        /// </summary>
        WizardButtons VisibleButtons { get; }

        /// <summary>
        /// Gets a value indicating what the PreviousButton should say.
        /// </summary>
        string PreviousButtonText { get; }

        /// <summary>
        /// Gets a value indicating what the NextButton should say.
        /// </summary>
        string NextButtonText { get; }

        /// <summary>
        /// Gets a value indicating what the FinishButton should say.
        /// </summary>
        string FinishButtonText { get; }

        /// <summary>
        /// Gets a value indicating what the CancelButton should say.
        /// </summary>
        string CancelButtonText { get; }

        /// <summary>
        /// Gets a value indicating what the CustomButton1 should say.
        /// </summary>
        string CustomButton1Text { get; }

        /// <summary>
        /// Gets a value indicating what the CustomButton2 should say.
        /// </summary>
        string CustomButton2Text { get; }

        /// <summary>
        /// Gets a value indicating what the CustomButton1 should do if the user clicks it.
        /// </summary>
        RelayCommand CustomButton1Command { get; }

        /// <summary>
        /// Gets a value indicating what the CustomButton2 should do if the user clicks it.
        /// </summary>
        RelayCommand CustomButton2Command { get; }

        /// <summary>
        /// Gets the index of the page in the wizard.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets a value indicating whether this is the first page in the wizard.
        /// </summary>
        bool IsFirstPage { get; }

        /// <summary>
        /// Gets a value indicating whether this is the last page in the wizard.
        /// </summary>
        bool IsLastPage { get; }

        /// <summary>
        /// Gets the next page in a wizard, assuming we are currently on this page.
        /// </summary>
        /// <returns>The next page in the wizard.</returns>
        IWizardPageViewModel GetNextPage();

        /// <summary>
        /// Gets the previous page in a wizard, assuming we are currently on this page.
        /// </summary>
        /// <returns>The previous page in the wizard.</returns>
        IWizardPageViewModel GetPreviousPage();

        /// <summary>
        /// Performs necessary actions when this page is activated.
        /// </summary>
        void OnActivated();

        /// <summary>
        /// Performs necessary actions when this page is deactivated.
        /// </summary>
        void OnDeactivated();

        /// <summary>
        /// Performs necessary actions when Cancel is clicked.
        /// </summary>
        /// <returns>The result of processing the Cancel command.</returns>
        bool OnCancel();

        /// <summary>
        /// Performs necessary actions when Finish is clicked.
        /// </summary>
        void OnFinish();

        /// <summary>
        /// Performs necessary Validation for this page.
        /// </summary>
        /// <returns>True if the page passes validation checks, otherwise false.</returns>
        bool Validate();
    }
}
