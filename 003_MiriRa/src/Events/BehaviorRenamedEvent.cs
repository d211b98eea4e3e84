/*
 * Composite event type whose payload is BehaviorRenamedEventData; all its members come from the
 * base.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BehaviorRenamedEvent : CompositeEventBase<BehaviorRenamedEvent, BehaviorRenamedEventData>
    {
    }
}
