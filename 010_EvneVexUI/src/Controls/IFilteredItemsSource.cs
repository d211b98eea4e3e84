using System.Collections.Specialized;
using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Describes an item collection whose items should be filterable.
    /// </summary>
    public interface IFilteredItemsSource : IReadOnlyObservableSet, INotifyCollectionChanged
    {
        /// <summary>
        /// Allows an item collection to exclude or include descendant items when filtering
        /// an ancestor item via the <see cref="IFilterableViewModel">IFilterableViewModel's</see>
        /// FilterPredicate.
        /// </summary>
        /// <param name="item">The item for which to get an expansion state.</param>
        /// <returns>
        /// A filtering behavior specifying how an item should filter descendant items.
        /// </returns>
        FilterDescendantBehavior GetFilterDescendantsBehavior(object item);
    }
}
