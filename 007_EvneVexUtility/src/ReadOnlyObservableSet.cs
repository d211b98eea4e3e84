using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace EvneVex.Utility
{
    /// <summary>
    /// Provides a base implementation for a read-only observable set.
    /// </summary>
    /// <typeparam name="T">the type of elements in the set.</typeparam>
    public abstract class ReadOnlyObservableSet<T> : IReadOnlyObservableSet<T>
    {
        /// <summary>
        /// May be null, in which case HashSet uses the default comparer for T.
        /// </summary>
        private readonly IEqualityComparer<T> _comparer;
        /// <summary>
        /// Created lazily; stays null until the first add or query, so an unused set allocates
        /// nothing.
        /// </summary>
        private HashSet<T> _innerSet;

        /// <summary>
        /// Initializes a new instance of the ReadOnlyObservableSet class.
        /// </summary>
        /// <param name="comparer">the comparer to use during enumeration.</param>
        public ReadOnlyObservableSet(IEqualityComparer<T> comparer = null)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// Adds a changed item to the set.
        /// </summary>
        /// <param name="item">the item to add.</param>
        /// <returns>True if the item is new and the adding was successful; otherwise false.</returns>
        protected bool AddItem(T item)
        {
            // Duplicates, as judged by the comparer, return false and raise no event.
            if (!this.InnerSet.Add(item))
            {
                return false;
            }

            this.OnItemAdded(item);
            return true;
        }

        /// <summary>
        /// Notifies that all items in this set have been removed.
        /// </summary>
        protected void ClearItems()
        {
            // Nothing is raised when the set was never created, so clearing an unused set is
            // silent.
            if (_innerSet != null)
            {
                // The old set is kept and replaced rather than cleared, so the cleared items stay
                // readable to OnItemsCleared overrides.
                IEnumerable<T> clearedItems = _innerSet;
                _innerSet = new HashSet<T>(_comparer);

                this.OnItemsCleared(clearedItems);
            }
        }

        /// <summary>
        /// Gets whether the set contains the specified item.
        /// </summary>
        /// <param name="item">The item to check for existence.</param>
        /// <returns>True if the set contains the item; otherwise false.</returns>
        public bool Contains(object item)
        {
            // An object of another type, or null for a reference type, is never contained.
            if (item is T)
            {
                var typedItem = (T)item;
                return this.Contains(typedItem);
            }

            return false;
        }

        /// <summary>
        /// Gets whether the set contains the specified item.
        /// </summary>
        /// <param name="item">The item to check for existence.</param>
        /// <returns>True if the set contains the item; otherwise false.</returns>
        public bool Contains(T item)
        {
            return this.InnerSet.Contains(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.Generic.IEnumerator&lt;T> that can be used to iterate through the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The enumerator is live over the inner set; adding or removing while enumerating
            // makes it throw.
            return this.InnerSet.GetEnumerator();
        }

        /// <summary>
        /// Raises the CollectionChanged event with the provided EventArgs.
        /// </summary>
        /// <param name="eventArgs">Arguments of the event being raised.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // A single Reset is raised for a clear, not one Remove per item.
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Raises the ItemAdded event with the provided item.
        /// </summary>
        /// <param name="item">The item that was added.</param>
        protected virtual void OnItemAdded(T item)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <summary>
        /// Raises the ItemRemoved event with the provided item.
        /// </summary>
        /// <param name="item">The item that was removed.</param>
        protected virtual void OnItemRemoved(T item)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        }

        /// <summary>
        /// Raises the ItemsCleared event with the provided items.
        /// </summary>
        /// <param name="clearedItems">The items that were cleared.</param>
        protected virtual void OnItemsCleared(IEnumerable<T> clearedItems)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes an item from the set.
        /// </summary>
        /// <param name="item">the item to remove.</param>
        /// <returns>True if the item was in the set and was removed; otherwise false.</returns>
        protected bool RemoveItem(T item)
        {
            // Removing from a never-created set returns false without creating it.
            if ((_innerSet == null) || !_innerSet.Remove(item))
            {
                return false;
            }

            this.OnItemRemoved(item);
            return true;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets the set that contains the items backing a ReadOnlyObservableSet instance.
        /// </summary>
        private HashSet<T> InnerSet
        {
            get
            {
                HashSet<T> set = _innerSet;
                // Not synchronized; two threads racing on first use can each create a set, and one
                // of them is lost.
                if (_innerSet == null)
                {
                    set = _innerSet = new HashSet<T>(_comparer);
                }
                return set;
            }
        }

        /// <summary>
        /// Gets the number of elements in the set.
        /// </summary>
        public int Count
        {
            get { return this.InnerSet.Count; }
        }

        /// <summary>
        /// Notifies that the backing set has been modified.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
