/*
 * Declares what a wizard view model exposes to its view: an ordered collection of page view models
 * with one active page, the window's width and height, the current and default text of each wizard
 * button, which buttons are visible, and commands for moving back and forward, finishing,
 * cancelling, closing and minimizing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Controls;

namespace EvneVex.UI.WizardFramework.ViewModels
{
    /// <summary>
    /// View model interface for a wizard.
    /// </summary>
    public interface IWizardViewModel : IViewModel, IServiceProvider, IPersistUIState, IDragSourceViewModel, IDropTargetViewModel, INotifyPropertyChanged, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// The setter lets the active page be changed, for example when navigating between pages.
        /// </summary>
        IWizardPageViewModel ActivePage { get; set; }

        double Height { get; set; }

        ObservableCollection<IWizardPageViewModel> Pages { get; }

        double Width { get; set; }

        IWizardPageViewModel GetNextPage();
        IWizardPageViewModel GetPreviousPage();
        string DefaultPreviousButtonText { get; }
        string DefaultNextButtonText { get; }
        string DefaultFinishButtonText { get; }
        string DefaultCancelButtonText { get; }
        string PreviousButtonText { get; }
        string NextButtonText { get; }
        string FinishButtonText { get; }
        string CancelButtonText { get; }
        /// <summary>
        /// One flag per button, matching the buttons in the WizardButtons flags that each page
        /// reports as VisibleButtons.
        /// </summary>
        bool PreviousButtonVisible { get; }
        bool NextButtonVisible { get; }
        bool FinishButtonVisible { get; }
        bool CancelButtonVisible { get; }
        bool CustomButton1Visible { get; }
        bool CustomButton2Visible { get; }
        ICommand PreviousCommand { get; }
        ICommand FinishCommand { get; }
        ICommand CancelCommand { get; }
        ICommand CloseCommand { get; }
        ICommand NextCommand { get; }
        ICommand MinimizeCommand { get; }
        ViewActionConnector MinimizeWindowConnector { get; }

        /// <summary>
        /// Takes no arguments and returns nothing, so it can only work on state exposed by this
        /// interface.
        /// </summary>
        void Start();
    }
}
