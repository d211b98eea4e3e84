/*
 * Lets a remote debug client pause and inspect a running interpreted process. The runtime calls
 * BeginDebugScope, BeginProcess, BeginInstruction, SetVariableValue and the scope methods as it
 * executes, while commands from the server's CommandReceived event set breakpoints, step,
 * continue, query variables or shut down. Each nested process gets a ProcessFrame on a stack, and
 * each instruction is recorded in the top frame before the pause checks run. On a pause, the
 * runtime thread sends the frame stack to the client and blocks on an AutoResetEvent until a
 * command calls Resume, while a second event admits one debug session at a time.
 */
namespace Debugging {
    using System.Linq;
    using Debugging.Frames;
    using Events;

    /// <summary>
    /// Defines the <see cref="AttachedDebugWorkerHandler" />.
    /// </summary>
    public class AttachedDebugWorkerHandler : DebugWorkerHandler {
        /// <summary>
        /// Returns the frame of the innermost running process, the top of the stack, or null when
        /// no process has begun; callers either check for null or rely on BeginProcess having run
        /// first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ProcessFrame CurrentFrame() {
            return this.frames.Count == 0 ? null : this.frames.Peek();
        }

        /// <summary>
        /// Holds the breakpoints.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Instruction> breakpoints;

        /// <summary>
        /// Holds the process frames.
        /// </summary>
        private readonly System.Collections.Generic.Stack<ProcessFrame> frames;

        /// <summary>
        /// Holds the sessions.
        /// </summary>
        private readonly System.Collections.Generic.Stack<string> sessions;

        /// <summary>
        /// Holds the debugRequestMutex.
        /// </summary>
        private readonly System.Threading.AutoResetEvent debugRequestMutex;

        /// <summary>
        /// Holds the resumeExecution.
        /// </summary>
        private readonly System.Threading.AutoResetEvent resumeExecution;

        /// <summary>
        /// Holds whether execution pauses at the next instruction.
        /// </summary>
        private volatile bool breakOnNextInstruction;

        /// <summary>
        /// Holds the hitBreakpoint.
        /// </summary>
        private System.Predicate<Instruction> hitBreakpoint;

        /// <summary>
        /// Holds whether execution is paused and waiting to resume.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Holds the disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachedDebugWorkerHandler" /> class.
        /// </summary>
        /// <param name="debugServer">The debugServer<see cref="DebugServer" />.</param>
        /// <param name="runtimeChecksum">The runtimeChecksum<see cref="string" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AttachedDebugWorkerHandler(DebugServer debugServer, string runtimeChecksum) :
            base(debugServer, runtimeChecksum) {

            this.breakpoints = new System.Collections.Generic.HashSet<Instruction>();
            this.sessions = new System.Collections.Generic.Stack<string>();
            // Starts signaled so the first BeginDebugScope passes WaitOne at once; each later call
            // blocks until EndDebugScope sets it again.
            this.debugRequestMutex = new System.Threading.AutoResetEvent(true);
            // Starts unsignaled so WaitForResume blocks; Resume sets it once, releasing one
            // waiting thread, and it then resets automatically.
            this.resumeExecution = new System.Threading.AutoResetEvent(false);
            this.frames = new System.Collections.Generic.Stack<ProcessFrame>();
            // Commands from the client are handled in OnCommandReceived; HandleDetach removes this
            // subscription.
            this.Server.CommandReceived += this.OnCommandReceived;
        }

        /// <summary>
        /// The BeginDebugScope.
        /// </summary>
        /// <param name="sessionId">The sessionId<see cref="string" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void BeginDebugScope(string sessionId) {
            // Blocks while another session holds the event, until EndDebugScope sets it again.
            this.debugRequestMutex.WaitOne();
            this.sessions.Push(sessionId);

            // The session id is already pushed when this check runs, so a count above one means a
            // session was still open.
            if (this.sessions.Count > 1) {
                throw new DebuggerReentryException("Cannot start another request while debugging is in process.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void EndDebugScope(string sessionId) {
            // Guarded so a call with no open session, as HandleDetach may make, does not pop an
            // empty stack.
            if (this.sessions.Count > 0) {
                this.sessions.Pop();
            }

            // Frames are dropped only once no session is left, so a new session starts with an
            // empty frame stack.
            if (this.sessions.Count == 0) {
                this.frames.Clear();
            }

            // Stepping state from this session must not carry into the next one, or that session's
            // first instruction could pause.
            this.breakOnNextInstruction = false;
            this.hitBreakpoint = null;

            // Lets the next BeginDebugScope waiting on the event proceed.
            this.debugRequestMutex.Set();

            // Server is null after Dispose, so the notice is skipped then.
            this.Server?.SendCommand(new SessionEndedCommand());
        }

        /// <summary>
        /// The BeginProcess.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void BeginProcess() {
            // Each process gets its own frame with a fresh process scope, so its variables are
            // kept apart from its caller's; EndProcess undoes both in reverse order.
            this.frames.Push(new ProcessFrame());
            this.CurrentFrame().PushProcessScope();
        }

