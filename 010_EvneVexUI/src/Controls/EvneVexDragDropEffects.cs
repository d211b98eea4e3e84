using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Specifies the drag-and-drop operations that are allowed by the source of a drag event.
    /// </summary>
    [Flags]
    public enum EvneVexDragDropEffects
    {
        /// <summary>
        /// Drop is not allowed.
        /// </summary>
        None = 0,

        /// <summary>
        /// The data will be copied to the target.
        /// </summary>
        Copy = 1,

        /// <summary>
        /// The data will be moved to the target.
        /// </summary>
        Move = 2,

        /// <summary>
        /// The data will be linked to the target.
        /// </summary>
        Link = 4,

        /// <summary>
        /// Scroll operation.
        /// </summary>
        Scroll = 8,

        /// <summary>
        /// All operations are allowed.
        /// </summary>
        All = Copy | Move | Link | Scroll
    }
}
