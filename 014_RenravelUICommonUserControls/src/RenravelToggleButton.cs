using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>
	/// Represents a control that toggles between a normal image and a hover state.
	/// </summary>
	public class RenravelToggleButton : System.Windows.Controls.Primitives.ToggleButton
	{
		#region Namespaced Fields

		/// <summary>
		/// Identifies the <see cref="ChangeImageOnHover"/> dependency property key.
		/// </summary>
		private static DependencyPropertyKey changeImageOnHoverKey;

		/// <summary>
		/// Identifies the <see cref="PauseHoverImageChange"/> dependency property key.
		/// </summary>
		private static DependencyPropertyKey pauseHoverImageChangeKey;

		/// <summary>
		/// Gets the <see cref="ChangeImageOnHover"/> dependency property key, registering it on first use.
		/// </summary>
		private static DependencyPropertyKey ChangeImageOnHoverKey =>
			changeImageOnHoverKey ?? (changeImageOnHoverKey = DependencyProperty.RegisterReadOnly(nameof(ChangeImageOnHover), typeof(bool), typeof(RenravelToggleButton), new PropertyMetadata(false)));

		/// <summary>
		/// Gets the <see cref="PauseHoverImageChange"/> dependency property key, registering it on first use.
		/// </summary>
		private static DependencyPropertyKey PauseHoverImageChangeKey =>
			pauseHoverImageChangeKey ?? (pauseHoverImageChangeKey = DependencyProperty.RegisterReadOnly(nameof(PauseHoverImageChange), typeof(bool), typeof(RenravelToggleButton), new PropertyMetadata(false)));

		#endregion Namespaced Fields

		#region Namespaced Properties

		/// <summary>
		/// Identifies the <see cref="ChangeImageOnHover"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ChangeImageOnHoverProperty = ChangeImageOnHoverKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="CheckedImage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register(nameof(CheckedImage), typeof(BitmapImage), typeof(RenravelToggleButton), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="HoverImage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register(nameof(HoverImage), typeof(BitmapImage), typeof(RenravelToggleButton), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="PauseHoverImageChange"/>dependency property.
		/// </summary>
		public static readonly DependencyProperty PauseHoverImageChangeProperty = PauseHoverImageChangeKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="UncheckedImage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register(nameof(UncheckedImage), typeof(BitmapImage), typeof(RenravelToggleButton), new PropertyMetadata(null));

		#endregion Namespaced Properties

		#region Namespaced Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RenravelToggleButton"/> class.
		/// </summary>
		public RenravelToggleButton()
		{
			// Subscribing on Loaded rather than here means the Click and MouseLeave handlers are
			// added again each time the control is loaded. A control that is unloaded and
			// reloaded, for example in a tab, runs each handler once per load.
			Loaded += RenravelToggleButton_Loaded;
		}

		#endregion Namespaced Constructors

		#region Namespaced Methods

		/// <summary>
		/// Called when the <see cref="FrameworkElement.Loaded"/> event occurs.
		/// </summary>
		/// <param name="o">The source of the event.</param>
		/// <param name="as">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		private void RenravelToggleButton_Loaded(object o, RoutedEventArgs @as)
		{
			// The Loaded event is raised by this button itself, so tglBtn and this are the same
			// object. The handlers are attached to the instance that was loaded.
			if (o is RenravelToggleButton tglBtn)
			{
				tglBtn.Click += TglBtn_Click;
				tglBtn.MouseLeave += TglBtn_MouseLeave;
				// This is read only once, at load time. A HoverImage that is set or cleared after
				// loading does not change ChangeImageOnHover until the next Loaded event.
				ChangeImageOnHover = HoverImage != null;
			}
		}

		/// <summary>
		/// Called when the <see cref="UIElement.MouseLeave"/> event occurs.
		/// </summary>
		/// <param name="o">The source of the event.</param>
		/// <param name="as">A <see cref="MouseEventArgs"/> that contains the event data.</param>
		private void TglBtn_MouseLeave(object o, MouseEventArgs @as)
		{
			if (o is RenravelToggleButton tglBtn)
			{
				// Leaving the control lifts the pause, so the hover image can show again the next
				// time the pointer enters.
				tglBtn.PauseHoverImageChange = false;
			}
		}

		/// <summary>
		/// Called when the <see cref="ButtonBase.Click"/> event occurs.
		/// </summary>
		/// <param name="o">The source of the event.</param>
		/// <param name="as">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		private void TglBtn_Click(object o, RoutedEventArgs @as)
		{
			if (o is RenravelToggleButton tglBtn)
			{
				// After a click, the hover image is held back while the pointer stays over the
				// button, so the new checked or unchecked image can be seen. MouseLeave clears
				// this.
				tglBtn.PauseHoverImageChange = true;
			}
		}

		#endregion Namespaced Methods

		#region Namespaced Properties

		/// <summary>
		/// Gets or sets image to display when the <see cref="ToggleButton.IsChecked"/> is true.
		/// </summary>
		public BitmapImage CheckedImage
		{
			get => (BitmapImage)GetValue(CheckedImageProperty);
			set => SetValue(CheckedImageProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether to allow the <see cref="HoverImage"/> to show when the mouse hovers over the control.
		/// </summary>
		public bool PauseHoverImageChange
		{
			get => (bool)GetValue(PauseHoverImageChangeProperty);
			// The setter is private and writes through the key, because read-only dependency
			// properties cannot be set through the public identifier. Only the click and
			// mouse-leave handlers change this value.
			private set => SetValue(PauseHoverImageChangeKey, value);
		}

		/// <summary>
		/// Gets a value indicating whether to change the image when the mouse hovers over the control.
		/// </summary>
		public bool ChangeImageOnHover
		{
			get => (bool)GetValue(ChangeImageOnHoverProperty);
			// Writing through the key keeps the value settable only inside this class. Bindings
			// and styles can read it but cannot set it.
			private set => SetValue(ChangeImageOnHoverKey, value);
		}

		/// <summary>
		/// Gets or sets the image to display when the <see cref="ToggleButton.IsChecked"/> is false.
		/// </summary>
		public BitmapImage UncheckedImage
		{
			get => (BitmapImage)GetValue(UncheckedImageProperty);
			set => SetValue(UncheckedImageProperty, value);
		}

		/// <summary>
		/// Gets or sets the image to display when the mouse hovers over the control.
		/// </summary>
		public BitmapImage HoverImage
		{
			get => (BitmapImage)GetValue(HoverImageProperty);
			set => SetValue(HoverImageProperty, value);
		}

		#endregion Namespaced Properties
	}
}
