namespace Renravel.Common.Extension
{
    using Exception = System.Exception;
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;

    public static class DispatcherExtensions
    {
        #region Private Data Members

        /// <summary>
        /// Holds each Delay timer from creation until its first tick.
        /// </summary>
        private static readonly HashSet<DispatcherTimer> activeTimers = new HashSet<DispatcherTimer>();

        #endregion

        #region Public Methods

        public static void Delay(this Dispatcher dispatcher, int delayMilliseconds, Action action)
        {
            try
            {
                // This constructor starts the timer at once, so the action is scheduled without
                // any further call.
                activeTimers.Add(new DispatcherTimer(
                                                   TimeSpan.FromMilliseconds(delayMilliseconds),
                                                   DispatcherPriority.Normal,
                                                   (sender, eventArgs) =>
                                                   {
                                                       var timer = (DispatcherTimer)sender;
                                                       // Stopping before the action makes the timer fire
                                                       // only once, even if the action throws.
                                                       timer.Stop();
                                                       activeTimers.Remove(timer);
                                                       action();
                                                   },
                                                   dispatcher));
            }
            catch (Exception s)
            {
                s.LogException("creating dispatcher timer");
                // The bare throw rethrows the original exception with its stack trace after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// Queues the action on the UI thread and returns immediately
        /// </summary>
        /// <param name="dispatcher">The dispatcher that the action will be queued on</param>
        /// <param name="priority">The priority of the execution order</param>
        /// <param name="action">The action</param>
        public static void QueueAction(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            try
            {
                // Only a failure to queue is caught here. An exception from the action itself
                // surfaces later on the dispatcher thread.
                dispatcher.BeginInvoke(action, priority);
            }
            catch (Exception o)
            {
                o.LogException("queuing a dispatcher action");
                throw;
            }
        }

        /// <summary>
        /// Queues the action on the UI thread and returns immediately
        /// </summary>
        /// <param name="dispatcher">The dispatcher that the action will be queued on</param>
        /// <param name="action">The action</param>
        public static void QueueAction(this Dispatcher dispatcher, Action action)
        {
            try
            {
                dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
            }
            catch (Exception o)
            {
                o.LogException("queuing a dispatcher action");
                throw;
            }
        }

        /// <summary>
        /// Executes the code behind the action on the UI thread and waits until it has completed
        /// </summary>
        /// <param name="dispatcher">The dispatcher that the action will be queued on</param>
        /// <param name="action">The action</param>
        public static void ExecAction(this Dispatcher dispatcher, Action action)
        {
            try
            {
                dispatcher.ExecAction(DispatcherPriority.Normal, action);
            }
            catch (Exception o)
            {
                o.LogException("executing a dispatcher action");
                throw;
            }
        }

        /// <summary>
        /// Executes the code behind the action on the UI thread and waits until it has completed
        /// </summary>
        /// <param name="dispatcher">The dispatcher that the action will be queued on</param>
        /// <param name="priority">The priority of the execution order</param>
        /// <param name="action">The action</param>
        public static void ExecAction(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            try
            {
                // Blocks until the action has run. Exceptions from the action reach this catch and
                // are rethrown to the caller.
                dispatcher.Invoke(action, priority);
            }
            catch (Exception o)
            {
                o.LogException("executing a dispatcher action");
                throw;
            }
        }

        /// <summary>
        /// Unlike Delay, this timer repeats every interval until disabled. It ticks at Background
        /// priority, after normal-priority work, and stopping it is left to whoever keeps the
        /// returned timer.
        /// </summary>
        public static DispatcherTimer CreateTimer(this Dispatcher dispatcher, int delayMilliseconds, Action action, bool enabled = true)
        {
            try
            {
                // IsEnabled is set after construction, so passing false stops the already-started
                // timer.
                return new DispatcherTimer(
                                           TimeSpan.FromMilliseconds(delayMilliseconds),
                                           DispatcherPriority.Background,
                                           (sender, eventArgs) => action(),
                                           dispatcher) { IsEnabled = enabled };
            }
            catch (Exception bk)
            {
                bk.LogException("creating dispatcher timer");
                throw;
            }
        }

        #endregion
    }
}
