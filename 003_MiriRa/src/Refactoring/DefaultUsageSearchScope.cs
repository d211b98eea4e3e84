using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Scope for performing usage search operations.
    /// </summary>
    public class DefaultUsageSearchScope : UsageSearchScope
    {
        /// <summary>
        /// Gets an instance of the usage search scope.
        /// </summary>
        public static DefaultUsageSearchScope Instance => (instance != null) ? instance : instance = new DefaultUsageSearchScope();

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultUsageSearchScope"/> class.
        /// </summary>
        private DefaultUsageSearchScope()
        {
        }

        /// <summary>
        /// The instance is created on the first read of Instance and reused afterwards. The private
        /// constructor keeps it the only instance created through this class.
        /// </summary>
        private static DefaultUsageSearchScope instance;
    }
}
