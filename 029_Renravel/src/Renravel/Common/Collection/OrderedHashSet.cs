/*
 * Keeps unique items and enumerates them in the order they were first added. A linked list holds
 * that order, and a dictionary built with the supplied comparer maps each item to its list node.
 * Adding appends a node and records it. Removing looks up the node, so unlinking needs no search
 * of the list. The set operations are built from Add, Remove and Contains, or from a temporary
 * HashSet that uses the same comparer.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Collection
{
	public sealed class OrderedHashSet<TItem> : ISet<TItem>
	{
		/// <summary>
		/// Maps each stored item to its node in items. Add, Remove and Clear change both, so the
		/// dictionary's keys and the list hold the same items.
		/// </summary>
		private readonly IDictionary<TItem, LinkedListNode<TItem>> nodes;
		private readonly LinkedList<TItem>                         items;
		private readonly IEqualityComparer<TItem>                  comparer;

		public bool IsReadOnly
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.nodes.IsReadOnly;
		}

		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.nodes.Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OrderedHashSet() : this(EqualityComparer<TItem>.Default)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OrderedHashSet(IEqualityComparer<TItem> comparer)
		{
			// The comparer given here decides item equality for the whole set.
			this.comparer = comparer;
			this.nodes = new Dictionary<TItem, LinkedListNode<TItem>>(comparer);
			this.items = new LinkedList<TItem>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OrderedHashSet(IEnumerable<TItem> collection, IEqualityComparer<TItem> comparer) : this(comparer)
		{
			foreach (var item in collection)
			{
				this.Add(item);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ICollection<TItem>.Add(TItem item)
		{
			this.Add(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			this.items.Clear();
			this.nodes.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Remove(TItem item)
		{
			if (this.nodes.TryGetValue(item, out var node))
			{
				this.nodes.Remove(item);
				this.items.Remove(node);
				return true;
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator<TItem> GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(TItem item)
		{
			return this.nodes.ContainsKey(item);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyTo(TItem[] array, int arrayIndex)
		{
			this.items.CopyTo(array, arrayIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Add(TItem item)
		{
			// A duplicate leaves the set unchanged and keeps the item's original position. An item
			// added again after being removed goes to the end.
			if (this.nodes.ContainsKey(item))
			{
				return false;
			}

			var node = this.items.AddLast(item);
			this.nodes.Add(item, node);
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnionWith(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			foreach (var item in other)
			{
				this.Add(item);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void IntersectWith(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// Nodes of items found in other are collected first. Items of other that are absent
			// here add nothing, and repeats only add the same node again.
			var kept = new HashSet<LinkedListNode<TItem>>();
			foreach (var item in other)
			{
				if (this.nodes.TryGetValue(item, out var node))
				{
					kept.Add(node);
				}
			}

			// The loop walks a copy of the items because Remove unlinks nodes from the list being
			// iterated. For example, {a, b, c} intersected with {c, a} keeps the nodes of a and c
			// and removes b, leaving a, c in their original order.
			foreach (var node in this.items.ToList().Select(value => this.nodes[value]))
			{
				if (!kept.Contains(node))
				{
					this.Remove(node.Value);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExceptWith(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			foreach (var item in other)
			{
				this.Remove(item);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SymmetricExceptWith(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// A repeated item in the other sequence is counted once. For example, other = {x, x}
			// with x absent adds x.
			foreach (var item in new HashSet<TItem>(other, this.comparer))
			{
				if (this.Contains(item))
				{
					this.Remove(item);
				}
				else
				{
					this.Add(item);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsSubsetOf(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// The HashSet collapses repeats in other. The result is true when every item here is
			// in other, so an empty set is a subset of any sequence.
			return new HashSet<TItem>(other, this.comparer).IsSupersetOf(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsSupersetOf(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// Each item of other must be present here. An empty other gives true.
			return other.All(this.Contains);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsProperSupersetOf(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			return new HashSet<TItem>(other, this.comparer).IsProperSubsetOf(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsProperSubsetOf(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			return new HashSet<TItem>(other, this.comparer).IsProperSupersetOf(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Overlaps(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// An empty set overlaps nothing, so other is not enumerated in that case.
			if (this.Count == 0)
			{
				return false;
			}

			return other.Any(this.Contains);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SetEquals(IEnumerable<TItem> other)
		{
			Guard.NullArgument(other, nameof(other));

			// Repeats in other are collapsed, so {a, a} equals a set that holds only a.
			var otherSet = new HashSet<TItem>(other, this.comparer);
			return otherSet.SetEquals(this);
		}
	}
}
