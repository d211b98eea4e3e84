/*
 * Keeps one item per key in a dictionary, calling the supplied factory only the first time a key
 * is requested and returning the stored item after that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace VelroLor.Framework.Application
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class SimpleCache<TKey, TItem>
    {
        private readonly Dictionary<TKey, TItem> _cache;

        public SimpleCache()
        {
            _cache = new Dictionary<TKey, TItem>();
        }

        public void Clear() => _cache.Clear();

        public TItem ObtainItem(TKey key, Func<TItem> itemCreator)
        {
            // If itemCreator throws, Add is never reached, so nothing is cached for that key and
            // the next call tries again.
            if (!_cache.TryGetValue(key, out var item))
            {
                item = itemCreator();
                _cache.Add(key, item);
            }

            return item;
        }
    }
}
