using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides attached properties for easily manipulating the selection of <see cref="TextBox"/> controls.
	/// </summary>
	public static class TextBoxSelection
	{
		/// <summary>
		///	Gets or sets the current caret index.
		/// </summary>
		/// <seealso cref="System.Windows.Controls.TextBox.CaretIndex"/>
		public static readonly DependencyProperty CaretIndexProperty =
			DependencyProperty.RegisterAttached("CaretIndex", typeof(int?), typeof(TextBoxSelection),
				new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnCaretIndexChanged)));

		/// <summary>
		/// Gets the value of the <see cref="CaretIndexProperty"/> dependency property on the target <see cref="TextBox"/>.
		/// </summary>
		public static int GetCaretIndex(TextBox textBox)
		{
			// Throws when the property was never set, because the default is null and a null
			// cannot be unboxed to int.
			return (int) textBox.GetValue(CaretIndexProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="CaretIndexProperty"/> dependency property on the target <see cref="TextBox"/>.
		/// </summary>
		public static void SetCaretIndex(TextBox textBox, int value)
		{
			textBox.SetValue(CaretIndexProperty, value);
		}

		private static void OnCaretIndexChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var textBox = (TextBox) target;

			// The handler is attached only on the null to non-null transition and detached on the
			// reverse, so a binding that keeps changing the index adds no duplicate subscriptions.
			if (e.OldValue == null && e.NewValue != null)
			{
				textBox.SelectionChanged += OnTextBoxCaretSelectionChanged;
			}
			else if (e.OldValue != null && e.NewValue == null)
			{
				textBox.SelectionChanged -= OnTextBoxCaretSelectionChanged;
			}

			if (e.NewValue != null)
			{
				var caretIndex = (int) e.NewValue;
				// Assigning only when different avoids raising SelectionChanged again, which would
				// write the same value back through the binding.
				if (caretIndex != textBox.CaretIndex)
					textBox.CaretIndex = caretIndex;
			}
		}

		private static void OnTextBoxCaretSelectionChanged(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox) sender;
			// SetCurrentValue keeps any two-way binding in place, whereas SetValue would replace
			// it with a local value.
			textBox.SetCurrentValue(CaretIndexProperty, textBox.CaretIndex);
		}

		/// <summary>
		///	Gets or sets if a <see cref="TextBox"/> will select all content on focus.
		/// </summary>
		/// <seealso cref="System.Windows.Controls.TextBox.SelectAll"/>
		public static readonly DependencyProperty SelectAllOnFocusProperty =
			DependencyProperty.RegisterAttached("SelectAllOnFocus", typeof(bool), typeof(TextBoxSelection),
				new FrameworkPropertyMetadata(OnSelectAllOnFocusPropertyChanged));

		/// <summary>
		/// Gets the value of the <see cref="SelectAllOnFocusProperty"/> dependency property on the target <see cref="TextBox"/>.
		/// </summary>
		public static bool GetSelectAllOnFocus(TextBox textBox)
		{
			return (bool) textBox.GetValue(SelectAllOnFocusProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="SelectAllOnFocusProperty"/> dependency property to the target <see cref="TextBox"/>.
		/// </summary>
		public static void SetSelectAllOnFocus(TextBox textBox, bool value)
		{
			textBox.SetValue(SelectAllOnFocusProperty, value);
		}

		/// <summary>
		/// Kept in a static field so RemoveHandler receives the same delegate instance that
		/// AddHandler registered.
		/// </summary>
		private static RoutedEventHandler GotFocusHandler = OnGotFocus;
		
		private static void OnSelectAllOnFocusPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var textBox = (TextBox) target;

			if ((bool) e.NewValue)
			{
				// Passing true for handledEventsToo makes the selection happen even when the
				// control has already marked GotFocus handled.
				textBox.AddHandler(UIElement.GotFocusEvent, GotFocusHandler, true);
			}
			else
			{
				textBox.RemoveHandler(UIElement.GotFocusEvent, GotFocusHandler);
			}
		}

		private static void OnGotFocus(object sender, RoutedEventArgs e)
		{
			((TextBox) sender).SelectAll();
		}

		/// <summary>
		///	Gets or sets the currently selected text in a <see cref="TextBox"/>.
		/// </summary>
		/// <seealso cref="System.Windows.Controls.TextBox.SelectedText"/>
		public static readonly DependencyProperty SelectedTextProperty =
			DependencyProperty.RegisterAttached("SelectedText", typeof(string), typeof(TextBoxSelection),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTextChanged));

		/// <summary>
		/// Gets the value of the <see cref="SelectedTextProperty"/> dependency property from the target <see cref="TextBox"/>.
		/// </summary>
		public static string GetSelectedText(TextBox textBox)
		{
			return (string) textBox.GetValue(SelectedTextProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="SelectedTextProperty"/> dependency property to the target <see cref="TextBox"/>.
		/// </summary>
		public static void SetSelectedText(TextBox textBox, string value)
		{
			textBox.SetValue(SelectedTextProperty, value);
		}

		private static void OnSelectedTextChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var textBox = (TextBox) target;

			// Only a non-null value subscribes, so a binding that starts at null never tracks the
			// selection until it first receives a string.
			if (e.OldValue == null && e.NewValue != null)
			{
				textBox.SelectionChanged += OnTextBoxSelectionChanged;
			}
			else if (e.OldValue != null && e.NewValue == null)
			{
				textBox.SelectionChanged -= OnTextBoxSelectionChanged;
			}

			var newSelectedText = e.NewValue as string;
			if (newSelectedText != null && newSelectedText != textBox.SelectedText)
			{
				// Setting SelectedText replaces the current selection in the text, so it changes
				// the content as well as the selection.
				textBox.SelectedText = newSelectedText;
			}
		}

		private static void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox) sender;
			// Writes the current selection back without clearing the binding, which keeps the
			// source updated as the user selects.
			textBox.SetCurrentValue(SelectedTextProperty, textBox.SelectedText);
		}
	}
}
