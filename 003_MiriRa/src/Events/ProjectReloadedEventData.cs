/*
 * Carries only a settable ProjectId; senders assign it after construction.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
    public class ProjectReloadedEventData : EventDataBase
    {
        public Identifier ProjectId { get; set; }
    }
}
