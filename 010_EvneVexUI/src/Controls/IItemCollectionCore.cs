using System.Collections;
using System.Collections.Generic;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// The item collection as the binding engine and list callers see it: the item collection
    /// contract joined with the generic and non-generic list interfaces.
    /// </summary>
    public interface IItemCollectionCore<TItem> : IItemCollection<TItem>, IList<TItem>, IList
        where TItem : IItemViewModel<TItem>
    {
    }
}
