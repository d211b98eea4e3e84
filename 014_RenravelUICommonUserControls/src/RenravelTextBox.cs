using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>
	/// A <see cref="TextBox"/> with additional styling options.
	/// </summary>
	public class RenravelTextBox : AutoCompleteBox
	{
		#region Namespaced Properties

		/// <summary>
		/// Identifies the <see cref="CaretBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register(nameof(CaretBrush), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="FocusedBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FocusedBackgroundProperty = DependencyProperty.Register(nameof(FocusedBackground), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="HighlightedItemBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HighlightedItemBackgroundProperty = DependencyProperty.Register(nameof(HighlightedItemBackground), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="IsReadOnly"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(RenravelTextBox), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="ItemBorderBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemBorderBrushProperty = DependencyProperty.Register(nameof(ItemBorderBrush), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="ItemBorderThickness"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemBorderThicknessProperty = DependencyProperty.Register(nameof(ItemBorderThickness), typeof(Thickness), typeof(RenravelTextBox), new PropertyMetadata(default(Thickness)));

		/// <summary>
		/// Identifies the <see cref="ItemDefaultBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemDefaultBackgroundProperty = DependencyProperty.Register(nameof(ItemDefaultBackground), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="PrefixTextForeground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PrefixTextForegroundProperty = DependencyProperty.Register(nameof(PrefixTextForeground), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="PrefixText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PrefixTextProperty = DependencyProperty.Register(nameof(PrefixText), typeof(string), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="ShowDropdownOnFocus"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowDropdownOnFocusProperty = DependencyProperty.Register(nameof(ShowDropdownOnFocus), typeof(bool), typeof(RenravelTextBox), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="WatermarkForeground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WatermarkForegroundProperty = DependencyProperty.Register(nameof(WatermarkForeground), typeof(Brush), typeof(RenravelTextBox), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="WatermarkText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(RenravelTextBox), new PropertyMetadata(null));

		#endregion Namespaced Properties

		#region Static Constructors

		/// <summary>
		/// Initializes static members of the <see cref="RenravelTextBox"/> class.
		/// </summary>
		static RenravelTextBox()
		{
			// Without this override the control would keep the AutoCompleteBox default style, so
			// the theme's RenravelTextBox template, which supplies the "Selector" and "Text" parts
			// looked up in OnApplyTemplate, would never be applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelTextBox), new FrameworkPropertyMetadata(typeof(RenravelTextBox)));

			// Overrides the default value of the TextProperty to get binding from it
			TextProperty.OverrideMetadata(typeof(RenravelTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		}

		#endregion Static Constructors

		#region Namespaced Methods

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// The base call must come first so the template is applied and the named parts exist
			// before GetTemplateChild looks them up.
			base.OnApplyTemplate();

			// The pattern match makes a missing or differently typed "Selector" part a no-op
			// rather than an exception, so a template without a list still works, just without the
			// highlight colour or scroll behaviour.
			if (GetTemplateChild("Selector") is ListBox lstSelect)
			{
				// Controls the highlighted item background color of an AutoCompleteBox
				lstSelect.SelectionChanged += LstSelect_SelectionChanged;
				// The value is copied into the list's resources once per template application.
				// Changing HighlightedItemBackground afterwards does not reach the list until the
				// template is applied again. A null value is stored as a null resource, not
				// removed.
				lstSelect.Resources[SystemColors.ControlBrushKey] = HighlightedItemBackground;
			}

			// This stays null when the template has no TextBox named "Text", so derived classes
			// must check for null before using it.
			InputTextBox = GetTemplateChild("Text") as TextBox;
		}

		/// <summary>
		/// Called just before the <see cref="E:System.Windows.Controls.Control.IsKeyboardFocusWithinChanged" /> event occurs.
		/// </summary>
		/// <param name="eventArgs">Property changed event args.</param>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs eventArgs)
		{
			// The base handler runs first so the AutoCompleteBox's own focus handling is done
			// before the drop-down state is overridden here.
			base.OnIsKeyboardFocusWithinChanged(eventArgs);

			// With no ItemsSource there is nothing to list, so the drop-down is left alone.
			// Turning the flag on later has no effect until focus next enters or leaves the
			// control.
			if (ShowDropdownOnFocus && ItemsSource != null)
			{
				// Focus entering opens the list and focus leaving closes it. Any value that is not
				// a bool is treated as focus lost and closes the list.
				IsDropDownOpen = eventArgs.NewValue is bool && (bool)eventArgs.NewValue;
			}
		}

		#endregion Namespaced Methods

		#region Namespaced Properties

		/// <summary>
		/// Gets or sets the brush used for the caret.
		/// </summary>
		public Brush CaretBrush
		{
			get { return (Brush)GetValue(CaretBrushProperty); }
			set { SetValue(CaretBrushProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the background color on control focus.
		/// </summary>
		public Brush FocusedBackground
		{
			get { return (Brush)GetValue(FocusedBackgroundProperty); }
			set { SetValue(FocusedBackgroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the highlighted item background color for a list.
		/// </summary>
		public Brush HighlightedItemBackground
		{
			get { return (Brush)GetValue(HighlightedItemBackgroundProperty); }
			set { SetValue(HighlightedItemBackgroundProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the text box is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets or sets the item border brush.
		/// </summary>
		public Brush ItemBorderBrush
		{
			get { return (Brush)GetValue(ItemBorderBrushProperty); }
			set { SetValue(ItemBorderBrushProperty, value); }
		}

		/// <summary>
		/// Gets or sets the item border thickness.
		/// </summary>
		public Thickness ItemBorderThickness
		{
			get { return (Thickness)GetValue(ItemBorderThicknessProperty); }
			set { SetValue(ItemBorderThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the default item background.
		/// </summary>
		public Brush ItemDefaultBackground
		{
			get { return (Brush)GetValue(ItemDefaultBackgroundProperty); }
			set { SetValue(ItemDefaultBackgroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the prefix text foreground.
		/// </summary>
		public Brush PrefixTextForeground
		{
			get { return (Brush)GetValue(PrefixTextForegroundProperty); }
			set { SetValue(PrefixTextForegroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the prefix text.
		/// </summary>
		public string PrefixText
		{
			get { return (string)GetValue(PrefixTextProperty); }
			set { SetValue(PrefixTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the list of items on user focus.
		/// </summary>
		public bool ShowDropdownOnFocus
		{
			get { return (bool)GetValue(ShowDropdownOnFocusProperty); }
			set { SetValue(ShowDropdownOnFocusProperty, value); }
		}

		/// <summary>
		/// Gets or sets the watermark foreground.
		/// </summary>
		public Brush WatermarkForeground
		{
			get { return (Brush)GetValue(WatermarkForegroundProperty); }
			set { SetValue(WatermarkForegroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the watermark text.
		/// </summary>
		public string WatermarkText
		{
			get { return (string)GetValue(WatermarkTextProperty); }
			set { SetValue(WatermarkTextProperty, value); }
		}

		/// <summary>
		/// Gets the text input box that represents the editable portion of the drop down list.
		/// </summary>
		protected TextBox InputTextBox { get; private set; }

		#endregion Namespaced Properties

		#region Namespaced Methods

		/// <summary>
		/// Called when the <see cref="AutoCompleteBox.SelectionChanged"/> event occurs.
		/// </summary>
		/// <param name="o">The source of the event.</param>
		/// <param name="as">A <see cref="SelectionChangedEventArgs"/> that contains the event data.</param>
		private void LstSelect_SelectionChanged(object o, SelectionChangedEventArgs @as)
		{
			// Only events raised by a ListBox are acted on, so the sender cast cannot fail.
			if (o is ListBox lstBox)
			{
				// This keeps the highlighted suggestion visible while keyboard navigation moves
				// past the visible rows. A null SelectedItem, after the selection is cleared, is
				// passed as it stands.
				lstBox.ScrollIntoView(lstBox.SelectedItem);
				// Marking the event handled stops this routed SelectionChanged from bubbling up as
				// though it came from the outer control.
				@as.Handled = true;
			}
		}

		#endregion Namespaced Methods
	}
}
