/*
 * Serves as the view model for a WPF items control, holding a lazily built ItemCollection, the
 * current selection, and the SyncRoot lock that both it and the collection use. Selection requests
 * go through ChangeSelectionConnector, and changes to SelectedItems raise SelectedItemsChanged
 * along with the previous first item. Cut items are flagged as pending and unflagged once the
 * clipboard no longer lists them. Drag and drop go to the target item when one is hit, or to
 * overridable open-space hooks otherwise, and sorting puts SortPriority first and label text
 * second.
 */
using EvneVex.UI.Behaviors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Carries the item that was first in the selection before the change that raised the event.
    /// </summary>
    public class ItemsControlSelectedItemsChangedEventArgs<TItem> : EventArgs
        where TItem : IItemViewModel<TItem>
    {
        public ItemsControlSelectedItemsChangedEventArgs(TItem previousSelectedItem)
        {
            this.PreviousSelectedItem = previousSelectedItem;
        }

        public TItem PreviousSelectedItem { get; }
    }

    /// <summary>
    /// The default constructor starts with an empty list of selected paths rather than null.
    /// </summary>
    public class ItemsControlUIState
    {
        public ItemsControlUIState()
            : this(new List<string>())
        {
        }

        public ItemsControlUIState(IList<string> selectedNodePaths)
        {
            this.SelectedItems = selectedNodePaths;
        }

        public IList<string> SelectedItems { get; }
    }

    public class ItemsControlViewModel<TItem>
        : ViewModelBase, IItemsControlViewModel<TItem>
        where TItem : IItemViewModel<TItem>
    {
        public event EventHandler<ItemsControlSelectedItemsChangedEventArgs<TItem>> SelectedItemsChanged;

        public object SyncRoot { get; } = new object();

        /// <summary>
        /// Each change to SelectedItems raises SelectedItemsChanged first. PropertyChanged for
        /// SelectedItem follows only if the first item changed. For example, going from [A] to [A,
        /// B] raises the event but not PropertyChanged, because SelectedItem is still A.
        /// </summary>
        public ItemsControlViewModel()
        {
            this.ChangeSelectionConnector = new ChangeSelectionActionConnector();
            this.SelectedItems = new SuspendableNotificationObservableCollection<TItem>();
            (this.SelectedItems as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += (sender, e) =>
            {
                this.SelectedItemsChanged?.Invoke(this, new ItemsControlSelectedItemsChangedEventArgs<TItem>(this.PreviousSelectedItem));

                if (!object.Equals(this.SelectedItem, this.PreviousSelectedItem))
                {
                    this.PreviousSelectedItem = this.SelectedItem;
                    this.NotifyPropertyChanged(nameof(this.SelectedItem));
                }
            };
        }

        /// <summary>
        /// Pairs each cut item with its ItemId, which OnClipboardChanged matches against the keys
        /// the clipboard still reports.
        /// </summary>
        private List<(string, TItem)> ItemsPendingCut { get; set; }

        private IItemCollection<TItem> _items;
        protected virtual IItemCollectionCore<TItem> CreateItemCollection() =>
            new ItemCollection<TItem>(this, this.GetItemCollectionViewCreator());
        protected virtual Func<IList, ICollectionView> GetItemCollectionViewCreator() =>
            ItemCollection<TItem>.GetSortByLabelViewCreator(this.SortComparer);
        protected virtual IComparer CreateSortComparer() => SortByLabelComparer;

        /// <summary>
        /// Built on first use and then reused; overriding CreateSortComparer takes effect only if
        /// it runs before the first access.
        /// </summary>
        public IComparer SortComparer => this._sortComparer ?? (this._sortComparer = new PrioritizedSortComparer(this.CreateSortComparer()));
        private IComparer _sortComparer;
        private class PrioritizedSortComparer : IComparer
        {
            internal PrioritizedSortComparer(IComparer innerComparer)
            {
                this.InnerComparer = innerComparer;
            }
            private IComparer InnerComparer { get; }

            /// <summary>
            /// Both arguments must be IItemViewModel&lt;TItem&gt;. A lower SortPriority sorts first
            /// whatever the label, so an item with priority 0 comes before one with priority 1, and
            /// the inner comparer is consulted only on ties.
            /// </summary>
            public int Compare(object x, object y)
            {
                var x_priority = (x as IItemViewModel<TItem>).SortPriority;
                var y_priority = (y as IItemViewModel<TItem>).SortPriority;
                var result = x_priority.CompareTo(y_priority);
                if (result == 0)
                {
                    result = this.InnerComparer.Compare(x, y);
                }
                return result;
            }
        }

        public static IComparer SortByLabelComparer { get; } = new LabelComparer();
        private class LabelComparer : IComparer
        {
            /// <summary>
            /// Compares label texts with the culture-invariant default comparer, so the order does
            /// not change with the current culture.
            /// </summary>
            public int Compare(object x, object y)
            {
                var xLabel = (x as IItemViewModel<TItem>).Label.Text;
                var yLabel = (y as IItemViewModel<TItem>).Label.Text;
                return DefaultComparer.Compare(xLabel, yLabel);
            }
            private static readonly Comparer DefaultComparer = Comparer.DefaultInvariant;
        }

        public void OnInitialized()
        {
        }

        protected virtual void LoadItems() { }

        private TItem PreviousSelectedItem { get; set; }

        IReadOnlyItemCollection IItemsControlViewModel.Items => this.Items;
        /// <summary>
        /// The first access creates the collection under SyncRoot and then calls LoadItems. Because
        /// _items is already set and the lock is reentrant, LoadItems can use Items without
        /// starting another creation.
        /// </summary>
        public IItemCollection<TItem> Items
        {
            get
            {
                lock (this.SyncRoot)
                {
                    if (this._items == null)
                    {
                        this._items = this.CreateItemCollection();
                        this.LoadItems();
                        this.NotifyPropertyChanged(nameof(this.Items));
                    }

                    return this._items;
                }
            }
        }

        public TItem SelectedItem => this.SelectedItems.FirstOrDefault();
        public IList<TItem> SelectedItems { get; }

        public ChangeSelectionActionConnector ChangeSelectionConnector { get; }
        /// <summary>
        /// A null item becomes an empty list, which asks the connector to clear the selection.
        /// </summary>
        public void ChangeSelection(IItemViewModel item)
        {
            var selected_item = item != null ? new[] { item } : Enumerable.Empty<IItemViewModel>();
            this.ChangeSelection(selected_item);
        }
        public void ChangeSelection(IEnumerable<IItemViewModel> items)
        {
            this.ChangeSelectionConnector.Execute(new ChangeSelectionConnectorActionArgs(items.ToList()));
        }

        /// <summary>
        /// Nothing happens when no data object is built. For a cut with a selection, earlier
        /// pending flags are cleared before the current selection is flagged and recorded. A copy
        /// leaves any earlier cut marks in place.
        /// </summary>
        public virtual void SetClipboardDataFromCurrentSelection(bool isDataCut)
        {
            var data_object = this.CreateClipboardDataFromCurrentSelection(isDataCut);

            if (data_object != null)
            {
                if (isDataCut && this.SelectedItems.Any())
                {
                    if (this.ItemsPendingCut != null)
                    {
                        foreach (var pending in this.ItemsPendingCut)
                        {
                            pending.Item2.IsCutPending = false;
                        }
                    }
                    foreach (var item in this.SelectedItems)
                    {
                        item.IsCutPending = true;
                    }
                    this.ItemsPendingCut = this.SelectedItems.Select(i => (i.ItemId, i)).ToList();

                    ClipboardManager.SetItemsPendingCut(data_object, this.SelectedItems);
                }

                Clipboard.SetDataObject(data_object);
            }
        }
        /// <summary>
        /// Walks a copy of the pending list so entries can be removed inside the loop; items whose
        /// ItemId is no longer among the clipboard's pending keys lose their flag.
        /// </summary>
        protected override void OnClipboardChanged()
        {
            if (this.ItemsPendingCut?.Any() == true)
            {
                var item_keys_in_clipboard = ClipboardManager.GetItemsPendingCut();
                foreach (var (key, item) in this.ItemsPendingCut.ToList())
                {
                    if (!item_keys_in_clipboard.Contains(key))
                    {
                        item.IsCutPending = false;
                        this.ItemsPendingCut.Remove((key, item));
                    }
                }
            }
        }

        protected virtual IDataObject CreateClipboardDataFromCurrentSelection(bool isDataCut) => null;

        public override IDataObject GetDragData()
        {
            return this.CreateClipboardDataFromCurrentSelection(false);
        }

        public override object GetViewModelForDragVisualization()
        {
            return this.SelectedItems;
        }
        /// <summary>
        /// One item that cannot be dragged blocks the whole drag. An empty selection passes the All
        /// check and allows Copy and Move.
        /// </summary>
        public override EvneVexDragDropEffects GetAllowedDragEffects()
        {
            if (!this.SelectedItems.All(i => i.CanDrag))
            {
                return EvneVexDragDropEffects.None;
            }

            return EvneVexDragDropEffects.Copy | EvneVexDragDropEffects.Move;
        }

        public override void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is IItemViewModel target)
            {
                target.DragOver(dropInfo);
            }
            else
            {
                this.DragOverOpenSpace(dropInfo);
            }
        }
        /// <summary>
        /// By default a drop on empty space is refused, because the effects are set to None.
        /// </summary>
        protected virtual void DragOverOpenSpace(IDropInfo dropInfo) { dropInfo.Effects = EvneVexDragDropEffects.None; }

        public override void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is TItem target)
            {
                target.Drop(dropInfo);
            }
            else
            {
                this.DropOnOpenSpace(dropInfo);
            }
        }
        protected virtual void DropOnOpenSpace(IDropInfo dropInfo) { }

        /// <summary>
        /// Checks the field rather than the Items property, so disposal never creates and loads a
        /// collection just to tear it down.
        /// </summary>
        protected override void DisposeCore()
        {
            lock (this.SyncRoot)
            {
                if (this._items != null)
                {
                    foreach (var item in this.Items.OfType<IDisposable>())
                    {
                        item.Dispose();
                    }
                    this._items.Clear();
                    this._items.Dispose();
                }
                base.DisposeCore();
            }
        }
    }
}
