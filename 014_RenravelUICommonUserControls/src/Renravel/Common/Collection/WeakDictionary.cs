using System.Runtime.CompilerServices;

namespace Renravel.Common.Collection
{
    /// <summary>
    /// A dictionary that holds its keys weakly: an entry goes once nothing else holds its key.
    /// </summary>
    public class WeakDictionary<TKey, TValue> where TKey : class where TValue : class
    {
        private readonly ConditionalWeakTable<TKey, TValue> table = new ConditionalWeakTable<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => table.TryGetValue(key, out var value) ? value : throw new System.Collections.Generic.KeyNotFoundException();
            set
            {
                table.Remove(key);
                table.Add(key, value);
            }
        }

        public bool TryGetValue(TKey key, out TValue value) => table.TryGetValue(key, out value);
    }
}
