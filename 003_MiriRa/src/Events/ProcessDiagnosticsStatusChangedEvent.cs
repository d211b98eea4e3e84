/*
 * Pairs this event with its status-change payload type, adding no members.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class ProcessDiagnosticsStatusChangedEvent : CompositeEventBase<ProcessDiagnosticsStatusChangedEvent, ProcessDiagnosticsStatusChangedEventData>
    {
    }
}
