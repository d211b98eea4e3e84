using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulates node related event arguments.
    /// </summary>
    public class TreeNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiate a new instance with the specified parameter.
        /// </summary>
        /// <param name="node">The node that caused the event.</param>
        public TreeNodeEventArgs(ITreeNodeViewModel node)
        {
            // The node may be null; it is not checked here.
            this.Node = node;
        }


        /// <summary>
        /// Gets the node that caused the event dispatch.
        /// </summary>
        public ITreeNodeViewModel Node { get; }
    }
}
