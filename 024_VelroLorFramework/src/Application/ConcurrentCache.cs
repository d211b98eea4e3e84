/*
 * Thread-safe keyed cache over a ConcurrentDictionary: ObtainItem returns the item already stored
 * for a key or stores and returns the one built by the given creator, and Clear empties it.
 */
using System;
using System.Collections.Concurrent;

namespace VelroLor.Framework.Application
{
	public class ConcurrentCache<TKey, TItem>
	{
		private readonly ConcurrentDictionary<TKey, TItem> _cache;

		public ConcurrentCache()
		{
			_cache = new ConcurrentDictionary<TKey, TItem>();
		}

		public void Clear()
		{
			_cache.Clear();
		}

		public TItem ObtainItem(TKey key, Func<TItem> itemCreator)
		{
			return _cache.GetOrAdd(key, itemCreator());
		}
	}
}
