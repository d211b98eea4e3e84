/*
 * Pairs a composite event with an empty data class; subscribers receive no payload.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class DebuggerStatusChangedEvent : CompositeEventBase<DebuggerStatusChangedEvent, DebuggerStatusChangedEventData>
    {
    }

    public class DebuggerStatusChangedEventData : EventDataBase
    {
    }
}
