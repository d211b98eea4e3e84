/*
 * Carries a process Identifier, a DiagnosticMode and a ProcessDiagnosticsStatusChange, all set
 * once by the constructor. Their setters are private and no other code here assigns them, so they
 * keep their constructor values.
 */
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
    public class ProcessDiagnosticsStatusChangedEventData : EventDataBase
    {
        public Identifier ProcessId { get; private set; }

        public DiagnosticMode DiagnosticMode { get; private set; }

        public ProcessDiagnosticsStatusChange StatusChange { get; private set; }

        public ProcessDiagnosticsStatusChangedEventData(Identifier processId, DiagnosticMode diagnosticMode, ProcessDiagnosticsStatusChange statusChange)
        {
            ProcessId = processId;
            DiagnosticMode = diagnosticMode;
            StatusChange = statusChange;
        }
    }
}
