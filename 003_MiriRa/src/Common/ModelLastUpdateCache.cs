/*
 * Maps model identifiers to long last-update values held in one static dictionary, so every
 * instance of the class reads and writes the same shared entries.
 */
namespace MiriRa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Identifiers;

    internal class ModelLastUpdateCache
    {
        private static readonly Dictionary<Identifier, long> s_cache = new Dictionary<Identifier, long>();

        public long this[Identifier key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reading a key that was never set throws KeyNotFoundException; TryGetValue is the
                // non-throwing alternative.
                return ModelLastUpdateCache.s_cache[key];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assignment adds or overwrites, so setting a key twice keeps only the last value.
                ModelLastUpdateCache.s_cache[key] = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(Identifier key, out long value)
        {
            try
            {
                return ModelLastUpdateCache.s_cache.TryGetValue(key, out value);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting timestamp for [{0}]", key);
                throw;
            }
        }
    }
}
