/*
 * Marks items as pending a cut by storing their ItemIds, joined with commas, under a private
 * clipboard format. SetItemsPendingCut writes into a data object the caller supplies, and
 * GetItemsPendingCut reads and splits the live clipboard. ClearItemsPendingCut re-places the
 * clipboard contents with that format set to an empty string, which reads back as no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvneVex.UI.Controls
{
	public static class ClipboardManager
	{
		private const string CutPendingClipboardFormat = "ItemsPendingCut";

		public static bool HasItemsPendingCut => GetItemsPendingCut().Any();

		public static void ClearItemsPendingCut()
		{
			var current = Clipboard.GetDataObject();
			var data = new DataObject();
			if (current != null)
			{
				// Copies only native formats and skips auto-converted ones, so the other data on
				// the clipboard survives the clear.
				foreach (var format in current.GetFormats(false))
				{
					var value = current.GetData(format, false);
					if (value != null)
						data.SetData(format, value);
				}
			}
			data.SetData(CutPendingClipboardFormat, string.Empty);
			// Passing true keeps the data on the clipboard after the application exits.
			Clipboard.SetDataObject(data, true);
		}

		public static IEnumerable<string> GetItemsPendingCut() => (Clipboard.GetDataObject().GetData(CutPendingClipboardFormat) as string)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Enumerable.Empty<string>();

		public static void SetItemsPendingCut<TItem>(IDataObject data, IEnumerable<TItem> items) where TItem : IItemViewModel<TItem>
		{
			var itemIds = string.Join(",", items.Select(i => i.ItemId));

			data.SetData(CutPendingClipboardFormat, itemIds);
		}
	}
}
