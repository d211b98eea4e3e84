/*
 * Gives the debugger a flat array of a dictionary's entries to show in place of its internal
 * fields.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Collection
{
	internal sealed class OrderedDictionaryDebugView<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> dictionary;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public KeyValuePair<TKey, TValue>[] Items
        {
	        [MethodImpl(MethodImplOptions.NoInlining)]
	        get
            {
                // The array is sized from Count and filled by the dictionary's own CopyTo, so for
                // OrderedDictionary the entries appear in insertion order.
                var items = new KeyValuePair<TKey, TValue>[this.dictionary.Count];
                this.dictionary.CopyTo(items, 0);
                return items;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderedDictionaryDebugView(IDictionary<TKey, TValue> dictionary)
        {
            Guard.NullArgument(dictionary, nameof(dictionary));
            this.dictionary = dictionary;
        }
    }
}
