/*
 * Keeps a list of item view models for a WPF items control, where every non-null item's ItemId
 * must be unique, and takes the owning control's SyncRoot lock around each change. Add and Insert
 * check and record the id and initialize the label before inserting, then ask the control to
 * select a tentative new entry. Remove, RemoveAt and Clear release the id and dispose the removed
 * items. The binding engine reads the list under that same lock, and views built by the supplied
 * creator re-sort when priority or label text changes. SuspendChangeNotification returns a scope
 * that pauses change notifications and live shaping until the outermost scope is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace EvneVex.UI.Controls
{
    public class ItemCollection<TItem>
        : IItemCollectionCore<TItem>
        where TItem : IItemViewModel<TItem>
    {
        /// <summary>
        /// Returns a factory, not a view; a null comparer only throws when the factory is invoked
        /// to build a view. The live sorting properties name SortPriority and the nested path
        /// Label.Text, so a view built this way re-sorts an item when either value changes, without
        /// a Refresh.
        /// </summary>
        public static Func<IList, ICollectionView> GetSortByLabelViewCreator(IComparer sortComparer)
        {
            return (IList items) =>
                new ListCollectionView(items)
                {
                    CustomSort = sortComparer ?? throw new ArgumentNullException(nameof(sortComparer)),
                    LiveSortingProperties = { nameof(IItemViewModel<TItem>.SortPriority), $"{nameof(IItemViewModel<TItem>.Label)}.{nameof(IItemViewModel<TItem>.Label.Text)}" },
                    IsLiveSorting = true,
                };
        }

        /// <summary>
        /// Holds the items in order and raises the notifications that the constructor forwards;
        /// ItemIds mirrors the ids of its non-null items.
        /// </summary>
        SuspendableNotificationObservableCollection<TItem> InnerCollection { get; } = new SuspendableNotificationObservableCollection<TItem>();
        HashSet<string> ItemIds { get; } = new HashSet<string>();

        /// <summary>
        /// The handler is attached before any consumer can subscribe, and it re-raises each inner
        /// change with this collection as sender, so bindings see changes on the object they bound
        /// to.
        /// </summary>
        public ItemCollection(IItemsControlViewModel<TItem> itemsControl, Func<IList, ICollectionView> viewCreator)
        {
            this.ItemsControl = itemsControl ?? throw new ArgumentNullException(nameof(itemsControl));

            this.ViewCreator = viewCreator ?? throw new ArgumentNullException(nameof(viewCreator));

            this.AdviseCollectionRegistering();

            this.InnerCollection.CollectionChanged += (sender, args) => this.CollectionChanged?.Invoke(this, args);
        }

        protected IItemsControlViewModel<TItem> ItemsControl { get; }
        private Func<IList, ICollectionView> ViewCreator { get; }

        /// <summary>
        /// CollectionRegistering is a static event, so the subscription keeps this instance
        /// reachable until Dispose detaches it.
        /// </summary>
        private void AdviseCollectionRegistering()
        {
            // we handle our own synchronization in this class; we don't need the binding
            // engine to perform synchronization on any additional objects
            BindingOperations.CollectionRegistering += this.OnCollectionRegistering;
        }

        private void UnadviseCollectionRegistering()
        {
            BindingOperations.CollectionRegistering -= this.OnCollectionRegistering;
        }

        /// <summary>
        /// Runs for every collection the binding engine registers; only this instance is acted on,
        /// and it is registered with the control's SyncRoot so the engine takes the same lock that
        /// Add, Remove and the other mutators hold.
        /// </summary>
        protected virtual void OnCollectionRegistering(object sender, CollectionRegisteringEventArgs e)
        {
            if (e.Collection == this)
            {
                BindingOperations.EnableCollectionSynchronization(this, this.ItemsControl.SyncRoot);
            }
        }

        private bool Disposed { get; set; }
        /// <summary>
        /// A second call does nothing; DisposeCore only detaches the static handler and does not
        /// dispose the items.
        /// </summary>
        public void Dispose()
        {
            if (!this.Disposed)
            {
                this.DisposeCore();
                this.Disposed = true;
            }
        }
        protected virtual void DisposeCore()
        {
            this.UnadviseCollectionRegistering();
        }

        // IReadOnlyItemCollection
        public virtual int Count => this.InnerCollection.Count;
        /// <summary>
        /// Casts to TItem, so a view model of another type throws instead of returning -1.
        /// </summary>
        public virtual int IndexOf(IItemViewModel item) => this.InnerCollection.IndexOf((TItem)item);
        IItemViewModel IReadOnlyItemCollection.this[int index] => this[index];

        // IItemCollection
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        ICollectionView ICollectionViewFactory.CreateView()
        {
            // Passes this wrapper, not the inner list, so views built over it go through the
            // locked mutators.
            return this.ViewCreator(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.InnerCollection.GetEnumerator();
        }
        IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
        {
            return this.InnerCollection.GetEnumerator();
        }

        // ICollection
        int System.Collections.ICollection.Count => ((System.Collections.ICollection)this.InnerCollection).Count;
        object System.Collections.ICollection.SyncRoot => ((System.Collections.ICollection)this.InnerCollection).SyncRoot;
        bool System.Collections.ICollection.IsSynchronized => ((System.Collections.ICollection)this.InnerCollection).IsSynchronized;
        void System.Collections.ICollection.CopyTo(Array array, int index) => ((System.Collections.ICollection)this.InnerCollection).CopyTo(array, index);

        // ICollection<T>
        int System.Collections.Generic.ICollection<TItem>.Count => this.InnerCollection.Count;
        bool System.Collections.Generic.ICollection<TItem>.IsReadOnly => ((System.Collections.Generic.ICollection<TItem>)this.InnerCollection).IsReadOnly;
        void System.Collections.Generic.ICollection<TItem>.Add(TItem item) => this.Add(item);
        void System.Collections.Generic.ICollection<TItem>.Clear() => this.Clear();
        bool System.Collections.Generic.ICollection<TItem>.Contains(TItem item) => this.InnerCollection.Contains(item);
        void System.Collections.Generic.ICollection<TItem>.CopyTo(TItem[] array, int arrayIndex) => this.InnerCollection.CopyTo(array, arrayIndex);
        bool System.Collections.Generic.ICollection<TItem>.Remove(TItem item) => this.Remove(item);

        // IList
        bool System.Collections.IList.IsReadOnly => ((System.Collections.IList)this.InnerCollection).IsReadOnly;
        bool System.Collections.IList.IsFixedSize => ((System.Collections.IList)this.InnerCollection).IsFixedSize;
        /// <summary>
        /// Replacing an item by index is refused, because that would bypass the id checks, label
        /// initialization and disposal.
        /// </summary>
        object System.Collections.IList.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException("Cannot set items by index.");
        }
        int System.Collections.IList.Add(object value) => this.Add((TItem)value);
        bool System.Collections.IList.Contains(object value) => this.InnerCollection.Contains((TItem)value);
        void System.Collections.IList.Clear() => this.Clear();
        int System.Collections.IList.IndexOf(object value) => this.IndexOf((IItemViewModel)value);
        void System.Collections.IList.Insert(int index, object value) => this.Insert(index, (TItem)value);
        void System.Collections.IList.Remove(object value) => this.Remove((TItem)value);
        void System.Collections.IList.RemoveAt(int index) => this.RemoveAt(index);

        // IList<T>
        TItem System.Collections.Generic.IList<TItem>.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException("Cannot set items by index.");
        }
        int System.Collections.Generic.IList<TItem>.IndexOf(TItem item) => this.IndexOf((IItemViewModel)item);
        void System.Collections.Generic.IList<TItem>.Insert(int index, TItem item) => this.Insert(index, item);
        void System.Collections.Generic.IList<TItem>.RemoveAt(int index) => this.RemoveAt(index);

        public virtual TItem this[int index] => this.InnerCollection[index];

        /// <summary>
        /// Called with the item that is about to leave the list. An id missing from the set means
        /// the set and the list no longer match, so it throws rather than going on.
        /// </summary>
        private void EnsureIdExistsAndRemove(TItem item)
        {
            if (item != null)
            {
                var id_of_item = item.ItemId;
                if (!this.ItemIds.Remove(id_of_item))
                {
                    throw new InvalidOperationException($"Expected to find ItemId: {id_of_item}");
                }
            }
        }
        /// <summary>
        /// The id is recorded before the item is inserted. A duplicate id, for example a second
        /// item with ItemId "a", throws and leaves both the list and the set unchanged.
        /// InitializeLabel runs only after the check passes.
        /// </summary>
        private void EnsureItemIdIsUniqueAndAddAndInitializeLabel(TItem item)
        {
            if (item != null)
            {
                bool id_not_already_used = this.ItemIds.Add(item.ItemId);
                if (!id_not_already_used)
                {
                    throw new InvalidOperationException($"Duplicate ItemId detected: {item.ItemId}");
                }

                item.InitializeLabel();
            }
        }

        /// <summary>
        /// Returns the index reported by the inner IList.Add. Selecting a tentative new entry
        /// happens after insertion, so the control can find the item in the list.
        /// </summary>
        public virtual int Add(TItem item)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                this.EnsureItemIdIsUniqueAndAddAndInitializeLabel(item);

                var return_value = ((IList)(this.InnerCollection)).Add(item);
                // A null item passes the id check and is added without changing the selection.
                if (item != null && item.IsTentativeNewEntry)
                {
                    this.ItemsControl.ChangeSelection(item);
                }
                return return_value;
            }
        }

        /// <summary>
        /// Holds the lock for the whole loop so other lock holders never see half a range; each
        /// item still raises its own change unless notifications are suspended. A duplicate id
        /// stops the loop, and items added before it stay.
        /// </summary>
        public virtual void AddRange(IEnumerable<TItem> items)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                foreach (var item in items)
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Empties the id set first, then disposes each item while it is still in the list, then
        /// removes them all; the collection owns its items and ends up empty.
        /// </summary>
        public virtual void Clear()
        {
            lock (this.ItemsControl.SyncRoot)
            {
                this.ItemIds.Clear();
                foreach (var item in this)
                {
                    item?.Dispose();
                }
                this.InnerCollection.Clear();
            }
        }

        public virtual void Insert(int index, TItem item)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                this.EnsureItemIdIsUniqueAndAddAndInitializeLabel(item);
                
                this.InnerCollection.Insert(index, item);
                if (item != null && item.IsTentativeNewEntry)
                {
                    this.ItemsControl.ChangeSelection(item);
                }
            }
        }

        /// <summary>
        /// Only the order changes; ids and items are untouched.
        /// </summary>
        public virtual void Move(int oldIndex, int newIndex)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                this.InnerCollection.Move(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// An item not in the list gives index -1, so RemoveCore returns false and nothing is
        /// disposed.
        /// </summary>
        public virtual bool Remove(TItem item)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                var index_before_removal = this.IndexOf(item);
                return this.RemoveCore(item, index_before_removal);
            }
        }

        /// <summary>
        /// An index out of range throws from the indexer before any id or item is touched.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                var item = this[index];
                this.RemoveCore(item, index);
            }
        }

        /// <summary>
        /// Removes the id of the element at the given index, removes the item by value, and then
        /// disposes it, so callers must not use a removed item. The nested lock on the same
        /// SyncRoot is reentrant, so calling from Remove or RemoveAt is allowed.
        /// </summary>
        protected virtual bool RemoveCore(TItem item, int index)
        {
            lock (this.ItemsControl.SyncRoot)
            {
                var item_was_in_collection = (index >= 0);
                if (item_was_in_collection)
                {
                    this.EnsureIdExistsAndRemove(this.InnerCollection[index]);
                    this.InnerCollection.Remove(item);
                    item?.Dispose();
                }

                return item_was_in_collection;
            }
        }

        /// <summary>
        /// Scopes can nest. Each one raises a shared counter, and notifications and live shaping
        /// resume only when the last open scope is disposed.
        /// </summary>
        public IDisposable SuspendChangeNotification()
        {
            return new SuspendChangesScope(this);
        }

        /// <summary>
        /// Number of open suspension scopes; zero means notifications are live.
        /// </summary>
        int SuspendChangesCount { get; set; }

        /// <summary>
        /// While open, it also turns off live sorting, filtering and grouping on the default view,
        /// so items changed in bulk are not re-sorted one at a time.
        /// </summary>
        sealed class SuspendChangesScope : IDisposable
        {
            internal SuspendChangesScope(ItemCollection<TItem> collection)
            {
                this.Collection = collection;
                this.Collection.SuspendChangesCount++;
                this.CollectionSuspension = collection.InnerCollection.SuspendChangeNotification();

                // Only a default view that supports live shaping is paused; any other view is left
                // alone.
                this.View = CollectionViewSource.GetDefaultView(collection) as ICollectionViewLiveShaping;
                if (this.View != null)
                {
                    this.SuspendLiveShaping();
                }
            }

            ItemCollection<TItem> Collection { get; }
            IDisposable CollectionSuspension { get; }
            ICollectionViewLiveShaping View { get; }
            bool WasLiveSorting { get; set; }
            bool WasLiveFiltering { get; set; }
            bool WasLiveGrouping { get; set; }

            /// <summary>
            /// Records which live modes were on so that only those are turned back on later, and
            /// changes a mode only where the view allows it.
            /// </summary>
            private void SuspendLiveShaping()
            {
                WasLiveSorting = this.View.IsLiveSorting == true;
                WasLiveFiltering = this.View.IsLiveFiltering == true;
                WasLiveGrouping = this.View.IsLiveGrouping == true;
                if (this.View.CanChangeLiveSorting)
                {
                    this.View.IsLiveSorting = false;
                }
                if (this.View.CanChangeLiveFiltering)
                {
                    this.View.IsLiveFiltering = false;
                }
                if (this.View.CanChangeLiveGrouping)
                {
                    this.View.IsLiveGrouping = false;
                }
            }

            /// <summary>
            /// The restore is queued on the current thread's dispatcher at Render priority, so it
            /// runs after the pending collection changes rather than inside Dispose.
            /// </summary>
            private void ResumeLiveShaping()
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    if (WasLiveSorting && this.View.CanChangeLiveSorting)
                    {
                        this.View.IsLiveSorting = true;
                    }
                    if (WasLiveFiltering && this.View.CanChangeLiveFiltering)
                    {
                        this.View.IsLiveFiltering = true;
                    }
                    if (WasLiveGrouping && this.View.CanChangeLiveGrouping)
                    {
                        this.View.IsLiveGrouping = true;
                    }

                    // The CollectionView doesn't seem to notice changes enough to
                    // refresh the underlying Collection either, so we make an explicit
                    // call to that method, too.
                    if (this.View is ICollectionView icv)
                    {
                        icv.Refresh();
                    }
                }), DispatcherPriority.Render);
            }

            bool IsDisposed { get; set; }

            /// <summary>
            /// Each scope counts itself down once. Only the scope that brings the count to zero
            /// releases its inner suspension and queues the live shaping restore.
            /// </summary>
            public void Dispose()
            {
                if (!this.IsDisposed)
                {
                    this.Collection.SuspendChangesCount--;
                    if (this.Collection.SuspendChangesCount == 0)
                    {
                        this.CollectionSuspension.Dispose();
                        if (this.View != null)
                        {
                            this.ResumeLiveShaping();
                        }
                    }
                    this.IsDisposed = true;
                }
            }
        }
    }
}
