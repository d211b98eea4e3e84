using System;

namespace Renravel.Utility.TeamFoundation.Events
{
    /// <summary>
    /// Represents event arguments for an get item event.
    /// </summary>
    public class TfsGetItemEventArgs : EventArgs
    {
        private string localItem;

        private string serverItem;

        /// <summary>
        /// Gets the local item.
        /// </summary>
        public string LocalItem
        {
            get { return this.localItem; }
            private set { this.localItem = value; }
        }

        /// <summary>
        /// Gets the server item.
        /// </summary>
        public string ServerItem
        {
            get { return this.serverItem; }
            private set { this.serverItem = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsGetItemEventArgs"/> class.
        /// </summary>
        /// <param name="localItem">The local item.</param>
        /// <param name="serverItem">The server item.</param>
        public TfsGetItemEventArgs(string localItem, string serverItem)
        {
            this.LocalItem = localItem;
            this.ServerItem = serverItem;
        }

        /// <summary>
        /// Gives a readable form for logs, with both paths in one line.
        /// </summary>
        public override string ToString()
        {
            return string.Format("LocalItem: {0}, ServerItem: {1}", this.LocalItem, this.ServerItem);
        }
    }
}
