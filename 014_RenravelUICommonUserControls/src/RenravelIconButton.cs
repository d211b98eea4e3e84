using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>
	/// Represents a control that combines an icon with a text button.
	/// </summary>
	public class RenravelIconButton : Button
	{
		#region Namespaced Fields

		/// <summary>
		/// Identifies the <see cref="CurrentForegroundBrush"/> dependency property key.
		/// </summary>
		private static DependencyPropertyKey currentForegroundBrushKey;

		/// <summary>
		/// Gets the <see cref="CurrentForegroundBrush"/> dependency property key, registering it on first use.
		/// </summary>
		private static DependencyPropertyKey CurrentForegroundBrushKey =>
			currentForegroundBrushKey ?? (currentForegroundBrushKey = DependencyProperty.RegisterReadOnly(nameof(CurrentForegroundBrush), typeof(Brush), typeof(RenravelIconButton), new PropertyMetadata(null)));

		#endregion Namespaced Fields

		#region Namespaced Properties

		/// <summary>
		/// Identifies the <see cref="CurrentForegroundBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CurrentForegroundBrushProperty = CurrentForegroundBrushKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="HoverForeground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HoverForegroundProperty = DependencyProperty.Register(nameof(HoverForeground), typeof(Brush), typeof(RenravelIconButton), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="IconHeight"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(RenravelIconButton), new PropertyMetadata(0D));

		/// <summary>
		/// Identifies the <see cref="IconPosition"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register(nameof(IconPosition), typeof(Dock), typeof(RenravelIconButton), new PropertyMetadata(Dock.Left));

		/// <summary>
		/// Identifies the <see cref="IconWidth"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(RenravelIconButton), new PropertyMetadata(0D));

		/// <summary>
		/// Identifies the <see cref="Text"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(RenravelIconButton), new PropertyMetadata(null));

		#endregion Namespaced Properties

		#region Static Constructors

		/// <summary>
		/// Initializes static members of the <see cref="RenravelIconButton"/> class.
		/// </summary>
		static RenravelIconButton()
		{
			// The default style key points the theme lookup at the RenravelIconButton style, so
			// the template there uses CurrentForegroundBrush, IconPosition and the icon sizes
			// instead of the plain Button look.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelIconButton), new FrameworkPropertyMetadata(typeof(RenravelIconButton)));
		}

		#endregion Static Constructors

		#region Namespaced Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RenravelIconButton"/> class.
		/// </summary>
		public RenravelIconButton()
		{
			// IsMouseOver is a read-only property with no change event on this type, so a
			// value-changed handler is registered to keep CurrentForegroundBrush updated.
			DependencyObjectExtensions.AddValueChangedHandler(IsMouseOverProperty, this, OnIsMouseOverChanged);
		}

		#endregion Namespaced Constructors

		#region Namespaced Methods

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// This sets the starting brush once the template exists. It also resets to Foreground
			// if the template is applied again while the pointer is over the button.
			CurrentForegroundBrush = Foreground;
		}

		/// <summary>
		/// Called when the value of the <see cref="UIElement.IsMouseOver"/> property changes.
		/// </summary>
		private void OnIsMouseOverChanged()
		{
			// Foreground is read at the moment the hover state changes. If Foreground is changed
			// while the pointer is away, the new brush only takes effect after the next hover
			// change or template application. A null HoverForeground gives a null brush while
			// hovering.
			CurrentForegroundBrush = IsMouseOver ? HoverForeground : Foreground;
		}

		#endregion Namespaced Methods

		#region Namespaced Properties

		/// <summary>
		/// Gets the current foreground brush of the <see cref="Button"/>.
		/// </summary>
		public Brush CurrentForegroundBrush
		{
			get => (Brush)GetValue(CurrentForegroundBrushProperty);
			// The setter writes through the read-only key, so only this class can set the value.
			// Consumers can only bind to it.
			private set => SetValue(CurrentForegroundBrushKey, value);
		}

		/// <summary>
		/// Gets or sets the icon <see cref="FrameworkElement.Height"/>.
		/// </summary>
		public double IconHeight
		{
			get => (double)GetValue(IconHeightProperty);
			set => SetValue(IconHeightProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon <see cref="FrameworkElement.Width"/>.
		/// </summary>
		public double IconWidth
		{
			get => (double)GetValue(IconWidthProperty);
			set => SetValue(IconWidthProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon's relation to the text.
		/// </summary>
		public Dock IconPosition
		{
			get => (Dock)GetValue(IconPositionProperty);
			set => SetValue(IconPositionProperty, value);
		}

		/// <summary>
		/// Gets or sets the hover <see cref="Control.Foreground"/>.
		/// </summary>
		public Brush HoverForeground
		{
			get => (Brush)GetValue(HoverForegroundProperty);
			set => SetValue(HoverForegroundProperty, value);
		}

		/// <summary>
		/// Gets or sets the text displayed inside the button.
		/// </summary>
		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		#endregion Namespaced Properties
	}
}
