using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Controls;
using Microsoft;

namespace EvneVex.UI.WizardFramework.ViewModels
{
  /// <summary>
  /// Implementation of the base wizard in a generic wizard framework
  /// </summary>
  public class WizardViewModel : ViewModelBase, IWizardViewModel
  {
    /// <summary>
    /// The default height of the wizard window.
    /// </summary>
    public const double DefaultHeight = 500.0;

    /// <summary>
    /// The default width of the wizard window.
    /// </summary>
    public const double DefaultWidth = 700.0;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WizardViewModel"/> class.
    /// </summary>
    public WizardViewModel()
    {
      // Created and hooked before any page can be added, so OnPagesCollectionChanged sees every
      // change to the collection.
      Pages = new ObservableCollection<IWizardPageViewModel>();
      Pages.CollectionChanged += OnPagesCollectionChanged;

      Height = DefaultHeight;
      Width = DefaultWidth;

      // Each CanExecute lambda reads an overridable Is...Enabled property. Close and Minimize have
      // no condition and can always execute.
      NextCommand = new RelayCommand(OnNextButtonPressed, () => IsNextButtonEnabled);
      PreviousCommand = new RelayCommand(OnPreviousButtonPressed, () => IsPreviousButtonEnabled);
      FinishCommand = new RelayCommand(OnFinishButtonPressed, () => IsFinishButtonEnabled);
      CancelCommand = new RelayCommand(OnCancelButtonPressed, () => IsCancelButtonEnabled);
      CloseCommand = new RelayCommand(OnCloseButtonPressed);
      MinimizeCommand = new RelayCommand(OnMinimizeButtonPressed);
      MinimizeWindowConnector = new ViewActionConnector();
    }

    #endregion

    #region Properties

    private string _title;

    /// <summary>
    /// Gets the title displayed in the window.
    /// </summary>
    public string Title
    {
      get => _title;
      set => SetProperty(ref _title, value);
    }

    private double _height;
    /// <summary>
    /// Gets the height of the Wizard.  This will adopt the size of the window if bound to one.
    /// </summary>
    public double Height
    {
      get => _height;
      set => SetProperty(ref _height, value);
    }

    private double _width;
    /// <summary>
    /// Gets the width of the Wizard.  This will adopt the size of the window if bound to one.
    /// </summary>
    public double Width
    {
      get => _width;
      set => SetProperty(ref _width, value);
    }

    /// <summary>
    /// True only while a queued rejection is reassigning ActivePage. It keeps the activation hooks
    /// from running for that reassignment.
    /// </summary>
    private bool IsActivePageReset { get; set; }

    private IWizardPageViewModel _activePage;
    /// <summary>
    /// Gets the current page of the wizard framework.
    /// </summary>
    /// <value>The active page.</value>
    public IWizardPageViewModel ActivePage
    {
      get => _activePage;
      set
      {
        // Assigning the page that is already active does nothing: no validation, no hooks, no
        // notifications.
        if (_activePage != value)
        {
          var oldActivePage = _activePage;
          // Stored before validation. Until a queued rejection runs, ActivePage already reads the
          // requested page, even though no change was announced.
          _activePage = value;
          if (oldActivePage != null)
          {
            // IndexOf returns -1 for a page that is not in Pages.
            var oldPageIndex = Pages.IndexOf(oldActivePage);
            var newPageIndex = Pages.IndexOf(value);
            // Only forward moves are validated, from the old page up to but not including the
            // target. Moving from index 1 to 4 validates pages 1, 2 and 3; a backward move or a
            // target outside Pages runs no checks.
            for (var i = oldPageIndex; i < Pages.Count && i < newPageIndex; i++)
            {
              var page = Pages[i];
              // The first page that fails stops the move, and the pages after it are not
              // validated.
              if (!page.Validate())
              {
                // Reject this page change and set the active page to this invalid page.  The UI thread needs to take care of it in this case though.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                  // The flag is cleared in finally, so an exception from the reassignment cannot
                  // leave later page changes without their activation hooks.
                  try
                  {
                    IsActivePageReset = true;
                    // The failing page lies before the rejected target, so this nested set is a
                    // backward move and runs no validation.
                    ActivePage = page;
                  }
                  finally
                  {
                    IsActivePageReset = false;
                  }
                }), DispatcherPriority.Normal);
                // The rejected target gets no hooks or notifications here; the queued reassignment
                // raises the notifications.
                return;
              }
            }
          }

