using System;
using System.Windows;
using System.Windows.Input;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Provides feedback source data to the <see langword="this" />.<see cref="UIElement.QueryContinueDrag">QueryContinueDrag</see> event.
    /// </summary>
    public class EvneVexQueryContinueDragEventArgs
    {
        /// <summary>
        /// Gets a value that indicates whether the escape key was pressed during the
        /// drag-and-drop operation.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the escape key was pressed during the drag-and-drop
        /// operation; otherwise, <see langword="false" />.
        /// </value>
        public bool EscapedPressed
        {
            // The setter is internal, so only this assembly fills in keyboard and escape state;
            // handlers set Action and Handled.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the state of the keyboard modifier keys and mouse buttons during the
        /// drag-and-drop operation.
        /// </summary>
        /// <value>
        /// A value that contains the state of the keyboard modifier keys and mouse buttons.
        /// </value>
        public EvneVexDragDropKeyStates KeyStates
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets an <see cref="DragAction"/> value that specifies the outcome of the
        /// drag-and-drop operation.
        /// </summary>
        /// <value>
        /// A value that specifies the outcome of the drag-and-drop operation; one
        /// of the <see cref="DragAction" /> values.
        /// </value>
        public DragAction Action
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the event handler has handled the event.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the event handler has handled the event; otherwise, <see langword="false" />.
        /// </value>
        public bool Handled
        {
            get;
            set;
        }
    }
}
