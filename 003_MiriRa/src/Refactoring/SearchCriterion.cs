using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Base class for a <see cref="ISearchCriterion"/>
    /// </summary>
    public abstract class SearchCriterion : ISearchCriterion
    {
        private IUsageSearchScope usageSearchScope;
        /// <summary>
        /// Gets or sets the <see cref="IUsageSearchScope"/> to evaluate potential usages against.
        /// </summary>
        public virtual IUsageSearchScope SearchScope
        {
            get
            {
                // The scope is created lazily and falls back to the shared default. Assigning null
                // puts the default back on the next read.
                return this.usageSearchScope ?? (this.usageSearchScope = DefaultUsageSearchScope.Instance);
            }
            set
            {
                this.usageSearchScope = value;
            }
        }
    }
}
