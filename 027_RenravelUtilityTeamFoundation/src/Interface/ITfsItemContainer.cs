using System.Collections.Generic;

namespace Renravel.Utility.TeamFoundation.Interface
{
    /// <summary>
    /// Represents the methods and properties that are required for a container with child items.
    /// </summary>
    public interface ITfsItemContainer
    {
        /// <summary>
        /// The children of this container, exposed as a sequence that callers can only read.
        /// </summary>
        IEnumerable<TfsItem> Children { get; }
    }
}
