/*
 * Pairs a composite event with an empty data class that carries no values.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class ProjectLoadBeginEvent : CompositeEventBase<ProjectLoadBeginEvent, ProjectLoadBeginEventData>
    {
    }

    public class ProjectLoadBeginEventData : EventDataBase
    {
    }
}
