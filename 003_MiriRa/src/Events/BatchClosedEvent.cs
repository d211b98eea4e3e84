/*
 * Declares a composite event carrying BatchClosedEventData; all behavior comes from the base.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BatchClosedEvent : CompositeEventBase<BatchClosedEvent, BatchClosedEventData>
    {
    }
}
