/*
 * Pairs a composite event with an empty data class, so publishing it signals occurrence alone.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class DebuggerBreakpointResetEvent : CompositeEventBase<DebuggerBreakpointResetEvent, DebuggerBreakpointResetEventData>
    {
    }

    public class DebuggerBreakpointResetEventData : EventDataBase
    {
    }
}
