#region Using

using System.Runtime.CompilerServices;

#endregion

namespace System.Threading
{
    /// <summary>
    /// Extensions classes for System.Threading locking types.
    /// </summary>
    public static class LockExtensions
    {
        /// <summary>
        /// Reads the indicated lock and invokes the given action under a read-only lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LockedRead(this ReaderWriterLockSlim currentLock, Action lockedAction)
        {
            // The lock is entered before the try, so a failed EnterReadLock never reaches
            // ExitReadLock on a lock this thread does not hold.
            currentLock.EnterReadLock();
            try
            {
                // Other readers may run at the same time, so the action must not change shared
                // state. Under the default NoRecursion policy, calling LockedWrite from inside it
                // throws LockRecursionException.
                lockedAction();
            }
            finally
            {
                currentLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads the indicated lock and invokes the given action under a read-write lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LockedWrite(this ReaderWriterLockSlim currentLock, Action lockedAction)
        {
            // This waits until every reader and writer has left, then blocks all others until the
            // action ends.
            currentLock.EnterWriteLock();
            try
            {
                lockedAction();
            }
            finally
            {
                currentLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reads the indicated lock and invokes the given action under a read-only lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult LockedRead<TResult>(this ReaderWriterLockSlim currentLock, Func<TResult> lockedAction)
        {
            currentLock.EnterReadLock();
            try
            {
                // The value is computed under the lock but used by the caller after the lock is
                // released.
                return lockedAction();
            }
            finally
            {
                currentLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads the indicated lock and invokes the given action under a read-write lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult LockedWrite<TResult>(this ReaderWriterLockSlim currentLock, Func<TResult> lockedAction)
        {
            currentLock.EnterWriteLock();
            try
            {
                // If the result is a reference to guarded state, it escapes the lock once this
                // returns.
                return lockedAction();
            }
            finally
            {
                currentLock.ExitWriteLock();
            }
        }
    }
}
