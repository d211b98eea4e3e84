using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulates args for the text changed event.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <param name="oldText">The text prior to the change.</param>
        /// <param name="newText">The text after the change.</param>
        public TextChangedEventArgs(string oldText, string newText)
        {
            // Either value may be null.
            OldText = oldText;
            NewText = newText;
        }

        /// <summary>
        /// Gets the text associated with this instance prior to the change.  This value may be null.
        /// </summary>
        public string OldText { get; }

        /// <summary>
        /// Gets the text associated with this instance after the change.  This value may be null.
        /// </summary>
        public string NewText { get; }
    }
}
