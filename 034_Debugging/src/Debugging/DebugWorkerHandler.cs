/*
 * Base for objects that receive debug-session events on behalf of a DebugServer and a runtime
 * checksum. Every event hook is a virtual no-op, so a subclass overrides only the events it cares
 * about, while attach and detach handling must be supplied. DetachedDebugWorkerHandler supplies
 * empty attach and detach handling and keeps every hook empty, so it reacts to nothing.
 */
using System;

// ReSharper disable CheckNamespace
namespace Debugging
{
    public abstract class DebugWorkerHandler : IDisposable
    {
        public abstract void Dispose();

        internal abstract void HandleAttach(AttachCommand attachCommand);
        internal abstract void HandleDetach();

        protected string RuntimeChecksum { get; private set; }
        /// <summary>
        /// The setter is protected so that subclasses can drop the server, as the detached
        /// handler's Dispose does.
        /// </summary>
        protected DebugServer Server { get; set; }

        protected DebugWorkerHandler(DebugServer server, string runtimeChecksum)
        {
            Server = server;
            RuntimeChecksum = runtimeChecksum;
        }

        public virtual void BeginDebugScope(string sessionId) { }
        public virtual void EndDebugScope(string sessionId) { }

        public virtual void BeginProcess() { }
        public virtual void EndProcess() { }

        public virtual void BeginInstruction(string processId, string instructionId) { }

        public virtual void SetVariableValue(string variableName, object value) { }

        public virtual void BeginBlockScope() { }
        public virtual void EndBlockScope() { }
    }

    public class DetachedDebugWorkerHandler : DebugWorkerHandler
    {
        public DetachedDebugWorkerHandler(DebugServer debugServer, string runtimeChecksum) : base(debugServer, runtimeChecksum) { }
        /// <summary>
        /// After Dispose the Server property is null, so any later code in this handler that uses
        /// Server would find no server.
        /// </summary>
        public override void Dispose() { Server = null; }

        internal override void HandleAttach(AttachCommand attachCommand) { }
        internal override void HandleDetach() { }
    }
}
