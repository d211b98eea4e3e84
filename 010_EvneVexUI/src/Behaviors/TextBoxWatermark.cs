using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides attached properties to set watermarks on <see cref="TextBox"/> controls.
	/// </summary>
	public static class TextBoxWatermark
	{
		/// <summary>
		/// Gets or sets the watermark's alignment.
		/// </summary>
		public static readonly DependencyProperty AlignmentProperty =
			DependencyProperty.RegisterAttached("Alignment", typeof(TextAlignment), typeof(TextBoxWatermark),
				new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Gets the value of the <see cref="AlignmentProperty"/> dependency property on the target <see cref="Control"/>.
		/// </summary>
		public static TextAlignment GetAlignment(DependencyObject target)
		{
			// Inherits is set, so a value placed on a container reaches every text box inside it;
			// the default is Left.
			return (TextAlignment) target.GetValue(AlignmentProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="AlignmentProperty"/> dependency property on the target <see cref="Control"/>.
		/// </summary>
		public static void SetAlignment(DependencyObject target, TextAlignment value)
		{
			target.SetValue(AlignmentProperty, value);
		}


		/// <summary>
		/// Gets or sets the watermark text to show when it doesn't have focus.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextBoxWatermark));

		/// <summary>
		/// Gets the value of the <see cref="TextProperty"/> dependency property on the target <see cref="Control"/>.
		/// </summary>
		public static string GetText(DependencyObject target)
		{
			// Returns null when no watermark text has been set.
			return (string) target.GetValue(TextProperty);
		}
		/// <summary>
		/// Sets the value of the <see cref="TextProperty"/> dependency property on the target <see cref="Control"/>.
		/// </summary>
		public static void SetText(DependencyObject target, string value)
		{
			target.SetValue(TextProperty, value);
		}
	}
}
