/*
 * Holds a sequence until filters are supplied, then returns only the items that every given filter
 * accepts.
 */
namespace Renravel.Common.Extension
{
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common.Collection;

    public class FilterEnumerationAction<TItem>
    {
        #region Private Data Members

        private readonly IEnumerable<TItem> source;

        #endregion

        #region Constructors

        public FilterEnumerationAction(IEnumerable<TItem> source)
        {
            this.source = source;
        }

        #endregion

        #region Public Methods

        public IEnumerable<TItem> Using(params ICollectionFilter<TItem>[] filters)
        {
            // Passing null or no filters returns the source itself. Otherwise the Where is lazy,
            // so CanInclude runs only when the result is enumerated.
            return filters == null || filters.Length == 0 ? this.source : this.source.Where(item => filters.All(filter => filter.CanInclude(item)));
        }

        #endregion
    }
}
