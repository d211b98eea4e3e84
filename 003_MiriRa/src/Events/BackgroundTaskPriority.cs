#region

using System.ComponentModel;

#endregion

namespace MiriRa.Events
{
    /// <summary>
    ///     Due to the single thread for background processing, some tasks should take precedence while other tasks can wait
    ///     until a critical section is complete. Usually these are picked up when a background task is complete.
    /// </summary>
    public enum BackgroundTaskPriority
    {
        /// <summary>
        /// Normal is 0, so an unset priority is treated as normal.
        /// </summary>
        [Description("Normal")] Normal = 0,
        /// <summary>
        /// Critical tasks are taken before normal ones waiting in the background queue.
        /// </summary>
        [Description("Critical")] Critical = 1
    }
}
