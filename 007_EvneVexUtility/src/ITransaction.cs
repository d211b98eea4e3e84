/*
 * Disposable transaction contract: commit or abort, then query either state.
 */
using System;

namespace EvneVex.Utility
{
    public interface ITransaction : IDisposable
    {
        bool Aborted { get; }

        bool Committed { get; }

        void Abort();

        void Commit();
    }
}
