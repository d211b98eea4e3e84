using System.Windows;

namespace Renravel.UI.Common.Utility
{
    /// <summary>
    /// Abstract interface for finding a proper DataTemplate for a given item.
    /// </summary>
    public interface IDataTemplateMatcher
    {
        /// <summary>
        /// Matched DataTemplate for the given item.
        /// </summary>
        DataTemplate Template { get; }

        /// <summary>
        /// Determines whether the item matches the specified resource key.
        /// </summary>
        /// <param name="item">Item to match for a DataTemplate.</param>
        /// <returns>True if item matches resource key and false otherwise.</returns>
        bool Matches(object item);
    }
}
