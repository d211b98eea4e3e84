using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelroLor.Framework.DataStructures
{
	/// <summary>
	/// A keyed collection whose key is read from each item by the given function.
	/// </summary>
	public class DynamicKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
	{
		private readonly Func<TItem, TKey> _keySelector;

		public DynamicKeyedCollection(Func<TItem, TKey> keySelector)
		{
			_keySelector = keySelector;
		}

		protected override TKey GetKeyForItem(TItem item) => _keySelector(item);
	}

	public static class DynamicKeyedCollectionExtension
	{
		public static DynamicKeyedCollection<TKey, TItem> ToDynamicKeyedCollection<TKey, TItem>(this IEnumerable<TItem> source, Func<TItem, TKey> keySelector)
		{
			return source.ToDynamicKeyedCollection(keySelector, item => item);
		}

		/// <summary>
		/// Each source element is turned into an item first; the key is then read from the item.
		/// </summary>
		public static DynamicKeyedCollection<TKey, TItem> ToDynamicKeyedCollection<TSource, TKey, TItem>(this IEnumerable<TSource> source, Func<TItem, TKey> keySelector, Func<TSource, TItem> itemSelector)
		{
			var collection = new DynamicKeyedCollection<TKey, TItem>(keySelector);
			foreach (var element in source)
			{
				collection.Add(itemSelector(element));
			}
			return collection;
		}
	}
}
