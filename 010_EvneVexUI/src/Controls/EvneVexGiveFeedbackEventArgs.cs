using System;
using System.Windows;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Provides feedback source data for the <see langword="this" />.<see cref="UIElement.GiveFeedback">GiveFeedback</see> event.
    /// </summary>
    public class EvneVexGiveFeedbackEventArgs : EventArgs
    {

        /// <summary>
        /// Gets the <see cref="DragDropEffects">allowed effect</see> of the drag-and-drop operation.
        /// </summary>
        public EvneVexDragDropEffects Effects
        {
            // The setter is internal, so only this assembly fills in the effects; handlers read
            // them and set UseDefaultCursors and Handled.
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether Windows Presentation Foundation (WPF)
        /// should provide standard visual feedback during a drag-and-drop operation.
        /// </summary>
        /// <value>
        /// <see langword="true" /> to instruct WPF to provide standard visual feedback; <see langword="false" />
        /// to indicate that feedback will be provided in another way. The default value
        /// is <see langword="false" />.
        /// </value>
        public bool UseDefaultCursors
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the event handler has handled the event.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the event handler handled the event; otherwise
        /// <see langword="false" />. The default value is <see langword="false" />.
        /// </value>
        public bool Handled
        {
            get;
            set;
        }
    }
}
