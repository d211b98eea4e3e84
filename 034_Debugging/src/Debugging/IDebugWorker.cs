using System;

namespace Debugging
{
    /// <summary>
    /// The debug hooks a generated app calls through DebugWorker.Current.
    /// </summary>
    public interface IDebugWorker : IDisposable
    {
        bool ClientAttached { get; }
        void BeginDebugScope(string sessionId);
        void EndDebugScope(string sessionId);
        void BeginProcess();
        void EndProcess();
        void BeginInstruction(string processId, string instructionId);
        void SetVariableValue(string variableName, object value);
        void BeginBlockScope();
        void EndBlockScope();
    }
}
