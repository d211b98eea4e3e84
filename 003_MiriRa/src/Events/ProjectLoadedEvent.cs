/*
 * Pairs the project-loaded event with its ProjectLoadedEventData payload, adding no members.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class ProjectLoadedEvent : CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>
    {
    }
}
