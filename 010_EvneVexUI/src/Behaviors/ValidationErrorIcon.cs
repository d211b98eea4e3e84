using EvneVex.UI.Controls;
using System.Windows;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides attached properties that can be used to position and display a validation error symbol next to Text Box controls.
	/// </summary>
	public static class ValidationErrorIcon
	{
		/// <summary>
		/// Gets or sets whether the validation error icon should be on the left or right.
		/// </summary>
		public static readonly DependencyProperty AlignmentProperty =
			DependencyProperty.RegisterAttached("Alignment", typeof(IconAlignment), typeof(ValidationErrorIcon),
				new FrameworkPropertyMetadata(IconAlignment.Left));

		/// <summary>
		/// Gets the value of the <see cref="AlignmentProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static IconAlignment GetAlignment(DependencyObject target)
		{
			// Defaults to IconAlignment.Left when the property has not been set.
			return (IconAlignment) target.GetValue(AlignmentProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="AlignmentProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static void SetAlignment(DependencyObject target, IconAlignment value)
		{
			// The value is only stored; a template that reads it decides where the icon appears.
			target.SetValue(AlignmentProperty, value);
		}


		/// <summary>
		/// Gets or sets a <see cref="Thickness"/> object that defines the margin of the validation error icon within its container.
		/// </summary>
		public static readonly DependencyProperty MarginProperty =
			DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(ValidationErrorIcon));

		/// <summary>
		/// Gets the value of the <see cref="MarginProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static Thickness GetMargin(DependencyObject target)
		{
			// Defaults to a zero Thickness, because the property was registered without metadata.
			return (Thickness) target.GetValue(MarginProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="MarginProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static void SetMargin(DependencyObject target, Thickness value)
		{
			// Applies only where a template binds to this attached property.
			target.SetValue(MarginProperty, value);
		}


		/// <summary>
		/// Gets or sets the <see cref="System.Windows.DataTemplate" /> to use for the validation error icon.
		/// </summary>
		public static readonly DependencyProperty TemplateProperty =
			DependencyProperty.RegisterAttached("Template", typeof(DataTemplate), typeof(ValidationErrorIcon));

		/// <summary>
		/// Gets the value of the <see cref="TemplateProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static DataTemplate GetTemplate(DependencyObject target)
		{
			// Returns null when unset, so the consuming template needs its own icon.
			return (DataTemplate) target.GetValue(TemplateProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="TemplateProperty"/> dependency property on the target <see cref="DependencyObject"/>.
		/// </summary>
		public static void SetTemplate(DependencyObject target, DataTemplate value)
		{
			// Any DependencyObject is accepted, so the value can also be set in a style.
			target.SetValue(TemplateProperty, value);
		}
	}
}
