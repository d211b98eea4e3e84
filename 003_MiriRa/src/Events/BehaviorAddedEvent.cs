/*
 * Composite event type carrying BehaviorAddedEventData; its body adds nothing beyond the base.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BehaviorAddedEvent : CompositeEventBase<BehaviorAddedEvent, BehaviorAddedEventData>
    {
    }
}
