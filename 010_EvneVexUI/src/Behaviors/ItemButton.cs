/*
 * Declares five attached properties with no change callbacks: Command and CommandParameter on any
 * DependencyObject, and ContentTemplate, Style and Visibility on an ItemsControl. Setting them
 * only stores values for bindings and styles to read; nothing here reacts to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides support for making buttons display item information and to be commands themselves.
	/// </summary>
	public static class ItemButton
	{
		/// <summary>
		/// Command and CommandParameter accept any DependencyObject, not just an ItemsControl, so
		/// they can be set on elements of any kind.
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ItemButton));

		public static ICommand GetCommand(DependencyObject target)
		{
			return (ICommand)target.GetValue(CommandProperty);
		}

		public static void SetCommand(DependencyObject target, ICommand value)
		{
			target.SetValue(CommandProperty, value);
		}

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ItemButton));

		public static object GetCommandParameter(DependencyObject target)
		{
			return target.GetValue(CommandParameterProperty);
		}

		public static void SetCommandParameter(DependencyObject target, object value)
		{
			target.SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// The template, style and visibility accessors take an ItemsControl, so markup sets these
		/// on the items control as a whole.
		/// </summary>
		public static readonly DependencyProperty ContentTemplateProperty =
			DependencyProperty.RegisterAttached("ContentTemplate", typeof(DataTemplate), typeof(ItemButton));

		public static DataTemplate GetContentTemplate(ItemsControl control)
		{
			return (DataTemplate)control.GetValue(ContentTemplateProperty);
		}

		public static void SetContentTemplate(ItemsControl control, DataTemplate value)
		{
			control.SetValue(ContentTemplateProperty, value);
		}

		public static readonly DependencyProperty StyleProperty =
			DependencyProperty.RegisterAttached("Style", typeof(Style), typeof(ItemButton));

		public static Style GetStyle(ItemsControl control)
		{
			return (Style)control.GetValue(StyleProperty);
		}

		public static void SetStyle(ItemsControl control, Style value)
		{
			control.SetValue(StyleProperty, value);
		}

		/// <summary>
		/// Visibility reads as Collapsed until a value is set.
		/// </summary>
		public static readonly DependencyProperty VisibilityProperty =
			DependencyProperty.RegisterAttached("Visibility", typeof(Visibility), typeof(ItemButton), new FrameworkPropertyMetadata(Visibility.Collapsed));

		public static Visibility GetVisibility(ItemsControl control)
		{
			return (Visibility)control.GetValue(VisibilityProperty);
		}

		public static void SetVisibility(ItemsControl control, Visibility value)
		{
			control.SetValue(VisibilityProperty, value);
		}
	}
}
