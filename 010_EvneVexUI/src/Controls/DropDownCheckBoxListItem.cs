/*
 * The container for one entry of the drop-down check-box list; it exposes IsChecked for the list
 * to bind per item.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Controls
{
	public class DropDownCheckBoxListItem : ContentControl
	{
		/// <summary>
		/// Binds two-way by default, so a binding applied without an explicit mode writes the
		/// user's toggles back to the item.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(DropDownCheckBoxListItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool IsChecked {
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		static DropDownCheckBoxListItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownCheckBoxListItem), new FrameworkPropertyMetadata(typeof(DropDownCheckBoxListItem)));
			// Made non-focusable, so keyboard focus does not stop on each entry.
			FocusableProperty.OverrideMetadata(typeof(DropDownCheckBoxListItem), new FrameworkPropertyMetadata(false));
		}
	}
}
