using System.Windows;
using System.Windows.Media;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides attached properties that can be used to set default highlighting behavior in <see cref="System.Windows.Controls.TextBox"/>s.
	/// </summary>
	/// <example>
	/// This example shows how you can use the attached properties to configure the TextBox's default colors.
	/// When the user enters invalid data into the TextBox, the custom properties are automatically applied.
	/// <code title="Example 1: Theme For Finding Errors" lang="XAML">
	/// &lt;Style x:Key="UnusualTextBoxTheme" TargetType="{x:Type TextBox}">
	///     &lt;Setter Property="Behaviors:TextBoxValidation.BackgroundBrush" Value="Red"/>
	///     &lt;Setter Property="Behaviors:TextBoxValidation.BorderBrush" Value="White"/>
	///     &lt;Setter Property="Behaviors:TextBoxValidation.CaretBrush" Value="White"/>
	///     &lt;Setter Property="Behaviors:TextBoxValidation.ForegroundBrush" Value="White"/>
	/// &lt;/Style>
	/// </code>
	/// </example>
	public static class TextBoxValidation
	{
		/// <summary>
		/// Gets or sets the background to use when validation fails for a Text Box.
		/// </summary>
		public static readonly DependencyProperty BackgroundBrushProperty =
			DependencyProperty.RegisterAttached("BackgroundBrush", typeof(Brush), typeof(TextBoxValidation));

		/// <summary>
		/// Gets the value of the <see cref="BackgroundBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to retrieve the value.</param>
		/// <returns>The value of the <see cref="BackgroundBrushProperty"/> attached property of the specified target.</returns>
		public static Brush GetBackgroundBrush(DependencyObject target)
		{
			// These brushes are only stored here; a style or template must read them to show the
			// error colours.
			return (Brush) target.GetValue(BackgroundBrushProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="BackgroundBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to set the value.</param>
		/// <param name="value">The value to set.</param>
		public static void SetBackgroundBrush(DependencyObject target, Brush value)
		{
			// Accepts any DependencyObject, so the value can also be set on an ancestor or within
			// a style.
			target.SetValue(BackgroundBrushProperty, value);
		}


		/// <summary>
		/// Gets or sets the border brush to use when validation fails for a Text Box.
		/// </summary>
		public static readonly DependencyProperty BorderBrushProperty =
			DependencyProperty.RegisterAttached("BorderBrush", typeof(Brush), typeof(TextBoxValidation));

		/// <summary>
		/// Gets the value of the <see cref="BorderBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to retrieve the value.</param>
		/// <returns>The value of the <see cref="BorderBrushProperty"/> attached property of the specified target.</returns>
		public static Brush GetBorderBrush(DependencyObject target)
		{
			// Returns null when no brush has been set, because the property was registered without
			// a default.
			return (Brush) target.GetValue(BorderBrushProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="BorderBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to set the value.</param>
		/// <param name="value">The value to set.</param>
		public static void SetBorderBrush(DependencyObject target, Brush value)
		{
			target.SetValue(BorderBrushProperty, value);
		}


		/// <summary>
		/// Gets or sets the caret brush (cursor) to use when validation fails for a Text Box.
		/// </summary>
		public static readonly DependencyProperty CaretBrushProperty =
			DependencyProperty.RegisterAttached("CaretBrush", typeof(Brush), typeof(TextBoxValidation));

		/// <summary>
		/// Gets the value of the <see cref="CaretBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to retrieve the value.</param>
		/// <returns>The value of the <see cref="CaretBrushProperty"/> attached property of the specified target.</returns>
		public static Brush GetCaretBrush(DependencyObject target)
		{
			// Returns null when unset, so a template that reads it needs its own fallback caret
			// colour.
			return (Brush) target.GetValue(CaretBrushProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="CaretBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to set the value.</param>
		/// <param name="value">The value to set.</param>
		public static void SetCaretBrush(DependencyObject target, Brush value)
		{
			target.SetValue(CaretBrushProperty, value);
		}


		/// <summary>
		/// Gets or sets the foreground brush to use when validation fails for a Text Box.
		/// </summary>
		public static readonly DependencyProperty ForegroundBrushProperty =
			DependencyProperty.RegisterAttached("ForegroundBrush", typeof(Brush), typeof(TextBoxValidation));

		/// <summary>
		/// Gets the value of the <see cref="ForegroundBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to retrieve the value.</param>
		/// <returns>The value of the <see cref="ForegroundBrushProperty"/> attached property of the specified target.</returns>
		public static Brush GetForegroundBrush(DependencyObject target)
		{
			// Returns null when unset, the same as the other brushes in this class.
			return (Brush) target.GetValue(ForegroundBrushProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="ForegroundBrushProperty"/> attached property of the specified target.
		/// </summary>
		/// <param name="target">The target element for which to set the value.</param>
		/// <param name="value">The value to set.</param>
		public static void SetForegroundBrush(DependencyObject target, Brush value)
		{
			target.SetValue(ForegroundBrushProperty, value);
		}
	}
}
