/*
 * Represents one disposable debugging session with a worker, reached on a port. The session
 * attaches and detaches, sets and resets breakpoints, and steps or continues execution. It reports
 * the process and node where execution paused. Variable and member queries deliver their results
 * through callbacks rather than return values. Each query has a synchronous flag that defaults to
 * false. CommandReceived signals incoming commands.
 */
#region

using System;
using System.Collections.Generic;
using Debugging;
using MiriRa.Process;

#endregion

namespace MiriRa.Debugging.Interface
{
    public interface IDebugSession : IDisposable
    {
        event EventHandler CommandReceived;

        IProcessDefinition BreakpointProcessDefinition { get; }

        IProcessNode BreakpointProcessNode { get; }

        bool IsAttachedToWorker { get; }

        bool IsExecutionPaused { get; }

        int Port { get; }

        string ServerRuntimeChecksum { get; }

        bool AttachToDebugWorker();

        void Continue();
        
        void Detach();

        void GetAvailableVariables(Action<IEnumerable<Variable>> callbackAction, bool synchronous = false);

        void GetMemberValue(
            string memberPath,
            Action<Variable> callbackAction,
            bool synchronous = false);

        void GetMemberValue(
            string memberPath,
            int startIndex,
            Action<Variable> callbackAction,
            bool synchronous = false);

        void InspectObject(
            string objectPath,
            IEnumerable<string> propertiesToRetrieve,
            Action<IEnumerable<Variable>> callbackAction,
            bool synchronous = false);
        
        void ResetBreakpoints(IEnumerable<Breakpoint> breakpoints);
        
        void SetBreakpoints(IEnumerable<Breakpoint> breakpoints);

        void StepForward();

        void StepOut();

        void StepOver();
    }
}
