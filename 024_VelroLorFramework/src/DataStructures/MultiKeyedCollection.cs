using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelroLor.Framework.DataStructures
{
	/// <summary>
	/// A collection whose items can be found by either of two keys; both must be unique.
	/// </summary>
	public abstract class MultiKeyedCollection<TKey1, TKey2, TItem> : Collection<TItem>
	{
		private readonly Dictionary<TKey1, TItem> _itemsByKey1;
		private readonly Dictionary<TKey2, TItem> _itemsByKey2;

		/// <summary>
		/// A null comparer means the default comparer of the key type. The dictionaries are built
		/// from the first item on, so the creation threshold changes nothing here.
		/// </summary>
		protected MultiKeyedCollection(IEqualityComparer<TKey1> comparer1, IEqualityComparer<TKey2> comparer2, int dictionaryCreationThreshold)
		{
			_itemsByKey1 = new Dictionary<TKey1, TItem>(comparer1 ?? EqualityComparer<TKey1>.Default);
			_itemsByKey2 = new Dictionary<TKey2, TItem>(comparer2 ?? EqualityComparer<TKey2>.Default);
		}

		protected abstract TKey1 GetKey1ForItem(TItem item);

		protected abstract TKey2 GetKey2ForItem(TItem item);

		public bool ContainsKey1(TKey1 key) => _itemsByKey1.ContainsKey(key);

		public bool ContainsKey2(TKey2 key) => _itemsByKey2.ContainsKey(key);

		public TItem GetItemByKey1(TKey1 key) => _itemsByKey1[key];

		public TItem GetItemByKey2(TKey2 key) => _itemsByKey2[key];

		protected override void InsertItem(int index, TItem item)
		{
			_itemsByKey1.Add(GetKey1ForItem(item), item);
			try
			{
				_itemsByKey2.Add(GetKey2ForItem(item), item);
			}
			catch
			{
				_itemsByKey1.Remove(GetKey1ForItem(item));
				throw;
			}
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, TItem item)
		{
			RemoveKeys(Items[index]);
			base.SetItem(index, item);
			_itemsByKey1.Add(GetKey1ForItem(item), item);
			_itemsByKey2.Add(GetKey2ForItem(item), item);
		}

		protected override void RemoveItem(int index)
		{
			RemoveKeys(Items[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			_itemsByKey1.Clear();
			_itemsByKey2.Clear();
			base.ClearItems();
		}

		private void RemoveKeys(TItem item)
		{
			_itemsByKey1.Remove(GetKey1ForItem(item));
			_itemsByKey2.Remove(GetKey2ForItem(item));
		}
	}
}
