/*
 * Defines the event that marks the end of a background task. Its payload carries only the task
 * name, which remains settable after construction.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BackgroundTaskEndEvent : CompositeEventBase<BackgroundTaskEndEvent, BackgroundTaskEndEventData>
    {
    }

    public class BackgroundTaskEndEventData : EventDataBase
    {
        /// <summary>
        /// Gets the task name.
        /// </summary>
        public string TaskName { get; set; }

        public BackgroundTaskEndEventData(string taskName)
        {
            TaskName = taskName;
        }
    }
}
