namespace VelroLor.Core.Repository
{
    using global::System;
    using global::System.Data.Entity;
    using global::System.Threading;
    using global::System.Web;

    /// <summary>
    ///     This context manager class abstracts the retrieval of <see cref="DbContext" /> derivations.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Note that this type relies on either the current user dimension or the current thread 
    ///         identifier to construct a key to identify the singleton instance of a <see cref="DbContext" />.
    ///     </para>
    /// </remarks>
    public abstract class EFDbContextManager
    {
        #region Constants and Fields

        /// <summary>
        ///     This field stores a locking flag when acquiring singletons.
        /// </summary>
        protected static int IsLockAcquired;

        /// <summary>
        /// The thread
        /// </summary>
        [ThreadStatic]
        private static string threadBasedSessionKey;
        #endregion

        #region Methods

        /// <summary>
        ///     Returns a string key entry used to store an instance of <see cref="DbContext" /> in either
        ///     thread local storage or the current HTTP context.
        /// </summary>
        /// <returns>
        ///     A key used to identify either a current thread or HTTP Session.K
        /// </returns>
        protected static string GetContextKey()
        {
            if (IsInWebContext())
            {
                // Every request in the same ASP.NET session shares one key, and therefore one
                // context.
                return HttpContext.Current.Session.SessionID;
            }

            // Outside a session, managed thread ids can be reused once a thread ends, so a later
            // thread may get the same key.
            return Thread.CurrentThread.ManagedThreadId.ToString();
        }

        /// <summary>
        ///     Returns whether the current context is within a web context.
        /// </summary>
        /// <returns>
        ///     True when thread is within web context.
        /// </returns>
        protected static bool IsInWebContext()
        {
            // Session is null in handlers that do not use session state. Those requests fall back
            // to the thread key.
            return HttpContext.Current != null && HttpContext.Current.Session != null;
        }

        #endregion

        /// <summary>
        ///     Acquire a lock flag that blocks until ready.
        /// </summary>
        protected static void AcquireLock()
        {
            // This spins until the flag moves from 0 to 1, without yielding, so a holder that
            // never releases leaves waiters spinning.
            while (Interlocked.CompareExchange(ref IsLockAcquired, 1, 0) == 1)
            {
                // Lock is unavailable
            }
        }

        /// <summary>
        ///     Release the lock flag hold.
        /// </summary>
        protected static void ReleaseLock()
        {
            // This must only be called by the holder. A call without a matching acquire moves the
            // flag to -1, and the CompareExchange from 0 then never succeeds again.
            Interlocked.Decrement(ref IsLockAcquired);
        }
    }
}
