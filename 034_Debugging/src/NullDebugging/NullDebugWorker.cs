/*
 * Implements IDebugWorker with empty members, so every debug event is ignored. ClientAttached
 * stays false because nothing in the class ever sets it.
 */
using Debugging;

namespace NullDebugging
{
    internal class NullDebugWorker : IDebugWorker
    {
        public bool ClientAttached { get; private set; }
        public void Dispose() { }
        public void BeginBlockScope() { }
        public void BeginDebugScope(string sessionId) { }
        public void BeginInstruction(string processId, string instructionId) { }
        public void BeginProcess() { }
        public void EndBlockScope() { }
        public void EndDebugScope(string sessionId) { }
        public void EndProcess() { }
        public void SetVariableValue(string variableName, object value) { }
    }
}
