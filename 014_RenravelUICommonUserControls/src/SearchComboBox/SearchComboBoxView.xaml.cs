/*
 * Code-behind for a search box that widens and changes color when it gets focus, runs a delayed
 * quick search through a view model while the user types, and navigates to a chosen result through
 * a bound command. Each text change restarts a 500 ms timer, and its tick sends the query text and
 * result type to the view model. Enter or the search button searches at once. Picking a result
 * clears the results and text and executes the navigation command. If focus had expanded the box,
 * navigation also clears keyboard focus and animates back, unless the box is kept expanded. The
 * _searchWasStartedForSearchBox flag ties one focus-driven expansion to the collapse that ends it.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Prism.Commands;

#endregion

namespace Renravel.UI.Common.UserControls.SearchComboBox
{
    public partial class SearchComboBoxView : Renravel.Infrastructure.Composition.ViewUserControlBase, ISearchComboBoxView
    {
        /// <summary>
        /// Target color of the expand animation. ExpandSearchComboBox reads its Color, so it must
        /// be set before the box can get focus.
        /// </summary>
        public static readonly DependencyProperty ActiveBackgroundBrushProperty = DependencyProperty.Register("ActiveBackgroundBrush", typeof(SolidColorBrush), typeof(SearchComboBoxView), new PropertyMetadata(null));

        /// <summary>
        /// The brush instance whose Color is animated in place. Its change callback assigns the new
        /// value back through the setter, where the equality check returns because the value is
        /// already stored.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(SolidColorBrush), typeof(SearchComboBoxView), new PropertyMetadata(null, OnBackgroundBrushChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SearchComboBoxView), new PropertyMetadata(false));

        /// <summary>
        /// When true, focus never triggers the expand animation and navigation never collapses the
        /// box.
        /// </summary>
        public static readonly DependencyProperty KeepSearchComboBoxExpandedProperty = DependencyProperty.Register("KeepSearchComboBoxExpanded", typeof(bool), typeof(SearchComboBoxView), new PropertyMetadata(false));

        /// <summary>
        /// Width the text box animates to on expand and from on collapse. The control's MinWidth is
        /// the other end. It defaults to 0.
        /// </summary>
        public static readonly DependencyProperty MaxWidthExpandedProperty = DependencyProperty.Register("MaxWidthExpanded", typeof(double), typeof(SearchComboBoxView), new PropertyMetadata(0.0));

        /// <summary>
        /// Executed with the selected QuickSearchResult. NavigateToSelectedItem calls it directly,
        /// so it must be set before Enter, a result click or a search reaches navigation.
        /// </summary>
        public static readonly DependencyProperty NavigateToSelectedItemCommandProperty = DependencyProperty.Register("NavigateToSelectedItemCommand", typeof(DelegateCommand<QuickSearchResult>), typeof(SearchComboBoxView), new PropertyMetadata(null));

        /// <summary>
        /// Sent to the view model with every search, automatic or immediate. It defaults to Entity.
        /// </summary>
        public static readonly DependencyProperty QuickSearchResultTypeProperty = DependencyProperty.Register("QuickSearchResultType", typeof(QuickSearchResultType), typeof(SearchComboBoxView), new PropertyMetadata(QuickSearchResultType.Entity));

        public static readonly DependencyProperty ShowAdvancedSearchButtonProperty = DependencyProperty.Register("ShowAdvancedSearchButton", typeof(bool), typeof(SearchComboBoxView), new PropertyMetadata(true));

        /// <summary>
        /// Shared duration of the width and color animations in both directions. It defaults to 100
        /// ms.
        /// </summary>
        public static readonly DependencyProperty TransitionTimeProperty = DependencyProperty.Register("TransitionTime", typeof(Duration), typeof(SearchComboBoxView), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(100.0))));

        /// <summary>
        /// Delay timer: every text change stops and restarts it, so a search runs only once typing
        /// pauses for the full interval.
        /// </summary>
        private readonly DispatcherTimer _searchTimer;

        /// <summary>
        /// Set by ExpandSearchComboBox and reset after navigation. While set, further focus does
        /// not re-run the expansion, and navigation knows it must clear focus and possibly
        /// collapse.
        /// </summary>
        private bool _searchWasStartedForSearchBox;

        /// <summary>
        /// Brush color captured just before expanding, restored by the collapse animation.
        /// </summary>
        private Color _originalBackgroundColor;

        private ISearchComboBoxViewModel viewModel;

        public DelegateCommand<QuickSearchResult> NavigateToSelectedItemCommand
        {
            get => (DelegateCommand<QuickSearchResult>) GetValue(NavigateToSelectedItemCommandProperty);
            // Skips SetValue when the value is unchanged. The other wrapper setters follow the
            // same pattern.
            set
            {
                if (Equals(NavigateToSelectedItemCommand, value))
                {
                    return;
                }

                SetValue(NavigateToSelectedItemCommandProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get => (bool) GetValue(IsReadOnlyProperty);
            set
            {
                if (IsReadOnly == value)
                {
                    return;
                }

                SetValue(IsReadOnlyProperty, value);
            }
        }

        public Duration TransitionTime
        {
            get => (Duration) GetValue(TransitionTimeProperty);
            set
            {
                if (TransitionTime.Equals(value))
                {
                    return;
                }

                SetValue(TransitionTimeProperty, value);
            }
        }

        public double MaxWidthExpanded
        {
            get => (double) GetValue(MaxWidthExpandedProperty);
            set
            {
                if (MaxWidthExpanded == value)
                {
                    return;
                }

                SetValue(MaxWidthExpandedProperty, value);
            }
        }

        public QuickSearchResultType QuickSearchResultType
        {
            get => (QuickSearchResultType) GetValue(QuickSearchResultTypeProperty);
            set
            {
                if (QuickSearchResultType == value)
                {
                    return;
                }

                SetValue(QuickSearchResultTypeProperty, value);
            }
        }

        public bool ShowAdvancedSearchButton
        {
            get => (bool) GetValue(ShowAdvancedSearchButtonProperty);
            set
            {
                if (ShowAdvancedSearchButton == value)
                {
                    return;
                }

                SetValue(ShowAdvancedSearchButtonProperty, value);
            }
        }

        public bool KeepSearchComboBoxExpanded
        {
            get => (bool) GetValue(KeepSearchComboBoxExpandedProperty);
            set
            {
                if (KeepSearchComboBoxExpanded == value)
                {
                    return;
                }

                SetValue(KeepSearchComboBoxExpandedProperty, value);
            }
        }

        public SolidColorBrush BackgroundBrush
        {
            get => (SolidColorBrush) GetValue(BackgroundBrushProperty);
            set
            {
                if (Equals(BackgroundBrush, value))
                {
                    return;
                }

                SetValue(BackgroundBrushProperty, value);
            }
        }

        public System.Windows.Media.SolidColorBrush ActiveBackgroundBrush
        {
            get => (SolidColorBrush) GetValue(ActiveBackgroundBrushProperty);
            set
            {
                if (Equals(ActiveBackgroundBrush, value))
                {
                    return;
                }

                SetValue(ActiveBackgroundBrushProperty, value);
            }
        }

        /// <summary>
        /// Plain field, not a dependency property, so replacing it notifies nothing.
        /// </summary>
        public ISearchComboBoxViewModel ViewModel
        {
            get => this.viewModel;
            set
            {
                if (Equals(this.viewModel, value))
                {
                    return;
                }

                this.viewModel = value;
            }
        }

        public SearchComboBoxView()
        {
            this.InitializeComponent();

            // The view model comes from the service factory at construction rather than from the
            // DataContext.
            this.ViewModel = Renravel.Common.ServiceLocation.ServiceFactory.Current.Create<ISearchComboBoxViewModel>();

            // Input priority lets the tick run alongside input processing.
            this._searchTimer = new DispatcherTimer(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(500) };
            this._searchTimer.Tick += this.HandleSearchTimerTick;
        }

        private static void OnBackgroundBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((SearchComboBoxView) o).BackgroundBrush = (SolidColorBrush) e.NewValue;
        }

        private void NavigateToSelectedItem()
        {
            // When the command rejects the current SelectedItem, nothing changes: results, text
            // and expansion stay as they are.
            if (!this.NavigateToSelectedItemCommand.CanExecute(this.ViewModel.SelectedItem))
            {
                return;
            }

            // Read before the results and text are cleared, so the command still receives the item
            // that was selected.
            QuickSearchResult selectedItem = this.ViewModel.SelectedItem;
            this.ViewModel.SearchResults = null;
            this.SearchQueryTextBox.Text = string.Empty;
            this.NavigateToSelectedItemCommand.Execute(selectedItem);

            // Only a focus-driven expansion is undone. Navigation without a prior expansion ends
            // here.
            if (!this._searchWasStartedForSearchBox)
            {
                return;
            }

            // Clearing focus and resetting the flag together let the next GotFocus expand the box
            // again.
            Keyboard.ClearFocus();
            this._searchWasStartedForSearchBox = false;

            if (this.KeepSearchComboBoxExpanded)
            {
                return;
            }

            this.CollapseSearchComboBox();
        }

        /// <summary>
        /// Mirror of ExpandSearchComboBox. Width goes from MaxWidthExpanded back to MinWidth, and
        /// the color returns to the one saved before expanding. The animations hold their end
        /// values once finished.
        /// </summary>
        private void CollapseSearchComboBox()
        {
            DoubleAnimation widthAnimation = new DoubleAnimation
            {
                From = this.MaxWidthExpanded,
                To = this.MinWidth,
                Duration = this.TransitionTime
            };

            ColorAnimation colorAnimation = new ColorAnimation
            {
                To = this._originalBackgroundColor,
                Duration = this.TransitionTime
            };

            this.BackgroundBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            this.SearchQueryTextBox.BeginAnimation(WidthProperty, widthAnimation);
        }

        private void HandleSearchButtonClickEvent(object sender, RoutedEventArgs eventArgs)
        {
            this.PerformSearch();
        }

        private void HandleSearchQueryTextBoxGotFocusEvent(object o, RoutedEventArgs args)
        {
            // A box kept expanded is never animated by focus.
            if (this.KeepSearchComboBoxExpanded)
            {
                return;
            }

            // Already expanded and not yet navigated, so expanding again would restart the
            // animations.
            if (this._searchWasStartedForSearchBox)
            {
                return;
            }

            this.ExpandSearchComboBox();
        }

        /// <summary>
        /// Lets the arrow keys move between the text box and the list. Down moves focus into the
        /// list when no list item has it. Up on the first item sends focus back to the text box.
        /// </summary>
        private void HandleResultsListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && !(FocusManager.GetFocusScope(this.ResultsList).GetValue(FocusManager.FocusedElementProperty) is ListBoxItem))
            {
                this.ResultsList.Focus();
            }

            if (e.Key == Key.Up && FocusManager.GetFocusScope(this.ResultsList).GetValue(FocusManager.FocusedElementProperty) is ListBoxItem && this.ResultsList.SelectedIndex == 0)
            {
                this.SearchQueryTextBox.Focus();
                // Caret at the end so typing continues the query, and the selection is cleared so
                // no list item stays selected.
                this.SearchQueryTextBox.CaretIndex = this.SearchQueryTextBox.Text.Length;
                this.ResultsList.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Handled on key up for Enter only. With a selection it navigates. Otherwise it searches,
        /// and PerformSearch then tries to navigate with whatever the view model selects.
        /// </summary>
        private void HandlePreviewKeyUpEvent(object sender, KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == Key.Return)
            {
                if (this.ViewModel.SelectedItem != null)
                {
                    this.NavigateToSelectedItem();
                    return;
                }

                this.PerformSearch();
            }
        }

        private void HandleSearchQueryTextBoxTextChangedEvent(object o, TextChangedEventArgs args)
        {
            // Stop then Start resets the countdown. For example, typing three characters 200 ms
            // apart gives one search 500 ms after the last one.
            this._searchTimer.Stop();
            this._searchTimer.Start();
        }

        private void HandleResultsListMouseUpEvent(object o, MouseButtonEventArgs args)
        {
            this.NavigateToSelectedItem();
        }

        private void HandleSearchTimerTick(object o, EventArgs args)
        {
            // Stopping makes the tick fire once per pause instead of repeating every 500 ms.
            this._searchTimer.Stop();
            this.ViewModel.PerformSearch(this.SearchQueryTextBox.Text, this.QuickSearchResultType);
            // Clears any selection left from the previous results so Enter does not navigate to a
            // stale item.
            this.ResultsList.SelectedIndex = -1;
        }

        /// <summary>
        /// Widens the text box from MinWidth to MaxWidthExpanded and animates the background to the
        /// active color over TransitionTime. It marks the box as expanded so the next navigation
        /// can collapse it.
        /// </summary>
        private void ExpandSearchComboBox()
        {
            DoubleAnimation widthAnimation = new DoubleAnimation
            {
                From = this.MinWidth,
                To = this.MaxWidthExpanded,
                Duration = this.TransitionTime
            };

            ColorAnimation colorAnimation = new ColorAnimation
            {
                To = this.ActiveBackgroundBrush.Color,
                Duration = this.TransitionTime
            };

            // Saved before the color animation starts, so the collapse can return to this color.
            this._originalBackgroundColor = this.BackgroundBrush.Color;

            this.SearchQueryTextBox.BeginAnimation(WidthProperty, widthAnimation);
            this.BackgroundBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            this._searchWasStartedForSearchBox = true;
        }

        /// <summary>
        /// Immediate search for the button and for Enter without a selection. It cancels any
        /// pending delayed search so the query is not sent twice, then attempts navigation. The
        /// command's CanExecute decides whether anything happens.
        /// </summary>
        private void PerformSearch()
        {
            this._searchTimer.Stop();
            this.ViewModel.PerformSearch(this.SearchQueryTextBox.Text, this.QuickSearchResultType);
            this.NavigateToSelectedItem();
        }
    }
}
