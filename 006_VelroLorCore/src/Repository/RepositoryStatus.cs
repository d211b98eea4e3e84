namespace VelroLor.Core.Repository
{
    using global::System.Collections.Generic;
    using global::System.Threading;
    using global::System.Web;

    /// <summary>
    ///     Indications of whether queries are currently allowed are disallowed.
    /// </summary>
    public static class RepositoryStatus
    {
        #region Constants and Fields

        /// <summary>
        ///     Ensures query calls (read only calls) may not be made while the database is being marked as context free.
        /// </summary>
        private static int readOnlyValue; // Default is off

        /// <summary>
        ///     All of the questions asked regarding whether a context is able to query.
        /// </summary>
        private static readonly Dictionary<string, bool> QueryingAllowed = new Dictionary<string, bool>();

        /// <summary>
        ///     All of the questions asked regarding whether a context is engaged in a change audit.
        /// </summary>
        private static readonly Dictionary<string, bool> PerformingChangeAudit = new Dictionary<string, bool>();
        #endregion

        #region Public Properties

        /// <summary>
        ///     Represents a HTTP-specific session ID or THREAD number based overriden value that would compel a False
        ///     if the override is set for the current context.
        /// </summary>
        public static bool QueriesAllowed
        {
            get
            {
                // A context with no entry is allowed to query. Only an explicit false blocks
                // queries.
                lock (QueryingAllowed)
                {
                    return QueryingAllowed.ContainsKey(GetContextKey()) == false || QueryingAllowed[GetContextKey()];
                }
            }

            set
            {
                // Both branches perform the same indexer write, which adds the key or overwrites
                // it. The shared Dictionary is written under its own lock here.
                lock (QueryingAllowed)
                {
                    if (QueryingAllowed.ContainsKey(GetContextKey()))
                    {
                        QueryingAllowed[GetContextKey()] = value;
                    }
                    else
                    {
                        QueryingAllowed[GetContextKey()] = value;
                    }
                }
            }
        }

        /// <summary>
        ///     Represents a HTTP-specific session ID or THREAD number based overriden value that would compel a True
        ///     if the override is set for the current context.
        /// </summary>
        public static bool ChangeAuditInProgress
        {
            get
            {
                // A context with no entry is not treated as being in a change audit.
                lock (PerformingChangeAudit)
                {
                    return PerformingChangeAudit.ContainsKey(GetContextKey()) && PerformingChangeAudit[GetContextKey()];
                }
            }

            set
            {
                lock (PerformingChangeAudit)
                {
                    if (PerformingChangeAudit.ContainsKey(GetContextKey()))
                    {
                        PerformingChangeAudit[GetContextKey()] = value;
                    }
                    else
                    {
                        PerformingChangeAudit[GetContextKey()] = value;
                    }
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Sets the  to the queries values to true.
        /// </summary>
        public static void SetToQueriesAllowed()
        {
            // Unlike SetToQueriesNotAllowed, these writes are not wrapped in an outer QueryingAllowed
            // lock.
            QueriesAllowed = true;
            ChangeAuditInProgress = false;
        }

        /// <summary>
        ///     Sets the  to the not allow queries values to true.
        /// </summary>
        public static void SetToQueriesNotAllowed()
        {
            lock (QueryingAllowed)
            {
                // The lock is on QueryingAllowed, but PerformingChangeAudit is written inside it
                // as well.
                QueriesAllowed = false;
                ChangeAuditInProgress = false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Returns the Session ID for the current context or the Thread Nbr if outside of a Session.
        /// </summary>
        /// <returns>
        ///     Either the Session Id or the current Thread Nbr.
        /// </returns>
        private static string GetContextKey()
        {
            string sessionId;
            // This uses the same key rule as EFDbContextManager.GetContextKey, so both map a
            // context to the same key.
            if (HttpContext.Current == null || HttpContext.Current.Session == null)
            {
                sessionId = Thread.CurrentThread.ManagedThreadId.ToString();
            }
            else
            {
                sessionId = HttpContext.Current.Session.SessionID;
            }

            return sessionId;
        }

        /// <summary>
        ///     Gets Whether the application is in an active web context.
        /// </summary>
        /// <returns>
        ///     Verification that the current context is an HTTP Context.
        /// </returns>
        private static bool IsInWebContext()
        {
            return HttpContext.Current != null && HttpContext.Current.Session != null;
        }
        #endregion
    }
}
