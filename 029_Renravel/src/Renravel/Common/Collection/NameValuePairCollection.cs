/*
 * Holds name-value pairs in a list that keeps insertion order and allows repeated names. The name
 * and value views and the indexer are lazy queries over whatever the list holds when they are
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Collection
{
	public sealed class NameValuePairCollection<TName, TValue> : List<NameValuePair<TName, TValue>>
	{
		public IEnumerable<TName> Names
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.Select(valuePair => valuePair.Name);
		}

		public IEnumerable<TValue> Values
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.Select(valuePair => valuePair.Value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NameValuePairCollection()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NameValuePairCollection(int capacity) : base(capacity)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NameValuePairCollection(IEnumerable<NameValuePair<TName, TValue>> collection) : base(collection)
		{
		}

		/// <summary>
		/// Returns every pair whose name equals the given name, in list order. The filter runs only
		/// on enumeration, so it also sees pairs added later, and a missing name gives an empty
		/// sequence.
		/// </summary>
		public IEnumerable<NameValuePair<TName, TValue>> this[TName name]
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.Where(pair => pair.Name.Equals(name));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(TName name, TValue value)
		{
			this.Add(new NameValuePair<TName, TValue>(name, value));
		}
	}
}
