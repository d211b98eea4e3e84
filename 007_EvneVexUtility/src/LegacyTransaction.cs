using System;
using System.Collections.ObjectModel;

namespace EvneVex.Utility
{
    /// <summary>
    /// A transaction-like class that runs the registered undo operations when it is disposed.
    /// </summary>
    public sealed class LegacyTransaction : IDisposable
    {
        /// <summary>
        /// Create a new transaction.
        /// </summary>
        public LegacyTransaction()
        {
            // Operations starts empty. Callers add undo actions and must remove them or clear the
            // collection to keep their changes.
            this.Operations = new Collection<Action>();
        }

        /// <summary>
        /// Collection of operations to undo when this object is disposed.  You must manually add Actions to
        /// this collection to be able to undo them.
        /// This can be used to rollback things that don't explicitly or transactionally support rollback.
        /// </summary>
        public Collection<Action> Operations { get; private set; }

        /// <summary>
        /// When this object is disposed, all current Operations will be undone.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs in the order added, not reversed, each time Dispose is called. There is no
                // commit. An operation that throws stops the remaining ones, and the exception
                // propagates out of Dispose.
                foreach (Action operation in this.Operations)
                {
                    operation();
                }
            }
        }
    }
}
