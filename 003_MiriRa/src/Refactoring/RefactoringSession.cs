using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using System;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// A refactoring session.
    /// </summary>
    public abstract class RefactoringSession
    {
        /// <summary>
        /// Gets a value indicating whether a refactoring session is active.
        /// </summary>
        public static bool IsActive => currentSession != null;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefactoringSession"/> class.
        /// </summary>
        protected RefactoringSession()
        {
            try
            {
                // The static slot holds at most one session, and the constructor claims it for the
                // new instance.
                Guard.State(currentSession != null, "Cannot create a new session; another session is active.");
                currentSession = this;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a refactoring session");
                throw;
            }
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        /// <param name="batchChangeId">The batch change identifier to use.</param>
        public void CloseSession(Identifier batchChangeId)
        {
            try
            {
                Guard.State(currentSession != this, "Cannot close refactoring session; it is not the current session.");
                PerformCloseSession(batchChangeId);
                // The slot is cleared only after PerformCloseSession returns. If that call throws,
                // this session remains current and can still be cancelled.
                if (currentSession == this)
                {
                    currentSession = null;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown; a failed close does not clear the current
                // session.
                ExceptionLogger.LogException(ex, "closing refactoring session");
                throw;
            }
        }

        /// <summary>
        /// Cancels the session.
        /// </summary>
        public void CancelSession()
        {
            try
            {
                // Cancelling releases the slot without calling PerformCloseSession, so no batch
                // change is applied.
                Guard.State(currentSession != this, "Cannot cancel refactoring session; it is not the current session.");
                if (currentSession == this)
                {
                    currentSession = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cancelling refactoring session");
                throw;
            }
        }

        /// <summary>
        /// Performs the closing of the session.
        /// </summary>
        /// <param name="batchChangeId">The batch change identifier to use.</param>
        protected abstract void PerformCloseSession(Identifier batchChangeId);

        /// <summary>
        /// This static field is shared by every session type and backs IsActive.
        /// </summary>
        private static RefactoringSession currentSession;
    }
}
