using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Renravel.Infrastructure.UserInterface
{
	/// <summary>
	/// Hosts a selector (its content) and gives it the adapter's items with a "null" item in front, so a
	/// choice can be cleared. The null item is NullItem, or an object built from NullItemObject
	/// ("Property:Text", e.g. "DisplayName:(none)"); ShowNullItem false leaves it out.
	/// </summary>
	public class NullItemSelectorAdapter : ContentControl
	{
		private IEnumerable itemsSource;
		private bool showNullItem = true;

		public object NullItem { get; set; }

		public string NullItemObject
		{
			set
			{
				var parts = value.Split(new[] { ':' }, 2);
				IDictionary<string, object> item = new ExpandoObject();
				item[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
				NullItem = item;
				UpdateItems();
			}
		}

		public bool ShowNullItem
		{
			get => showNullItem;
			set { showNullItem = value; UpdateItems(); }
		}

		public IEnumerable ItemsSource
		{
			get => itemsSource;
			set { itemsSource = value; UpdateItems(); }
		}

		public Selector Selector
		{
			get => Content as Selector;
			set { Content = value; UpdateItems(); }
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);
			UpdateItems();
		}

		private void UpdateItems()
		{
			if (Selector == null || itemsSource == null)
			{
				return;
			}

			var items = itemsSource.Cast<object>();
			Selector.ItemsSource = ShowNullItem && NullItem != null ? new[] { NullItem }.Concat(items).ToList() : items.ToList();
		}
	}
}
