/*
 * Composite event type carrying BehaviorDeletedEventData; the class body adds nothing to its base.
 */
using MiriRa.Process;
using MiriRa.View;
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BehaviorDeletedEvent : CompositeEventBase<BehaviorDeletedEvent, BehaviorDeletedEventData>
    {
    }
}
