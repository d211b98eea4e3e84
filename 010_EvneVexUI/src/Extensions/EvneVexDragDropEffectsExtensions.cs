using System.Windows;

using EvneVex.UI.Controls;

namespace EvneVex.UI.Extensions
{
    /// <summary>
    /// Extensions to the <see cref="DragDropEffects"/> enumeration.
    /// </summary>
    public static class EvneVexDragDropEffectsExtensions
    {
        /// <summary>
        /// Checks if the current effects allows to drop, i.e. the 'Copy', 'Link', or 'Move' are set.
        /// </summary>
        /// <param name="effects">Drag-and-drop effects to test.</param>
        /// <returns>Returns true if the current effects has a drop capability, returns false otherwise.</returns>
        public static bool CanDrop(this EvneVexDragDropEffects effects)
            => effects != EvneVexDragDropEffects.None;

        /// <summary>
        /// Checks if the current effects allows to copy, i.e. the 'Copy' is set.
        /// </summary>
        /// <param name="effects">Drag-and-drop effects to test.</param>
        /// <returns>Returns true if the current effects has a copy capability, returns false otherwise.</returns>
        public static bool CanCopy(this EvneVexDragDropEffects effects)
            => effects.HasFlag(EvneVexDragDropEffects.Copy);

        /// <summary>
        /// Checks if the current effects allows to move, i.e. the 'Move' is set.
        /// </summary>
        /// <param name="effects">Drag-and-drop effects to test.</param>
        /// <returns>Returns true if the current effects has a move capability, returns false otherwise.</returns>
        public static bool CanMove(this EvneVexDragDropEffects effects)
            => effects.HasFlag(EvneVexDragDropEffects.Move);

        /// <summary>
        /// Checks if the current effects allows to link, i.e. the 'Link' is set.
        /// </summary>
        /// <param name="effects">Drag-and-drop effects to test.</param>
        /// <returns>Returns true if the current effects has a link capability, returns false otherwise.</returns>
        public static bool CanLink(this EvneVexDragDropEffects effects)
            => effects.HasFlag(EvneVexDragDropEffects.Link);
    }
}
