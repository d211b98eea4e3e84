/*
 * Declares a read-only, indexable, observable item collection that can create collection views,
 * raises collection-change notifications and can suspend them. The generic form adds a typed
 * indexer over the same items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    public interface IReadOnlyItemCollection
        : IEnumerable,
          ICollectionViewFactory,
          INotifyCollectionChanged,
          ISuspendableChangeNotification
    {
        IItemViewModel this[int index] { get; }
        int Count { get; }

        int IndexOf(IItemViewModel item);
    }

    public interface IReadOnlyItemCollection<TItem>
        : IEnumerable<TItem>,
          IReadOnlyItemCollection,
          IEnumerable,
          ICollectionViewFactory,
          INotifyCollectionChanged,
          ISuspendableChangeNotification
        where TItem : IItemViewModel<TItem>
    {
        /// <summary>
        /// This hides the untyped indexer, so items[0] on the generic interface returns TItem
        /// instead of IItemViewModel.
        /// </summary>
        new TItem this[int index] { get; }
    }
}
