using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvneVex.Utility
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Get the first item in the enumerable that matches the predicate, along with its index.
        /// </summary>
        /// <param name="source">Enumerable to search.</param>
        /// <param name="predicate">Predicate to match while searching.</param>
        public static (TSource, int?) FirstOrDefaultWithIndex<TSource>(this IEnumerable<TSource> source, Predicate<TSource> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            int index = 0;
            foreach (TSource item in source)
            {
                if (predicate.Invoke(item))
                {
                    return (item, index);
                }

                index++;
            }

            // No match gives (default(TSource), null). The null index tells this apart from a
            // match on a default-valued item at index 0.
            return default;
        }

        /// <summary>
        /// Predicates are awaited one item at a time, in order. Evaluation stops at the first true,
        /// so later items are never tested.
        /// </summary>
        public static async Task<TSource> FirstOrDefaultAsync<TSource>(this IEnumerable<TSource> source, Func<TSource, Task<bool>> predicate)
        {
            foreach (var item in source)
            {
                if (await predicate(item))
                {
                    return item;
                }
            }

            return default;
        }

        /// <summary>
        /// Runs eagerly on each item in order. An exception from action stops the loop, and the
        /// earlier items stay processed.
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (action == null) throw new ArgumentNullException(nameof(action));

            foreach (TSource item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Determines whether your list has any duplicates.
        /// </summary>
        /// <typeparam name="TSource">The element type of the input array.</typeparam>
        /// <param name="source">The enumerable from which to join elements.</param>
        /// <returns>
        /// `true` if the enumerable has one or more duplicates.
        /// `false` if the enumerable does not have any duplicates.
        /// </returns>
        public static bool HasDuplicates<TSource>(this IEnumerable<TSource> source)
        {
            // source is enumerated twice, so it must be repeatable and unchanged between passes.
            // Default equality is used, and nulls count too. For example, {1, 2, 2} counts 3
            // against 2 distinct, so the result is true. An empty source gives false.
            return source.Count() != source.Distinct().Count();
        }

        /// <summary>
        /// Get the index of an item in the enumerable.
        /// </summary>
        /// <param name="source">Enumerable to search.</param>
        /// <param name="item">Item to match while searching.</param>
        /// <param name="comparer">Comparer to use to match items. Returns 0-based index of matching element in enumerable or -1 if not found.</param>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, TSource item, Func<TSource, TSource, bool> comparer)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            int i = 0;
            foreach (TSource element in source)
            {
                // comparer receives the list element first and the sought item second, which
                // matters if it is not symmetric.
                if (comparer(element, item))
                {
                    return i;
                }

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Get the index of an item in the enumerable.
        /// </summary>
        /// <param name="source">Enumerable to search.</param>
        /// <param name="predicate">Predicate to match while searching. Returns 0-based index of matching element in enumerable or -1 if not found.</param>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, Predicate<TSource> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            int i = 0;
            foreach (TSource element in source)
            {
                if (predicate(element))
                {
                    return i;
                }

                i++;
            }

            // An empty source also gives -1.
            return -1;
        }
    }
}
