/*
 * Runs a caller's action and turns its failures into either an error event on the provider's
 * server or a TfsException. Both overloads silently swallow an OperationCanceledException. Any
 * other exception is reported through RaiseTfsError when a provider and its server exist, and
 * otherwise thrown wrapped with "Error " before the message.
 */
using Renravel.Utility.TeamFoundation.Events;
using Renravel.Utility.TeamFoundation.Exceptions;
using Renravel.Utility.TeamFoundation.Interface;
using System;

namespace Renravel.Utility.TeamFoundation.Utility
{
    public static class TfsUtil
    {
        /// <summary>
        /// Provides a consistent way to handle TFS exceptions by reporting them to the server's error handler.
        /// </summary>
        /// <param name="actionToExecute"></param>
        /// <param name="message"></param>
        public static void Try(Action actionToExecute, string message, ITfsServerProvider tfsServerProvider)
        {
            try
            {
                actionToExecute();
            }
            catch (OperationCanceledException)
            {
                // Intentionally swallow
            }
            catch (Exception ex)
            {
                if (tfsServerProvider != null && tfsServerProvider.Server != null)
                {
                    // The text reads "Error {message}. {ex.Message}", e.g. "Error getting items.
                    // timeout". After the event is raised, execution continues normally.
                    tfsServerProvider.Server.RaiseTfsError(new TfsErrorEventArgs(ex, string.Format("Error {0}. {1}", message, ex.Message)));
                }
                else
                {
                    throw new TfsException("Error " + message, ex);
                }
            }
        }

        public static TResult Try<TResult>(Func<TResult> actionToExecute, string message, ITfsServerProvider tfsServerProvider)
        {
            // Stays default after a cancellation or a reported error, so callers cannot tell those
            // outcomes from an action that really returned null or zero.
            TResult result = default(TResult);
            try
            {
                result = actionToExecute();
            }
            catch (OperationCanceledException)
            {
                // Intentionally swallow
            }
            catch (Exception ex)
            {
                if (tfsServerProvider != null && tfsServerProvider.Server != null)
                {
                    tfsServerProvider.Server.RaiseTfsError(new TfsErrorEventArgs(ex, string.Format("Error {0}. {1}", message, ex.Message)));
                }
                else
                {
                    throw new TfsException("Error " + message, ex);
                }
            }

            return result;
        }
    }
}
