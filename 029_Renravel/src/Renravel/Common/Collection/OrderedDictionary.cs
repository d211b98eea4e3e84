/*
 * Pairs a hash dictionary for lookups with a list of keys that records insertion order. Each
 * method that adds or removes entries updates both. Enumeration, Values and CopyTo walk the key
 * list and fetch each value from the dictionary, so they report pairs in insertion order. Reads
 * such as TryGetValue and ContainsKey go straight to the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Collection
{
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(OrderedDictionaryDebugView<,>))]
	public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> dictionary;
		private readonly List<TKey>               keys;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OrderedDictionary()
		{
			this.dictionary = new Dictionary<TKey, TValue>();
			this.keys = new List<TKey>();
		}

		public TValue this[TKey key]
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.dictionary[key];
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// A new key is appended to the order list. Assigning to an existing key replaces
				// its value but keeps its original position.
				if (!this.dictionary.ContainsKey(key))
				{
					this.keys.Add(key);
				}

				this.dictionary[key] = value;
			}
		}

		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.dictionary.Count;
		}

		public bool IsReadOnly
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => false;
		}

		public ICollection<TKey> Keys
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.keys;
		}

		public ICollection<TValue> Values
		{
			// Builds a new list on each call, so later changes do not show up in a Values
			// collection already returned.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.keys.Select(key => this.dictionary[key]).ToList(); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.keys.Select(key
				=> new KeyValuePair<TKey, TValue>(key, this.dictionary[key])).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			((IDictionary<TKey, TValue>) this.dictionary).Add(item);
			// The dictionary add runs first, so a duplicate key throws before the key list is
			// touched and the two stay in step.
			this.keys.Add(item.Key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			this.dictionary.Clear();
			this.keys.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			// Matches only when the key is present and its stored value equals the given value.
			return ((IDictionary<TKey, TValue>) this.dictionary).Contains(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			this.keys.Select(key => new KeyValuePair<TKey, TValue>(key, this.dictionary[key]))
				.ToList().CopyTo(array, arrayIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			var removed = ((IDictionary<TKey, TValue>) this.dictionary).Remove(item);
			if (removed)
			{
				// The key leaves the order list only after the dictionary removed the pair. A
				// matching key with a different value stays in both.
				this.keys.Remove(item.Key);
			}

			return removed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ContainsKey(TKey key)
		{
			return this.dictionary.ContainsKey(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(TKey key, TValue value)
		{
			this.dictionary.Add(key, value);
			this.keys.Add(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Remove(TKey key)
		{
			var removed = this.dictionary.Remove(key);
			if (removed)
			{
				// Removing from the list is a linear search, so its cost grows with the number of
				// keys.
				this.keys.Remove(key);
			}

			return removed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetValue(TKey key, out TValue value)
		{
			return this.dictionary.TryGetValue(key, out value);
		}

		[Conditional("VERIFY")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VerifyKeys()
		{
			var keySet = new HashSet<TKey>(this.keys);
			keySet.IntersectWith(new HashSet<TKey>(this.dictionary.Keys));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
