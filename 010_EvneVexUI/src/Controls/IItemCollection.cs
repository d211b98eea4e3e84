using System;
using System.Collections.Generic;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a readable and writeable collection of item view models.
    /// </summary>
    /// <typeparam name="TItem">The type of items in the collection.</typeparam>
    public interface IItemCollection<TItem> : IReadOnlyItemCollection<TItem>, IEnumerable<TItem>, IDisposable
        where TItem : IItemViewModel<TItem>
    {
        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <remarks>
        /// If an item (not just an equivalent item), is added twice, and the item is not removed between
        /// the two Add calls, then the second Add call will throw KeyNotFoundException or will do nothing.
        /// If an item is not added, then Remove won't cause harm.
        /// </remarks>
        /// <param name="item">The item to add.</param>
        /// <returns>The new index of the item.</returns>
        int Add(TItem item);

        /// <summary>
        /// Adds the provided items to the collection.
        /// </summary>
        /// <remarks>
        /// If an item (not just an equivalent item), is added twice, and the item is not removed between
        /// the two Add calls, then the second Add call will throw KeyNotFoundException or will
        /// update the index of the item if additional items are inserted before it.
        /// If an item is not added, then Remove won't cause harm.
        /// </remarks>
        /// <param name="items">The items to add.</param>
        void AddRange(IEnumerable<TItem> items);

        /// <summary>
        /// Empties the items in the collection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Inserts the specified item to the collection at the specified index.
        /// </summary>
        /// <param name="index">The index at which to insert the item.</param>
        /// <param name="item">The item to insert.</param>
        void Insert(int index, TItem item);

        /// <summary>
        /// Moves the specified item from one index to another index.
        /// </summary>
        /// <param name="oldIndex">The source index from which to move the item.</param>
        /// <param name="newIndex">The destination index to move the item to.</param>
        void Move(int oldIndex, int newIndex);

        /// <summary>
        /// Removes the specified item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        bool Remove(TItem item);

        /// <summary>
        /// Removes the item at the specified index in the collection.
        /// </summary>
        /// <param name="index">The index at which to remove the item.</param>
        void RemoveAt(int index);
    }
}
