using System.Collections.Generic;

namespace EvneVex.Utility
{
    public static class IListExtensions
    {
        /// <summary>
        /// Swap to elements in the list.
        /// </summary>
        /// <typeparam name="T">The list element type.</typeparam>
        /// <param name="list">The list to operate on.</param>
        /// <param name="indexA">The index of one element to swap.</param>
        /// <param name="indexB">The index of the other element to swap.</param>
        /// <returns>The list passed in.</returns>
        public static IList<T> Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            // Indexes are not checked here. An out-of-range index throws from the list indexer
            // before anything is written, so the list stays unchanged. Swapping an index with
            // itself is harmless. Returning the list allows chaining.
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
            return list;
        }
    }
}
