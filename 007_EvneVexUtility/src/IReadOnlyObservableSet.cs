/*
 * Read-only set contracts that raise change notifications; the generic form adds a typed Contains
 * beside the object-based Contains and Count.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace EvneVex.Utility
{
    public interface IReadOnlyObservableSet : IEnumerable, INotifyCollectionChanged
    {
        bool Contains(object item);

        int Count { get; }
    }

    public interface IReadOnlyObservableSet<T> : IReadOnlyObservableSet, IEnumerable<T>, INotifyCollectionChanged
    {
        bool Contains(T item);
    }
}
