#region

using System;

#endregion

namespace MiriRa.Debugging.Interface
{
    /// <summary>
    /// A service interface that controls a debugging session.
    /// </summary>
    public interface IDebuggerControlService
    {
        /// <summary>
        /// Gets a value indicating whether the Active Processing Console is attached to the server debug process.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the Active Processing Console is attached to a server debug process; otherwise, <c>false</c>.
        /// </value>
        bool IsDebuggerAttached { get; }
        
        /// <summary>
        /// Gets a value indicating whether this debugger is paused at a breakpoint in process execution.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this debugger is paused for breakpoint information; otherwise, <c>false</c>.
        /// </value>
        bool IsExecutionPaused { get; }

        /// <summary>
        /// Gets the current debug session.
        /// </summary>
        IDebugSession Session { get; }

        /// <summary>
        /// A project checksum compared with ServerRuntimeChecksum.
        /// </summary>
        string CalculateProjectChecksum();

        /// <summary>
        /// Ends the session on the given port.
        /// </summary>
        void EndCurrentSession(int debugPort);

        /// <summary>
        /// Returns the registered handler, which is later passed to UnregisterChangeHandler.
        /// </summary>
        Action<IDebuggerControlService> RegisterChangeHandler(Action<IDebuggerControlService> handler);

        /// <summary>
        /// Ends all debug sessions.
        /// </summary>
        void ShutdownDebugSessions();

        /// <summary>
        /// Starts a session on the given debug port.
        /// </summary>
        void StartNewSession(int debugPort);

        void UnregisterChangeHandler(Action<IDebuggerControlService> handler);
    }
}
