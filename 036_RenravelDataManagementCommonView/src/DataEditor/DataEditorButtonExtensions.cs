/*
 * Defines two WPF attached properties so that any UIElement can carry a DataEntryViewItem and a
 * property Identifier, with the static Set/Get pairs that WPF uses to read and write them from
 * code or XAML.
 */
using Renravel.Common.Identifiers;
using System.Windows;

namespace Renravel.DataManagement.Common.View.DataEditor
{
	public class DataEditorButtonExtensions
	{
		/// <summary>
		/// Both properties default to null, so the getters return null on an element where nothing
		/// was set.
		/// </summary>
		public static readonly DependencyProperty DataEntryViewItemProperty = DependencyProperty.RegisterAttached("DataEntryViewItem", typeof(DataEntryViewItem), typeof(DataEditorButtonExtensions), new PropertyMetadata(null));
		public static readonly DependencyProperty PropertyIdProperty = DependencyProperty.RegisterAttached("PropertyId", typeof(Identifier), typeof(DataEditorButtonExtensions), new PropertyMetadata(null));

		public static void SetDataEntryViewItem(UIElement element, DataEntryViewItem value)
		{
			element.SetValue(DataEntryViewItemProperty, value);
		}

		public static DataEntryViewItem GetDataEntryViewItem(UIElement element)
		{
			// The cast works on unset elements because a null default casts to null.
			return (DataEntryViewItem)element.GetValue(DataEntryViewItemProperty);
		}

		public static void SetPropertyId(UIElement element, Identifier value)
		{
			element.SetValue(PropertyIdProperty, value);
		}

		public static Identifier GetPropertyId(UIElement element)
		{
			return (Identifier)element.GetValue(PropertyIdProperty);
		}
	}
}