        /// <summary>
        /// The EndProcess.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void EndProcess() {
            // Requires a matching BeginProcess, since CurrentFrame returns null when the stack is
            // empty.
            this.CurrentFrame().PopProcessScope();
            this.frames.Pop();
        }

        /// <summary>
        /// The BeginInstruction.
        /// </summary>
        /// <param name="processId">The processId<see cref="string" />.</param>
        /// <param name="instructionId">The instructionId<see cref="string" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void BeginInstruction(string processId, string instructionId) {
            Instruction currentInstruction = new Instruction(processId, instructionId);

            if (this.CurrentFrame() == null) {
                return; // The instruction is outside of a recorded node. Can't pause here. Continue execution
            }

            // Recorded before any pause check so PauseAt and GetProcessId see this instruction as
            // the frame's current one.
            this.CurrentFrame().SetInstruction(currentInstruction);

            // Checks run in a fixed order: an explicit breakpoint first, then a pending single
            // step, then the predicate set by StepOut or RunTo; at most one pause happens per
            // instruction.
            if (this.breakpoints.Contains(currentInstruction)) {
                this.PauseAt(currentInstruction);

                return;
            }

            if (this.breakOnNextInstruction) {
                // Cleared before pausing so a step stops once, at the next instruction reached.
                this.breakOnNextInstruction = false;

                this.PauseAt(currentInstruction);

                return;
            }

            // Example: after RunTo with a target whose InstructionId is empty and whose ProcessId
            // is P, the first instruction of process P makes the predicate true.
            if (this.hitBreakpoint != null && this.hitBreakpoint(currentInstruction)) {
                this.PauseAt(currentInstruction);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetVariableValue(string variableName, object value) {
            // Stores the value in the top frame's current scope; requires BeginProcess, and
            // ProcessFrame.AddVariable throws when that frame has no scope.
            this.CurrentFrame().AddVariable(variableName, value);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void BeginBlockScope() {
            // Block scopes nest inside the top frame only; the frame stack itself is unchanged.
            this.CurrentFrame().PushBlockScope();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void EndBlockScope() {
            this.CurrentFrame().PopBlockScope();
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Dispose() {
            // The disposed flag, set at the end of HandleDetach, keeps a second Dispose from
            // detaching again.
            if (!this.disposed) {
                this.HandleDetach();
            }

            // Cleared after detaching, so later Server?. calls in EndDebugScope and the KeepAlive
            // command do nothing.
            this.Server = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void HandleAttach(AttachCommand attachCommand) {
            // Attaching replaces the whole breakpoint set rather than adding to it; a null list
            // leaves it empty.
            this.ClearBreakpoints();

            if (attachCommand.Breakpoints != null) {
                foreach (Instruction instruction in attachCommand.Breakpoints) {
                    this.breakpoints.Add(instruction);
                }
            }

            // Echoes the command's instance id so the client can match this reply, along with the
            // runtime checksum.
            this.Server.SendCommand(new AttachResponseCommand(this.RuntimeChecksum, attachCommand.CommandInstanceId));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void HandleDetach() {
            // Stepping state is cleared first so the resumed runtime thread does not pause again
            // at its next instruction.
            this.breakOnNextInstruction = false;
            this.hitBreakpoint = null;

            this.ClearBreakpoints();
            // Unsubscribed before disconnecting so no further client command reaches this handler.
            this.Server.CommandReceived -= this.OnCommandReceived;
            this.Server.DisconnectClient();

            // Releases a runtime thread paused in WaitForResume; if nothing is paused, Resume does
            // nothing.
            this.Resume();
            // Closes the session with an empty id, which EndDebugScope does not use; it pops a
            // session if one is open and sets the request event.
            this.EndDebugScope(string.Empty);

            this.disposed = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PauseAt(Instruction currentInstruction) {
            // Enumerating a Stack goes from top to bottom, so the list starts with the innermost
            // process's instruction. Example: frames A then B pushed gives [B's instruction, A's
            // instruction].
            System.Collections.Generic.List<Instruction> processIdStack = new System.Collections.Generic.List<Instruction>();

            foreach (ProcessFrame process in this.frames) {
                processIdStack.Add(process.CurrentInstruction());
            }

            // Set before the client is told of the pause, so a command it sends at once (continue,
            // step or detach) already finds the runtime thread paused and resumes it.
            this.isPaused = true;
            // Sent from the runtime thread, which then blocks until a command resumes it.
            this.Server.SendCommand(new CurrentInstructionCommand(currentInstruction, processIdStack));
            this.WaitForResume();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WaitForResume() {
            // PauseAt has set isPaused, so a client command can only resume or step while the
            // runtime thread is paused here.
            this.resumeExecution.WaitOne();
        }

        /// <summary>
        /// The GetProcessId.
        /// </summary>
        /// <returns>The <see cref="string" />.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetProcessId() {
            string breakPointProcessId = null;

            // With no frames or no breakpoints there is nothing to step out to, so null is
            // returned.
            if (this.frames.Count > 0 && this.breakpoints.Any()) {
                // Stack enumeration yields top to bottom; reversing and pushing that sequence
                // rebuilds the same order, so the copy's top is still the innermost frame.
                System.Collections.Generic.Stack<ProcessFrame> stackCopy =
                    new System.Collections.Generic.Stack<ProcessFrame>(this.frames.Reverse());

                // Drops the innermost frame, the process being stepped out of, so the search
                // starts at its caller.
                stackCopy.Pop();

                while (stackCopy.Count > 0) {
                    ProcessFrame process = stackCopy.Pop();

                    // Walks outward and returns the first caller whose current process id has any
                    // breakpoint. Example: frames A, B, C with C on top and a breakpoint in B's
                    // process gives B's process id.
                    if (this.breakpoints.Any((breakPoint) => breakPoint.ProcessId == process.CurrentInstruction().ProcessId)) {
                        breakPointProcessId = process.CurrentInstruction().ProcessId;

                        break;
                    }
                }
            }

            return breakPointProcessId;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ClearBreakpoints() {
            this.breakpoints.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetBreakpoints(SetBreakpointsCommand setBreakpoints) {
            if (setBreakpoints.ClearExistingBreakpoints) {
                this.ClearBreakpoints();
            }

            if (setBreakpoints.Breakpoints != null) {
                foreach (Instruction instruction in setBreakpoints.Breakpoints) {
                    this.breakpoints.Add(instruction);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RemoveBreakpoints(RemoveBreakpointsCommand removeBreakpoints) {
            if (removeBreakpoints.Breakpoints != null) {
                foreach (Instruction instruction in removeBreakpoints.Breakpoints) {
                    this.breakpoints.Remove(instruction);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StepForward() {
            // Step commands act only while paused; sent at any other time they change nothing.
            if (this.isPaused) {
                // A leftover StepOut or RunTo predicate is dropped so only the next instruction
                // decides the pause.
                this.hitBreakpoint = null;
                this.breakOnNextInstruction = true;
                this.Resume();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StepOut() {
            if (this.isPaused) {
                this.breakOnNextInstruction = false;

                string instructionProcessId = this.GetProcessId();

                if (!string.IsNullOrEmpty(instructionProcessId)) {
                    // Pauses at the first instruction whose process id matches the caller found,
                    // that is once control is back in the caller.
                    this.hitBreakpoint = (currentInstruction) => currentInstruction.ProcessId == instructionProcessId;
                } else {
                    // With no caller to stop in, execution runs on until an explicit breakpoint.
                    this.hitBreakpoint = null;
                }

                this.Resume();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunTo(Instruction instruction) {
            if (this.isPaused) {
                this.breakOnNextInstruction = false;
                // Since && binds tighter than ||, this pauses at the exact target instruction, or,
                // when the target's InstructionId is null or empty, at any instruction of the
                // target's process.
                this.hitBreakpoint = (currentInstruction) => currentInstruction == instruction || 
                    string.IsNullOrEmpty(instruction.InstructionId) && currentInstruction.ProcessId == instruction.ProcessId;

                this.Resume();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Resume() {
            // Only a paused thread is released, so a Resume with no pause does not leave the event
            // set, which would make the next WaitForResume return at once.
            if (this.isPaused) {
                this.isPaused = false;
                this.resumeExecution.Set();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InspectObject(InspectObjectCommand inspectObject) {
            // An empty result is sent when no frame exists, so the query still gets a reply the
            // client can match.
            System.Collections.Generic.IEnumerable<Variable> variables = System.Linq.Enumerable.Empty<Variable>();

            if (this.CurrentFrame() != null) {
                variables = this.CurrentFrame().GetObjectVariables(inspectObject.ObjectPath, inspectObject.PropertiesToRetrieve);
            }

            this.Server.SendCommand(new InspectObjectResponseCommand(variables,
                 inspectObject.CommandInstanceId));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GetScopeVariables(GetScopeVariablesCommand getScopeVariables) {
            System.Collections.Generic.IEnumerable<Variable> variables = System.Linq.Enumerable.Empty<Variable>();

            if (this.CurrentFrame() != null) {
                variables = this.CurrentFrame().GetScopeVariables();
            }

            this.Server.SendCommand(new GetScopeVariablesResponseCommand(variables,
                getScopeVariables.CommandInstanceId));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GetMemberValue(GetMemberValueCommand getMemberValue) {
            // Variable.Empty is sent when no frame exists; StartIndex is echoed back with the
            // response.
            Variable memberValue = Variable.Empty;

            if (this.CurrentFrame() != null) {
                memberValue = this.CurrentFrame().GetMemberValue(getMemberValue.MemberPath);
            }

            this.Server.SendCommand(new GetMemberValueResponseCommand(memberValue, getMemberValue.StartIndex,
                getMemberValue.CommandInstanceId));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunToInstruction(RunToInstructionCommand runToInstruction) {
            this.RunTo(runToInstruction.RunToInstruction);
        }

        /// <summary>
        /// The OnCommandReceived.
        /// </summary>
        /// <param name="sender">The sender<see cref="object" />.</param>
        /// <param name="receiveMessageArgs">The receiveMessageArgs<see cref="CommandEventArgs" />.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCommandReceived(object sender, CommandEventArgs receiveMessageArgs) {
            // Runs as the server raises CommandReceived; while the runtime thread blocks in
            // WaitForResume, the query commands read the paused frame.
            switch (receiveMessageArgs.GetCommand().CommandType) {
                case CommandType.Continue:
                    // Continue clears any step state so the runtime runs on until an explicit
                    // breakpoint.
                    this.breakOnNextInstruction = false;
                    this.hitBreakpoint = null;
                    this.Resume();
                    break;
                case CommandType.GetMemberValue:
                    GetMemberValueCommand getMemberValue = (GetMemberValueCommand)receiveMessageArgs.GetCommand();
                    this.GetMemberValue(getMemberValue);
                    break;
                case CommandType.RemoveBreakpoints:
                    RemoveBreakpointsCommand removeBreakpoints = (RemoveBreakpointsCommand)receiveMessageArgs.GetCommand();
                    this.RemoveBreakpoints(removeBreakpoints);
                    break;
                case CommandType.SetBreakpoints:
                    SetBreakpointsCommand setBreakpoint = (SetBreakpointsCommand)receiveMessageArgs.GetCommand();
                    this.SetBreakpoints(setBreakpoint);
                    break;
                case CommandType.StepForward:
                    this.StepForward();
                    break;
                case CommandType.StepOut:
                    this.StepOut();
                    break;
                case CommandType.InspectObject:
                    InspectObjectCommand inspectObject = (InspectObjectCommand)receiveMessageArgs.GetCommand();
                    this.InspectObject(inspectObject);
                    break;
                case CommandType.GetScopeVariables:
                    GetScopeVariablesCommand getScopeVariables = (GetScopeVariablesCommand)receiveMessageArgs.GetCommand();
                    this.GetScopeVariables(getScopeVariables);
                    break;
                case CommandType.RunToInstruction:
                    RunToInstructionCommand runToInstruction = (RunToInstructionCommand)receiveMessageArgs.GetCommand();
                    this.RunToInstruction(runToInstruction);
                    break;
                case CommandType.Shutdown:
                    // Dispose detaches the client and releases any paused runtime thread.
                    this.Dispose();

                    break;
                case CommandType.Attach:
                case CommandType.Detach:
                    // Do nothing.
                    break;
                case CommandType.KeepAlive:
                    this.Server?.KeepAlive();

                    break;
                default:
                    // Any command type not listed above throws.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