          // Skipped during a rejection reset, so neither the page the user tried to leave nor the
          // failing page it returns to gets OnDeactivated or OnActivated.
          if (!IsActivePageReset)
          {
            // The old page is deactivated before the new one is activated.
            oldActivePage?.OnDeactivated();
            _activePage?.OnActivated();
          }

          // Button visibility, enablement and text all derive from ActivePage, so every property
          // is announced again.
          NotifyAllPropertiesChanged();
        }
      }
    }

    private bool? _dialogResult;
    /// <summary>
    /// Gets the dialog result, if any, on completion or cancel (not close).
    /// </summary>
    public bool? DialogResult
    {
      get => _dialogResult;
      set => SetProperty(ref _dialogResult, value);
    }

    /// <summary>
    /// Gets a collection of pages on this wizard.
    /// </summary>
    public ObservableCollection<IWizardPageViewModel> Pages { get; }
    #endregion

    #region IWizardViewModel

    /// <summary>
    /// Determines which buttons will be visible to the user.  Overriding this is an
    /// easy way to defer button visibility to the ActivePage instead.
    /// </summary>
    /// <value>The visible buttons.</value>
    public virtual WizardButtons VisibleButtons => ActivePage?.VisibleButtons ?? WizardButtons.AllNonCustom;

    /// <summary>
    /// Gets whether the previous button is visible.
    /// </summary>
    /// <value><c>true</c> if previous button visible; otherwise, <c>false</c>.</value>
    public bool PreviousButtonVisible => VisibleButtons.HasFlag(WizardButtons.PreviousButton) && ActivePage != Pages.First();

    /// <summary>
    /// Gets whether the next button is visible.
    /// </summary>
    /// <value><c>true</c> if next button visible; otherwise, <c>false</c>.</value>
    public bool NextButtonVisible => VisibleButtons.HasFlag(WizardButtons.NextButton);

    /// <summary>
    /// Gets whether the finish button is visible.
    /// </summary>
    /// <value><c>true</c> if finish button visible; otherwise, <c>false</c>.</value>
    public bool FinishButtonVisible => VisibleButtons.HasFlag(WizardButtons.FinishButton);

    /// <summary>
    /// Gets whether the cancel button is visible.
    /// </summary>
    /// <value><c>true</c> if cancel button visible; otherwise, <c>false</c>.</value>
    public bool CancelButtonVisible => VisibleButtons.HasFlag(WizardButtons.CancelButton);

    /// <summary>
    /// Gets whether the first custom button is visible.
    /// </summary>
    /// <value><c>true</c> if custom button 1 visible; otherwise, <c>false</c>.</value>
    public bool CustomButton1Visible => VisibleButtons.HasFlag(WizardButtons.CustomButton1);

    /// <summary>
    /// Gets whether the second custom button is visible.
    /// </summary>
    /// <value><c>true</c> if custom button 2 visible; otherwise, <c>false</c>.</value>
    public bool CustomButton2Visible => VisibleButtons.HasFlag(WizardButtons.CustomButton2);

    #endregion

    #region Text Properties

    /// <summary>
    /// Gets the text for the previous button.
    /// </summary>
    /// <value>The text for the previous button.</value>
    public string PreviousButtonText => !string.IsNullOrEmpty(ActivePage?.PreviousButtonText) ?  ActivePage?.PreviousButtonText : DefaultPreviousButtonText;

    /// <summary>
    /// Gets the text for the next button.
    /// </summary>
    /// <value>The text for the next button.</value>
    public string NextButtonText => !string.IsNullOrEmpty(ActivePage?.NextButtonText) ? ActivePage?.NextButtonText : DefaultNextButtonText;

    /// <summary>
    /// Gets the text for the finish button.
    /// </summary>
    /// <value>The text for the finish button.</value>
    public string FinishButtonText => !string.IsNullOrEmpty(ActivePage?.FinishButtonText) ? ActivePage?.FinishButtonText : DefaultFinishButtonText;

    /// <summary>
    /// Gets the text for the cancel button.
    /// </summary>
    /// <value>The text for the cancel button.</value>
    public string CancelButtonText => !string.IsNullOrEmpty(ActivePage?.CancelButtonText) ? ActivePage?.CancelButtonText : DefaultCancelButtonText;
    /// <summary>
    /// Gets the text for the Custom1 button.
    /// </summary>
    /// <value>The text for the Custom1 button.</value>
    public string CustomButton1Text => !string.IsNullOrEmpty(ActivePage?.CustomButton1Text) ? ActivePage?.CustomButton1Text : DefaultCustomButton1Text;

    /// <summary>
    /// Gets the text for the Custom2 button.
    /// </summary>
    /// <value>The text for the Custom2 button.</value>
    public string CustomButton2Text => !string.IsNullOrEmpty(ActivePage?.CustomButton2Text) ? ActivePage?.CustomButton2Text : DefaultCustomButton2Text;

    #endregion

    #region Default Text Properties

    /// <summary>
    /// Gets the default text for the next button.
    /// </summary>
    /// <value>The default text for the next button.</value>
    public virtual string DefaultNextButtonText => "_Next";

    /// <summary>
    /// Gets the default text for the previous button.
    /// </summary>
    /// <value>The default text for the previous button.</value>
    public virtual string DefaultPreviousButtonText => "_Back";

    /// <summary>
    /// Gets the default text for the Finish button.
    /// </summary>
    /// <value>The default text for the Finish button.</value>
    public virtual string DefaultFinishButtonText => "_Finish";

    /// <summary>
    /// Gets the default text for the cancel button.
    /// </summary>
    /// <value>The default text for the cancel button.</value>
    public virtual string DefaultCancelButtonText => "Cancel";

    /// <summary>
    /// Gets the default text for the Custom1 button.
    /// </summary>
    /// <value>The default text for the Custom1 button.</value>
    public virtual string DefaultCustomButton1Text => string.Empty;

    /// <summary>
    /// Gets the default text for the Custom2 button.
    /// </summary>
    /// <value>The default text for the Custom2 button.</value>
    public virtual string DefaultCustomButton2Text => string.Empty;

    #endregion

    #region Commands

    /// <summary>
    /// Gets the NextCommand.
    /// </summary>
    public ICommand NextCommand { get; }

    /// <summary>
    /// Gets the PreviousCommand.
    /// </summary>
    public ICommand PreviousCommand { get; }

    /// <summary>
    /// Gets the FinishCommand.
    /// </summary>
    public ICommand FinishCommand { get; }

    /// <summary>
    /// Gets the CancelCommand.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets the CloseCommand.
    /// </summary>
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Gets the MinimizCommand.
    /// </summary>
    public ICommand MinimizeCommand { get; }

    /// <summary>
    /// Gets the MinimizeWindowConnector.
    /// </summary>
    public ViewActionConnector MinimizeWindowConnector { get; }

    #endregion

    #region Virtual methods

    /// <summary>
    /// Virtual method called when the page collection changes. Gives derived classes the opportunity to customize.
    /// </summary>
    /// <param name="sender">Object sending event.</param>
    /// <param name="e">Arguments.</param>
    protected virtual void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
    }



    /// <summary>
    /// Starts the wizard by activating its first page.
    /// </summary>
    public virtual void Start()
    {
      // Pages must hold at least one page, because First throws InvalidOperationException on an
      // empty collection. On the first call there is no previous page, so nothing is validated.
      ActivePage = Pages.First();
    }

    /// <summary>
    /// Gets the next page based on the page.
    /// </summary>
    /// <returns>Returns the next page or <c>null</c> if there are no more pages.</returns>
    public virtual IWizardPageViewModel GetNextPage()
    {
      // The page's own GetNextPage wins. When it returns null, Index + 1 picks the following entry
      // in Pages, so Index is expected to match the page's position there. The last page yields
      // null.
      return ActivePage?.GetNextPage() ?? (ActivePage.IsLastPage ? null : Pages[ActivePage.Index + 1]);
    }

    /// <summary>
    /// Gets the previous page based on the page.
    /// </summary>
    /// <returns>Returns the previous  page or <c>null</c> if there are no more pages.</returns>
    public virtual IWizardPageViewModel GetPreviousPage()
    {
      // Same fallback rule as GetNextPage but with Index - 1. The first page yields null.
      return ActivePage?.GetPreviousPage() ?? (ActivePage.IsFirstPage ? null : Pages[ActivePage.Index - 1]);
    }

    #endregion

    #region Default Commands

    #region NextCommand

    /// <summary>
    /// Gets whether the next button is enabled.
    /// </summary>
    /// <value><c>true</c> if next button enabled; otherwise, <c>false</c>.</value>
    protected virtual bool IsNextButtonEnabled => ActivePage != Pages.Last();

    private void OnNextButtonPressed()
    {
      var nextPage = GetNextPage();
      // Assigning runs the forward validation in the ActivePage setter, which may reject the move
      // after this method returns.
      ActivePage = nextPage;
    }
    #endregion

    #region PreviousCommand
    /// <summary>
    /// Gets whether the previous button is enabled.
    /// </summary>
    /// <value><c>true</c> if previous button enabled; otherwise, <c>false</c>.</value>
    protected virtual bool IsPreviousButtonEnabled => ActivePage != Pages.First();

    private void OnPreviousButtonPressed()
    {
      var previousPage = GetPreviousPage();
      // This is a backward move, so the ActivePage setter validates nothing for it.
      ActivePage = previousPage;
    }

    #endregion

    #region FinishCommand

    /// <summary>
    /// Gets whether the finish button is enabled.
    /// </summary>
    /// <value><c>true</c> if finish button enabled; otherwise, <c>false</c>.</value>
    protected virtual bool IsFinishButtonEnabled => Pages.All(p => (p.Visited || p.IsSkippable) && p.IsValid);

    private void OnFinishButtonPressed()
    {
      // The button's enablement looks at every page, but this only validates the active page
      // before finishing.
      if (CanFinish())
      {
        Finish();
      }
    }

    /// <summary>
    /// Return whether or not this wizard can finish.
    /// </summary>
    /// <returns>False to prevent Finish</returns>
    protected virtual bool CanFinish()
    {
      // With no active page the wizard cannot finish.
      return ActivePage?.Validate() ?? false;
    }

    /// <summary>
    /// Called if the wizard should finish.
    /// </summary>
    protected virtual void Finish()
    {
      // The page's OnFinish runs before DialogResult changes, so anything reacting to the result
      // sees the page already finished.
      ActivePage?.OnFinish();

      DialogResult = true;
    }

    #endregion

    #region CancelCommand

    /// <summary>
    /// Gets whether the cancel button is enabled.
    /// </summary>
    /// <value><c>true</c> if cancel button enabled; otherwise, <c>false</c>.</value>
    protected virtual bool IsCancelButtonEnabled => true;

    private void OnCancelButtonPressed()
    {
      if (CanCancel())
      {
        Cancel();
      }
    }

    /// <summary>
    /// Return whether or not this wizard step can cancel.
    /// </summary>
    /// <returns>False to prevent cancel</returns>
    protected virtual bool CanCancel()
    {
      return true;
    }

    /// <summary>
    /// Called if the wizard should be canceled.
    /// </summary>
    protected virtual void Cancel()
    {
      // The active page can veto cancelling by returning false from OnCancel. With no active page,
      // DialogResult is left unchanged.
      if (ActivePage?.OnCancel() ?? false)
      {
        DialogResult = false;
      }
    }

    #endregion CancelCommand

    #region Close

    private void OnCloseButtonPressed()
    {
      if (CanClose())
      {
        Close();
      }
    }

    /// <summary>
    /// Return whether or not this wizard can close.
    /// </summary>
    /// <returns>False to prevent close</returns>
    protected virtual bool CanClose()
    {
      // Closing follows the same rules as cancelling.
      return CanCancel();
    }

    /// <summary>
    /// Called if the wizard should be closed.
    /// </summary>
    protected virtual void Close()
    {
      // A close therefore sets DialogResult to false exactly when a cancel would.
      Cancel();
    }

    #endregion

    #region Minimize

    private void OnMinimizeButtonPressed()
    {
      // This has an effect only if the view has connected a minimize action.
      MinimizeWindowConnector?.Execute();
    }

    #endregion

    #endregion
  }
}
