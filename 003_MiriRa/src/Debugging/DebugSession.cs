/*
 * Wraps one DebugController that connects to a debug worker at a fixed host and port, converting
 * Breakpoint objects into controller instructions and republishing controller callbacks as
 * application-wide composite events. A timer re-checks the user's debugger setting every interval
 * and attaches or detaches to match it, while a diagnostics-status subscription adds or removes
 * start-node breakpoints as processes are switched into or out of Debug mode. The shared state is
 * currentBreakpoint: it is set when the controller reports the current instruction and cleared by
 * Continue, Detach, session end and loss of attachment, and IsExecutionPaused reads it. Dispose
 * must run last, since it detaches, unsubscribes, tears down the timer and then disposes the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Debugging;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Utility;
using MiriRa.Configuration;
using MiriRa.Events;
using MiriRa.Process;

using Prism.Events;

using Timer = System.Timers.Timer;

namespace MiriRa.Debugging
{
    public class DebugSession : Debugging.Interface.IDebugSession, IDisposable
    {
        /// <summary>
        /// Period of the auto-attach check; with the default 2000 ms, a change to the debugger
        /// setting takes effect within about two seconds.
        /// </summary>
        internal const int AUTO_ATTACH_INTERVAL_MS = 2000;

        /// <summary>
        /// Guards the double-checked attach in AttachToDebugWorker, so a timer tick and a manual
        /// attach cannot both open a connection.
        /// </summary>
        private readonly object connectionLock;
        /// <summary>
        /// Serialises the timer's Elapsed handler with Dispose; Dispose sets autoAttachTimer to
        /// null under this lock, and the handler checks for null under it.
        /// </summary>
        private readonly object timerLock;
        private readonly DebugController debugController;
        private readonly string host;
        private readonly int port;
        private readonly SubscriptionToken token;
        private Timer autoAttachTimer;
        private EventHandler commandReceived;
        /// <summary>
        /// Null means execution is not paused; each current-instruction command replaces it with a
        /// breakpoint at the reported node.
        /// </summary>
        private Breakpoint currentBreakpoint;
        /// <summary>
        /// Set after a checksum mismatch is published, so the mismatch event fires at most once
        /// between attaches; AttachToDebugWorker clears it.
        /// </summary>
        private bool inMismatchedState;

        internal DebugSession(String host, Int32 port, Boolean autoAttach)
        {
            this.connectionLock = new Object();
            this.timerLock = new Object();
            this.host = host;
            this.port = port;
            this.debugController = new DebugController();
            // The controller raises these events on its own schedule, so each handler checks
            // IsActiveSession or only touches this session's state.
            this.debugController.SessionEnded += this.OnDebugControllerOnSessionEnded;
            this.debugController.CurrentInstructionCommandReceived += this.OnCurrentInstructionCommandReceived;
            this.debugController.StatusChanged += this.OnStatusChanged;

            // The timer is created even without auto-attach so that Dispose can always stop and
            // dispose it.
            this.autoAttachTimer = new Timer(DebugSession.AUTO_ATTACH_INTERVAL_MS);
            this.autoAttachTimer.Elapsed += this.AutoAttachTimerOnElapsed;
            if (autoAttach)
                this.autoAttachTimer.Start();

            // The filter passes only Debug-mode changes to the handler; the token is kept so
            // Dispose can unsubscribe.
            this.token = ProcessDiagnosticsStatusChangedEvent.SubscribeUsing(this.OnProcessDiagnosticsStatusChanged, data => data.DiagnosticMode == DiagnosticMode.Debug);
        }

        /// <summary>
        /// Explicit accessors store handlers in a private delegate, which OnCommandReceived
        /// invokes.
        /// </summary>
        public event EventHandler CommandReceived
        {
            add { this.commandReceived += value; }
            remove { this.commandReceived -= value; }
        }

        public Boolean IsAttachedToWorker => this.debugController.IsAttachedToWorker;

        public String ServerRuntimeChecksum => this.debugController.ServerRuntimeChecksum;

        public IProcessNode BreakpointProcessNode => this.currentBreakpoint?.ProcessNode;
        
        public Boolean IsExecutionPaused => this.currentBreakpoint != null;
        /// <summary>
        /// Null when not paused, through the null-conditional on currentBreakpoint.
        /// </summary>
        public IProcessDefinition BreakpointProcessDefinition => this.currentBreakpoint?.ProcessNode.DiagramContext.ProcessDefinition;

        /// <summary>
        /// Gets the port for the debug session
        /// </summary>
        public Int32 Port => this.port;

        /// <summary>
        /// Several sessions may exist, but controller callbacks update the UI only for the one
        /// DebuggerControlService treats as current.
        /// </summary>
        private Boolean IsActiveSession => DebuggerControlService.CurrentSession == this;

        /// <summary>
        /// Handles disposal of the current session
        /// </summary>
        public void Dispose()
        {
            try
            {
                // A failed Detach is swallowed so the subscription, timer and controller are still
                // released; any later failure is logged and rethrown.
                try
                {
                    this.Detach();
                }
                catch
                {
                    // ignored
                }

                CompositeEventBase<ProcessDiagnosticsStatusChangedEvent, ProcessDiagnosticsStatusChangedEventData>.UnsubscribeFrom(this.token);
                
                lock (this.timerLock)
                {
                    if (this.autoAttachTimer.Enabled)
                        this.autoAttachTimer.Stop();

                    this.autoAttachTimer.Dispose();
                    this.autoAttachTimer = null;
                }

                this.debugController.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cleaning up debugging session");
                throw;
            }
        }

        /// <summary>
        /// Resumes execution of the attached process
        /// </summary>
        public void Continue()
        {
            try
            {
                // Clears the paused location and publishes the reset before resuming, so listeners
                // drop the highlight even if Continue then throws.
                this.ResetExecutionStatus();

                this.debugController.Continue();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "continuing debugging execution");
                throw;
            }
        }
        
        public void SetBreakpoints(IEnumerable<Breakpoint> breakpoints)
        {
            try
            {
                // Null input is rejected up front; the Select is lazy, so ToInstruction runs only
                // when the controller enumerates the sequence.
                Guard.NullArgument(breakpoints, "breakpoints");
                this.debugController.SetBreakpoints(breakpoints.Select(breakpoint => breakpoint.ToInstruction()));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "setting breakpoints");
                throw;
            }
        }

        public void StepOver()
        {
            try
            {
                // With no current breakpoint or node there is nothing to step over, and the call
                // does nothing.
                if (this.currentBreakpoint != null && this.currentBreakpoint.ProcessNode != null)
                {
                    // Determine if we're at the end of the current process node, if so perform a step out action instead
                    if (this.currentBreakpoint.ProcessNode.IsEnd)
                    {
                        this.StepOut();
                        return;
                    }

                    // The target instruction carries only the current process definition's id with
                    // a null instruction id, and the controller runs until it reaches that
                    // instruction.
                    var endTrigger = new Instruction(Convert.ToString(this.currentBreakpoint.ProcessNode.DiagramContext.ProcessDefinition.Id), null);

                    this.debugController.RunToInstruction(endTrigger);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "stepping over the current instruction");
                throw;
            }
        }

        /// <summary>
        /// Same null check and conversion as SetBreakpoints, but passed to the controller's
        /// ResetBreakpoints.
        /// </summary>
        public void ResetBreakpoints(IEnumerable<Breakpoint> breakpoints)
        {
            try
            {
                Guard.NullArgument(breakpoints, "breakpoints");

                this.debugController.ResetBreakpoints(breakpoints.Select(breakpoint => breakpoint.ToInstruction()));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "resetting breakpoints");
                throw;
            }
        }

        /// <summary>
        /// Results arrive through callbackAction; synchronous is passed unchanged to the
        /// controller.
        /// </summary>
        public void InspectObject(String objectPath, IEnumerable<String> propertiesToRetrieve, Action<IEnumerable<Variable>> callbackAction, Boolean synchronous = false)
        {
            try
            {
                this.debugController.InspectObject(objectPath, propertiesToRetrieve, callbackAction, synchronous);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "inspecting object [{0}]", objectPath);
                throw;
            }
        }

        public void GetMemberValue(String memberPath, Action<Variable> callbackAction, Boolean synchronous = false)
        {
            try
            {
                this.debugController.GetMemberValue(memberPath, callbackAction, synchronous);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting member value [{0}]", memberPath);
                throw;
            }
        }

        /// <summary>
        /// Overload that adds a start index for the member being read, for example a position
        /// inside a collection member.
        /// </summary>
        public void GetMemberValue(String memberPath, Int32 startIndex, Action<Variable> callbackAction, Boolean synchronous = false)
        {
            try
            {
                this.debugController.GetMemberValue(memberPath, startIndex, callbackAction, synchronous);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting member value [{0}] at index [{1}]", memberPath, startIndex);
                throw;
            }
        }

        public void GetAvailableVariables(Action<IEnumerable<Variable>> callbackAction, Boolean synchronous = false)
        {
            try
            {
                this.debugController.GetAvailableVariables(callbackAction, synchronous);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting all available variables");
                throw;
            }
        }

        public void Detach()
        {
            try
            {
                // The pause state is cleared before the controller detaches, so listeners are
                // reset even if the detach fails.
                this.ResetExecutionStatus();
                this.debugController.Detach();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "detaching debugger");
                throw;
            }
        }

        public void StepForward()
        {
            try
            {
                // At an end node StepOut runs in place of StepForward and clears the breakpoint,
                // so one command goes out.
                if (this.currentBreakpoint != null && this.currentBreakpoint.ProcessNode != null && this.currentBreakpoint.ProcessNode.IsEnd)
                    this.StepOut();
                else
                    this.debugController.StepForward();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "stepping debugger forward");
                throw;
            }
        }
        public void StepOut()
        {
            try
            {
                // Only at an end node is the pause state cleared here; elsewhere it stays until
                // the next current-instruction command replaces it.
                if (this.currentBreakpoint != null && this.currentBreakpoint.ProcessNode != null && this.currentBreakpoint.ProcessNode.IsEnd)
                    this.ResetExecutionStatus();

                this.debugController.StepOut();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "stepping debugger forward");
                throw;
            }
        }

        /// <summary>
        /// Returns the controller's result when a new attach is made, and false when already
        /// attached.
        /// </summary>
        public Boolean AttachToDebugWorker()
        {
            try
            {
                // The unlocked check skips the lock when already attached; the check inside the
                // lock stops a second caller that waited on it from attaching again.
                if (this.debugController.IsAttachedToWorker == false)
                {
                    lock (this.connectionLock)
                    {
                        if (this.debugController.IsAttachedToWorker == false)
                        {
                            this.inMismatchedState = false;
                            // Each process id enabled for Debug is looked up and ids with no
                            // definition are dropped; for example, three ids of which one is
                            // unknown give two start-node instructions. The query is lazy and runs
                            // when the controller enumerates it.
                            var processIdsToDebug = Settings.Current.UserSettings.GetProcessIdsWithDiagnosticsEnabled(DiagnosticMode.Debug).Select(processId => ProcessDefinitionService.Current.FindById(processId))
                                                                                                                                         .Where(process => process != null)
                                                                                                                                         .Select(process => CreateBreakpointForProcess(process).ToInstruction());
                            return this.debugController.AttachToDebugWorker(this.host, this.port, processIdsToDebug);
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "attaching to debug host");
                throw;
            }
        }
        protected virtual void OnCommandReceived()
        {
            // The null-conditional makes raising the event with no subscribers a no-op.
            this.commandReceived?.Invoke(this, EventArgs.Empty);
        }

        private static Breakpoint CreateBreakpointForProcess(IProcessDefinition process)
        {
            // A process is stopped at by breaking on its model's start node.
            return new Breakpoint((IProcessNode)process.RetrieveProcessModel().RetrieveStartNode());
        }

        private void ResetExecutionStatus()
        {
            this.currentBreakpoint = null;
            CompositeEventBase<DebuggerBreakpointResetEvent, DebuggerBreakpointResetEventData>.PublishEvent();
        }

        private void OnCurrentInstructionCommandReceived(Object sender, CurrentInstructionReceivedEventArgs e)
        {
            // Commands for a session that is not current are ignored entirely, including
            // CommandReceived.
            if (this.IsActiveSession == false)
                return;

            // CommandReceived is raised before the process lookup, so listeners are notified even
            // when the process cannot be resolved.
            this.OnCommandReceived();
            var processId = Renravel.Common.Identifiers.Identifier.Parse(e.CurrentInstruction.ProcessId);
            var process = ProcessDefinitionService.Current.FindById(processId);

            // For an unknown process id, the pause state is left as it was.
            if (process == null)
                return;

            // Finds the node whose id equals the parsed instruction id; with no match the
            // breakpoint below is built with a null node.
            var node = process.RetrieveProcessModel().Nodes.OfType<IProcessNode>().FirstOrDefault(processNode => processNode.Id == Renravel.Common.Identifiers.Identifier.Parse(e.CurrentInstruction.InstructionId));
            
            // No comparison is made when the server sent no checksum, and none after the first
            // mismatch until the next attach.
            if (this.inMismatchedState == false && 
                String.IsNullOrEmpty(this.debugController.ServerRuntimeChecksum) == false && 
                DebuggerControlService.Current.CalculateProjectChecksum() != this.debugController.ServerRuntimeChecksum)
            {
                CompositeEventBase<DebuggerChecksumMismatchEvent, DebuggerChecksumMismatchEventData>.PublishEvent();
                this.inMismatchedState = true;
            }

            this.currentBreakpoint = new Breakpoint(node);

            CompositeEventBase<DebuggerBreakpointHitEvent, DebuggerBreakpointHitEventData>.PublishEvent(
                new DebuggerBreakpointHitEventData(this.currentBreakpoint));
        }

        /// <summary>
        /// Only Debug-mode changes reach this handler because of the subscription filter; a process
        /// with no definition is ignored.
        /// </summary>
        private void OnProcessDiagnosticsStatusChanged(ProcessDiagnosticsStatusChangedEventData data)
        {
            var process = ProcessDefinitionService.Current.FindById(data.ProcessId);
            if (process == null) return;
            var breakpoint = CreateBreakpointForProcess(process);

            switch (data.StatusChange)
            {
                // Add and Remove each send a single start-node instruction for the process; any
                // other change value throws.
                case ProcessDiagnosticsStatusChange.Add:
                    this.debugController.SetBreakpoints(Enumerable.Repeat(breakpoint, 1).Select(bp => bp.ToInstruction()));
                    break;
                case ProcessDiagnosticsStatusChange.Remove:
                    this.debugController.RemoveBreakpoints(Enumerable.Repeat(breakpoint, 1).Select(bp => bp.ToInstruction()));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AutoAttachTimerOnElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // The null check is repeated inside the lock because Dispose may null the timer
            // between the two checks.
            if (this.autoAttachTimer != null)
            {
                lock (this.timerLock)
                {
                    if (this.autoAttachTimer != null)
                    {
                        // Without loaded settings neither attach nor detach happens, but the timer
                        // is still re-enabled below.
                        if (Settings.Current != null && Settings.Current.UserSettings != null)
                            if (Settings.Current.UserSettings.IsDebuggerEnabled)
                            {
                                // Enabled and not attached leads to an attach, and disabled while
                                // attached leads to a detach; the other two cases change nothing.
                                if (this.debugController.IsAttachedToWorker == false)
                                    this.AttachToDebugWorker();
                            }
                            else if (this.debugController.IsAttachedToWorker)
                                this.Detach();

                        this.autoAttachTimer.Enabled = true;
                    }
                }
            }
        }

        private void OnDebugControllerOnSessionEnded(Object sender, EventArgs e)
        {
            // The worker ended the session, so the pause state is cleared and the reset is
            // published.
            this.ResetExecutionStatus();
        }

        private void OnStatusChanged(Object sender, EventArgs e)
        {
            if (this.IsActiveSession == true)
            {
                // The paused location is kept while still attached and cleared only when
                // attachment is lost, but both events are published either way.
                if (!this.IsAttachedToWorker)
                    this.currentBreakpoint = null;

                CompositeEventBase<DebuggerBreakpointResetEvent, DebuggerBreakpointResetEventData>.PublishEvent();
	            CompositeEventBase<DebuggerStatusChangedEvent, DebuggerStatusChangedEventData>.PublishEvent();
            }
        }
    }
}
