/*
 * Pairs this event with ProjectReloadedEventData as its payload, adding no members.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class ProjectReloadedEvent : CompositeEventBase<ProjectReloadedEvent, ProjectReloadedEventData>
    {
    }
}
