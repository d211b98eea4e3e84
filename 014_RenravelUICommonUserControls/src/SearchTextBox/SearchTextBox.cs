/*
 * Extends TextBox so that buttons inside its control template raise their clicks again as routed
 * events of the text box itself. OnApplyTemplate finds a search button and an advanced-search
 * button by their template part names and hooks their Click events to private handlers. Those
 * handlers raise SearchButtonClick or AdvancedSearchButtonClick from this control. The static
 * constructor registers both events and the AdvancedSearchButtonVisibility property, which
 * defaults to Visible and is only stored here, since nothing in this class reads it.
 */
namespace Renravel.UI.Common.UserControls.SearchTextBox
{
    using System.Windows;
    using System.Windows.Controls;

    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent AdvancedSearchButtonClickEvent;
        public static readonly DependencyProperty AdvancedSearchButtonVisibilityProperty;
        public static readonly RoutedEvent SearchButtonClickEvent;

        public event RoutedEventHandler AdvancedSearchButtonClick
        {
            add => AddHandler(AdvancedSearchButtonClickEvent, value);
            remove => RemoveHandler(AdvancedSearchButtonClickEvent, value);
        }

        public event RoutedEventHandler SearchButtonClick
        {
            add => AddHandler(SearchButtonClickEvent, value);
            remove => RemoveHandler(SearchButtonClickEvent, value);
        }

        public Visibility AdvancedSearchButtonVisibility
        {
            get => (Visibility)GetValue(AdvancedSearchButtonVisibilityProperty);
            set => SetValue(AdvancedSearchButtonVisibilityProperty, value);
        }

        public override void OnApplyTemplate()
        {
            // If the template has no element with this name, or that element is not a Button, no
            // handler is attached and the matching event is never raised.
            if (GetTemplateChild("SearchTextBoxSearchButton") is Button searchButton)
            {
                searchButton.Click += this.SearchButton_Click;
            }

            if (GetTemplateChild("SearchTextBoxAdvancedSearchButton") is Button removeButton)
            {
                removeButton.Click += this.AdvancedSearchButton_Click;
            }

            base.OnApplyTemplate();
        }

        static SearchTextBox()
        {
            // Direct routing means only handlers attached to this SearchTextBox receive the event;
            // it does not bubble to ancestors or tunnel through them.
            AdvancedSearchButtonClickEvent = EventManager.RegisterRoutedEvent(
                "AdvancedSearchButtonClick",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler),
                typeof(SearchTextBox));

            AdvancedSearchButtonVisibilityProperty = DependencyProperty.Register(
                "AdvancedSearchButtonVisibility",
                typeof(Visibility),
                typeof(SearchTextBox),
                new PropertyMetadata(Visibility.Visible));

            SearchButtonClickEvent = EventManager.RegisterRoutedEvent(
                "SearchButtonClick",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler),
                typeof(SearchTextBox));
        }

        /// <summary>
        /// Raising a new event from this control lets listeners treat the click as coming from the
        /// SearchTextBox rather than from the inner template button.
        /// </summary>
        private void SearchButton_Click(object o, RoutedEventArgs eventArguments)
        {
            RaiseEvent(new RoutedEventArgs(SearchButtonClickEvent));
        }

        private void AdvancedSearchButton_Click(object o, RoutedEventArgs eventArguments)
        {
            RaiseEvent(new RoutedEventArgs(AdvancedSearchButtonClickEvent));
        }
    }
}
