/*
 * Pairs a self-typed composite event with a data class holding the Breakpoint involved; the
 * private setter fixes that breakpoint once the constructor has run.
 */
using Renravel.Common.Events;
using MiriRa.Debugging;

namespace MiriRa.Events
{
    public class DebuggerBreakpointHitEvent : CompositeEventBase<DebuggerBreakpointHitEvent, DebuggerBreakpointHitEventData>
    {
    }

    public class DebuggerBreakpointHitEventData : EventDataBase
    {
        public Breakpoint Breakpoint { get; private set; } 

        public DebuggerBreakpointHitEventData(Breakpoint breakpoint)
        {
            Breakpoint = breakpoint;
        }
    }
}
