/*
 * Defines the event that signals a background task is beginning. Its generic base pairs it with a
 * payload that carries the task's name and priority.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BackgroundTaskBeginEvent : CompositeEventBase<BackgroundTaskBeginEvent, BackgroundTaskBeginEventData>
    {
    }

    public class BackgroundTaskBeginEventData : EventDataBase
    {
        /// <summary>
        /// Only the constructor assigns this field, so the priority stays fixed. TaskName can still
        /// be reassigned afterwards.
        /// </summary>
        private readonly BackgroundTaskPriority _priority;

        /// <summary>
        /// Gets the task name.
        /// </summary>
        public string TaskName { get; set; }

        public BackgroundTaskPriority Priority
        {
            get { return _priority; }
        }

        public BackgroundTaskBeginEventData(string taskName, BackgroundTaskPriority priority)
        {
            TaskName = taskName;
            _priority = priority;
        }
    }
}
