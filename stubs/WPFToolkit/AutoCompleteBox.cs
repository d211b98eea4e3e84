// Stand-in for System.Windows.Controls.AutoCompleteBox (WPF Toolkit): a text box whose drop-down lists the items of
// ItemsSource that start with the typed text. Its template supplies the parts "Text" (TextBox), "Selector" (ListBox)
// and "Popup" (Popup); choosing an item puts its text in the box.
using System.Collections;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Selector", Type = typeof(ListBox))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, (d, e) => ((AutoCompleteBox)d).OnTextChanged()));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((AutoCompleteBox)d).UpdateSuggestions()));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            nameof(IsDropDownOpen), typeof(bool), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(false, (d, e) => ((AutoCompleteBox)d).UpdatePopup()));

        private TextBox _textBox;
        private ListBox _selector;
        private Popup _popup;
        private bool _isUpdatingText;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public override void OnApplyTemplate()
        {
            if (_textBox != null)
            {
                _textBox.TextChanged -= OnTextBoxTextChanged;
                _textBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
            }
            if (_selector != null)
            {
                _selector.SelectionChanged -= OnSelectorSelectionChanged;
                _selector.PreviewMouseLeftButtonUp -= OnSelectorMouseUp;
            }
            base.OnApplyTemplate();

            _textBox = GetTemplateChild("Text") as TextBox;
            _selector = GetTemplateChild("Selector") as ListBox;
            _popup = GetTemplateChild("Popup") as Popup;

            if (_textBox != null)
            {
                _textBox.Text = Text ?? string.Empty;
                _textBox.TextChanged += OnTextBoxTextChanged;
                _textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            }
            if (_selector != null)
            {
                _selector.SelectionChanged += OnSelectorSelectionChanged;
                _selector.PreviewMouseLeftButtonUp += OnSelectorMouseUp;
            }
            UpdateSuggestions();
            UpdatePopup();
        }

        private void OnTextChanged()
        {
            if (_textBox != null && !_isUpdatingText && _textBox.Text != (Text ?? string.Empty)) _textBox.Text = Text ?? string.Empty;
            UpdateSuggestions();
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            _isUpdatingText = true;
            try
            {
                Text = _textBox.Text;
            }
            finally
            {
                _isUpdatingText = false;
            }
            // The drop-down opens whenever any item matches. An empty text matches every item, so
            // clearing the box lists them all, where the toolkit control closes the drop-down
            // below MinimumPrefixLength characters (one by default).
            if (IsKeyboardFocusWithin && ItemsSource != null) IsDropDownOpen = _selector != null && _selector.Items.Count > 0;
        }

        private void OnSelectorSelectionChanged(object sender, SelectionChangedEventArgs e) => SelectionChanged?.Invoke(this, e);

        /// <summary>Down moves into the list; Enter or a click on an item puts its text in the box and closes the drop-down.</summary>
        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_selector == null || !IsDropDownOpen) return;
            if (e.Key == Key.Down && _selector.SelectedIndex < _selector.Items.Count - 1) _selector.SelectedIndex++;
            else if (e.Key == Key.Up && _selector.SelectedIndex > 0) _selector.SelectedIndex--;
            else if (e.Key == Key.Enter && _selector.SelectedItem != null) CommitSelection();
            else if (e.Key == Key.Escape) IsDropDownOpen = false;
            else return;
            e.Handled = true;
        }

        private void OnSelectorMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_selector.SelectedItem != null) CommitSelection();
        }

        private void CommitSelection()
        {
            Text = Convert.ToString(_selector.SelectedItem);
            IsDropDownOpen = false;
            _textBox?.Focus();
            _textBox?.Select(_textBox.Text.Length, 0);
        }

        private void UpdateSuggestions()
        {
            if (_selector == null) return;
            var text = Text ?? string.Empty;
            // Only a prefix match, ignoring case in the current culture, is offered; the toolkit's
            // other filter modes and its custom filters are not imitated.
            _selector.ItemsSource = ItemsSource?.Cast<object>()
                .Where(item => Convert.ToString(item).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
        }

        private void UpdatePopup()
        {
            if (_popup != null) _popup.IsOpen = IsDropDownOpen;
        }
    }
}
