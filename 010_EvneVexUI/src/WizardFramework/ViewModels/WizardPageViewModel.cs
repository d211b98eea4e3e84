/*
 * Base view model for one wizard page. It tracks the page's position in the owning wizard's page
 * collection and reports first and last status, visit state, validity and which navigation buttons
 * to show. The constructor subscribes to the pages collection, so every change to that collection
 * recomputes Index. Derived pages override the virtual members for navigation targets, button
 * captions, activation, cancel, finish and extra validity.
 */
using System.Collections.Specialized;
using EvneVex.UI.Controls;

namespace EvneVex.UI.WizardFramework.ViewModels
{
    public class WizardPageViewModel<TWizard> : ViewModelBase, IWizardPageViewModel
        where TWizard : IWizardViewModel
    {
        private bool _isSkippable;
        private string _headline;
        private bool _showIcon;
        private bool _showNavigationBar;
        private string _title;
        private bool _visited;
        private int _index;
        /// <summary>
        /// Holds IsLastPage from the previous refresh, because adding or removing pages after this
        /// one changes last-page status without changing Index.
        /// </summary>
        private bool _wasLastPage;

        public WizardPageViewModel(TWizard wizard)
        {
            Wizard = wizard;

            ShowNavigationBar = true;

            Wizard.Pages.CollectionChanged += this.OnPagesCollectionChangedPrivate;

            // Runs once at construction so Index starts from the page's current place in
            // Wizard.Pages.
            this.RefreshIndex();
        }

        public TWizard Wizard { get; }
        public bool Disabled { get; set; }

        public string Headline
        {
            get { return _headline; }
            set { SetProperty(ref _headline, value); }
        }

        public int Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this page has valid data.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this page is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid => AreAllTextBoxViewModelsValid() && IsValidCore;

        public bool IsSkippable
        {
            get { return _isSkippable; }
            set { SetProperty(ref _isSkippable, value); }
        }

        public bool ShowIcon
        {
            get { return _showIcon; }
            set { SetProperty(ref _showIcon, value); }
        }

        public bool ShowNavigationBar
        {
            get { return _showNavigationBar; }
            set { SetProperty(ref _showNavigationBar, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool Visited
        {
            get { return _visited; }
            private set { SetProperty(ref _visited, value); }
        }

        public RelayCommand CustomButton1Command { get; protected set; }
        public RelayCommand CustomButton2Command { get; protected set; }

        /// <summary>
        /// With 3 pages only Index 2 is last. With an empty collection Count-1 is -1, so a page
        /// whose Index is -1 counts as last.
        /// </summary>
        public bool IsLastPage => Index == (Wizard.Pages.Count - 1);
        public bool IsFirstPage => Index == 0;

        private void RefreshIndex()
        {
            // hadFirst is read before Index is overwritten. IsFirstPage and IsLastPage are
            // computed properties, so their changes must be raised here by hand.
            var hadLast = _wasLastPage;
            var hadFirst = IsFirstPage;

            Index = Wizard.Pages.IndexOf(this);
            _wasLastPage = IsLastPage;

            if (hadLast != IsLastPage)
            {
                NotifyPropertyChanged(nameof(IsLastPage));
            }

            if (hadFirst != IsFirstPage)
            {
                NotifyPropertyChanged(nameof(IsFirstPage));
            }
        }

        private void OnPagesCollectionChangedPrivate(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Index is refreshed before the derived hook runs, so overrides see the new position.
            this.RefreshIndex();
            this.OnPagesCollectionChanged(sender, e);
        }

        protected virtual void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public virtual void OnActivated()
        {
            // Visited is set before the full notification so that the notification includes it.
            Visited = true;
            this.NotifyAllPropertiesChanged();
        }

        public virtual void OnDeactivated()
        {
        }

        public virtual bool OnCancel()
        {
            return true;
        }

        public virtual void OnFinish()
        {
        }
        
        /// <summary>
        /// Reads the live position on each call, unlike Index, which is cached and updated only on
        /// collection changes.
        /// </summary>
        public int GetPageIndex()
        {
            return Wizard.Pages.IndexOf(this);
        }

        public virtual IWizardPageViewModel GetNextPage()
        {
            return null;
        }

        public virtual IWizardPageViewModel GetPreviousPage()
        {
            return null;
        }

        public virtual string NextButtonText => null;
        public virtual string PreviousButtonText => null;
        public virtual string FinishButtonText => null;
        public virtual string CancelButtonText => null;
        public virtual string CustomButton1Text => null;
        public virtual string CustomButton2Text => null;

        public virtual WizardButtons VisibleButtons
        {
            get
            {
                // Middle pages show Next, Previous and Cancel, and the last page shows only
                // Finish. A single-page wizard counts as first, so it shows Next and Cancel rather
                // than Finish.
                if (!this.IsFirstPage)
                {
                    if (!this.IsLastPage)
                    {
                        return (WizardButtons.NextButton
                            | WizardButtons.PreviousButton
                            | WizardButtons.CancelButton);
                    }
                    else
                    {
                        return WizardButtons.FinishButton;
                    }
                }
                else
                {
                    return (WizardButtons.NextButton | WizardButtons.CancelButton);
                }
            }
        }

        protected virtual bool IsValidCore => true;

        protected override void OnNotifyAllPropertiesChanged()
        {
            base.OnNotifyAllPropertiesChanged();

            // Each full refresh of this page also refreshes the owning wizard's bindings.
            this.Wizard.NotifyAllPropertiesChanged();
        }

        public virtual bool Validate()
        {
            // Text box validation runs before IsValid is read, so IsValid reflects this pass.
            this.ValidateAllTextBoxViewModels();

            return this.IsValid;
        }
    }
}
