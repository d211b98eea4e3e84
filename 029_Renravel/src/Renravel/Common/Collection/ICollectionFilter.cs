namespace Renravel.Common.Collection
{
    /// <summary>
    /// Interface for primitive collection filtering.
    /// </summary>
    /// <typeparam name="TItem">The type of the item to test.</typeparam>
    public interface ICollectionFilter<in TItem>
    {
        /// <summary>
        /// Determines whether the specified item can be included.
        /// </summary>
        /// <param name="item">The item to test.</param>
        /// <returns>
        /// true if the item can be included; otherwise false.
        /// </returns>
        bool CanInclude(TItem item);
    }
}
