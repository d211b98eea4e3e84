/*
 * Pairs a composite event with an empty data class, so the event carries no values.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class DebuggerChecksumMismatchEvent : CompositeEventBase<DebuggerChecksumMismatchEvent, DebuggerChecksumMismatchEventData>
    {
    }

    public class DebuggerChecksumMismatchEventData : EventDataBase
    {
    }
}
