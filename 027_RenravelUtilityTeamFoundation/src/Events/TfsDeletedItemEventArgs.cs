using System;

namespace Renravel.Utility.TeamFoundation.Events
{
    /// <summary>
    /// Represents event arguments for an delete item event.
    /// </summary>
    public class TfsDeletedItemEventArgs : EventArgs
    {
        private string localItem;

        /// <summary>
        /// Gets the local item.
        /// </summary>
        public string LocalItem
        {
            get { return this.localItem; }
            private set { this.localItem = value; }
        }   

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsDeletedItemEventArgs"/> class.
        /// </summary>
        /// <param name="localItem">The local item.</param>
        public TfsDeletedItemEventArgs(string localItem)
        {
            // The local item can only be set at construction, so handlers see a fixed value.
            this.LocalItem = localItem;
        }

        /// <summary>
        /// Gives a readable form for logs, e.g. "LocalItem: C:\ws\a.cs".
        /// </summary>
        public override string ToString()
        {
            return string.Format("LocalItem: {0}", this.LocalItem);
        }
    }
}
