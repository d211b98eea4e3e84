using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Events;
using Transport;

namespace Debugging
{
    /// <summary>
    /// Debug controller.
    /// </summary>
    public sealed class DebugController : IDisposable
    {
        /// <summary>
        /// Occurs when attached to worker.
        /// </summary>
        public event EventHandler<AttachedToWorkerEventArgs> AttachedToWorker;

        /// <summary>
        /// Occurs when Current instruction command received.
        /// </summary>
        public event EventHandler<CurrentInstructionReceivedEventArgs> CurrentInstructionCommandReceived;

        /// <summary>
        /// Occurs when the worker session ended.
        /// </summary>
        public event EventHandler SessionEnded;

        /// <summary>
        /// Occurs when the client status changes.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Gets the queue of deferred commands.
        /// </summary>
        private readonly ConcurrentQueue<ICommand> _deferredCommandsQueue;

        /// <summary>
        /// Gets the dictionary of callbacks for data responses.
        /// </summary>
        private readonly ConcurrentDictionary<long, Action<ICommand>> _responseCommandsCallbacks;

        /// <summary>
        /// The attached to worker.
        /// </summary>
        private bool _attachedToWorker;

        /// <summary>
        /// The ended session.
        /// </summary>
        private bool _sessionEnded;

        /// <summary>
        /// The commands processor.
        /// </summary>
        private CommandDispatch.SynchronousCommandSender _commandsProcessor;

        /// <summary>
        /// Gets a value indicating whether this
        /// <see cref="T:Debugging.DebugController"/> is attached to worker.
        /// </summary>
        /// <value><c>true</c> if is attached to worker; otherwise,
        /// <c>false</c>.</value>
        public bool IsAttachedToWorker
        {
            get
            {
                return _attachedToWorker;
            }
            private set
            {
                // Compare before assigning; StatusChanged is raised only on a real transition, so
                // repeated true or false writes stay silent.
                var isStatusChanged = _attachedToWorker != value;
                _attachedToWorker = value;
                // Any write, including a detach, clears the ended-session flag, so a new attach is
                // not blocked by an earlier failure.
                _sessionEnded = false;

                if (isStatusChanged)
                {
                    OnStatusChanged();
                }
            }
        }

        /// <summary>
        /// Gets the server runtime checksum.
        /// </summary>
        /// <value>The server runtime checksum.</value>
        public string ServerRuntimeChecksum { get; private set; }

        /// <summary>
        /// Gets the debug worker channel.
        /// </summary>
        /// <value>The debug worker channel.</value>
        private CommandChannel DebugWorkerChannel { get; set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Debugging.DebugController"/> class.
        /// </summary>
        public DebugController()
        {
            // Filled by the channel's receive handler while a synchronous request waits, and
            // drained on the waiting thread, so it must tolerate both threads.
            _deferredCommandsQueue = new ConcurrentQueue<ICommand>();
            // Keyed by the CommandInstanceId of the outgoing command; the matching response
            // carries the same value as ResponseForId.
            _responseCommandsCallbacks = new ConcurrentDictionary<long, Action<ICommand>>();
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // The channel is null before the first attach and after a session is closed.
            if (DebugWorkerChannel != null)
            {
                DebugWorkerChannel.Dispose();
            }
        }

        /// <summary>
        /// Continue this instance.
        /// </summary>
        public void Continue()
        {
            RequestAction(new ContinueCommand());
        }

        /// <summary>
        /// Steps out.
        /// </summary>
        public void StepOut()
        {
            RequestAction(new StepOutCommand());
        }

        /// <summary>
        /// Sets the breakpoints.
        /// </summary>
        /// <param name="breakpoints">Breakpoints.</param>
        public void SetBreakpoints(IEnumerable<Instruction> breakpoints)
        {
            SendBreakpointsCommand(breakpoints, false);
        }

        /// <summary>
        /// Removes the breakpoints.
        /// </summary>
        /// <param name="breakpoints">Breakpoints.</param>
        public void RemoveBreakpoints(IEnumerable<Instruction> breakpoints)
        {
            RequestAction(new RemoveBreakpointsCommand(breakpoints));
        }

        /// <summary>
        /// Resets the breakpoints.
        /// </summary>
        /// <param name="breakpoints">Breakpoints.</param>
        public void ResetBreakpoints(IEnumerable<Instruction> breakpoints)
        {
            SendBreakpointsCommand(breakpoints, true);
        }

        /// <summary>
        /// Inspects the object.
        /// </summary>
        /// <param name="objectPath">Object path.</param>
        /// <param name="propertiesToRetrieve">Properties to retrieve.</param>
        /// <param name="callbackAction">Callback action.</param>
        public void InspectObject(
            string objectPath,
            IEnumerable<string> propertiesToRetrieve,
            Action<IEnumerable<Variable>> callbackAction, bool synchronous = false)
        {
            Action<InspectObjectResponseCommand> action =
                (response) => callbackAction(response.PropertyValues);
            InspectObjectCommand command = new InspectObjectCommand(objectPath, propertiesToRetrieve);
            this.PostCommandDataAction(command, synchronous, action);
        }

        /// <summary>
        /// Gets the value of a single member.
        /// </summary>
        /// <param name="memberPath">Member path.</param>
        /// <param name="callbackAction">Callback action.</param>
        public void GetMemberValue(string memberPath, Action<Variable> callbackAction, bool synchronous = false)
        {
            GetMemberValue(memberPath, 0, callbackAction, synchronous);
        }

        /// <summary>
        /// Gets the value of a single member.
        /// </summary>
        /// <param name="memberPath">Member path.</param>
        /// <param name="startIndex">Start index.</param>
        /// <param name="callbackAction">Callback action.</param>
        public void GetMemberValue(string memberPath, int startIndex, Action<Variable> callbackAction, bool synchronous = false)
        {
            Action<GetMemberValueResponseCommand> action =
                (response) => callbackAction(response.MemberValue);
            GetMemberValueCommand command = new GetMemberValueCommand(memberPath, startIndex);
            this.PostCommandDataAction(command, synchronous, action);
        }

        /// <summary>
        /// Gets a list of available variables at the given global scope.
        /// </summary>
        /// <param name="callbackAction">Callback action.</param>
        public void GetAvailableVariables(Action<IEnumerable<Variable>> callbackAction, bool synchronous = false)
        {
            Action<GetScopeVariablesResponseCommand> action =
                (response) => callbackAction(response.AvailableVariables);
            GetScopeVariablesCommand command = new GetScopeVariablesCommand();
            this.PostCommandDataAction(command, synchronous, action);
        }

        /// <summary>
        /// Detach this instance.
        /// </summary>
        public void Detach()
        {
            // Without this check the detach command would not be sent anyway, but the channel
            // would still be torn down.
            if (IsAttachedToWorker)
            {
                RequestAction(new DetachCommand());
                // The session closes straight after sending, so any reply to the detach command is
                // not awaited.
                CloseDebugSession();
            }
        }

        /// <summary>
        /// Attaches to debug worker.
        /// </summary>
        /// <returns><c>true</c>, if to debug worker was attached,
        /// <c>false</c> otherwise.</returns>
        /// <param name="workerHost">Worker host.</param>
        /// <param name="workerPort">Worker port.</param>
        /// <param name="breakpoints">Breakpoints.</param>
        public bool AttachToDebugWorker(string workerHost, int workerPort, IEnumerable<Instruction> breakpoints)
        {
            // The attached flag is still false here, so the attach request below must skip the
            // attached check.
            if (!IsAttachedToWorker && !_sessionEnded)
            {
                try
                {
                    if (DebugWorkerChannel == null)
                    {
                        // Handlers are wired only when the channel is created, so a reconnected
                        // channel keeps the same handlers and sender.
                        DebugWorkerChannel = new CommandChannel(workerHost, workerPort);
                        DebugWorkerChannel.CommandReceived += OnCommandReceived;
                        DebugWorkerChannel.Disconnected += OnClose;
                        _commandsProcessor = new CommandDispatch.SynchronousCommandSender(DebugWorkerChannel);
                    }
                    else if (DebugWorkerChannel.IsDisposed)
                    {
                        // A disposed channel is reused by reconnecting instead of being rebuilt.
                        DebugWorkerChannel.Connect(workerHost, workerPort);
                    }

                    // The attached check is passed as false because this request is what makes the
                    // controller attached.
                    var response = this.PostCommandDataAndWait<AttachResponseCommand>(new AttachCommand(breakpoints), false);
                    if (response != null)
                    {
                        // Sets the attached flag before raising AttachedToWorker, so handlers see
                        // IsAttachedToWorker as true.
                        HandleCommand(response);
                        return true;
                    }
                }
                catch (CommunicationChannelConnectionFailedException)
                {
                    // A failed connection leaves the controller detached with no channel, so the
                    // next attach starts from scratch.
                    CloseDebugSession();
                }
            }
            // Also returned when already attached or when the worker sends no attach response.
            return false;
        }

        /// <summary>
        /// Steps forward.
        /// </summary>
        public void StepForward()
        {
            RequestAction(new StepForwardCommand());
        }

        /// <summary>
        /// Runs to the instruction.
        /// </summary>
        /// <param name="runToInstruction">Run to instruction.</param>
        public void RunToInstruction(Instruction runToInstruction)
        {
            RequestAction(new RunToInstructionCommand(runToInstruction));
        }

        /// <summary>
        /// Raises the session ended event.
        /// </summary>
        void OnSessionEndedEvent()
        {
            var handler = SessionEnded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the attached to worker event.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        void OnAttachedToWorkerEvent(AttachedToWorkerEventArgs eventArgs)
        {
            var handler = AttachedToWorker;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Handles this command.
        /// </summary>
        /// <param name="response">Response.</param>
        void HandleCommand(AttachResponseCommand response)
        {
            // Must come before the event so that status and checksum are already current when
            // attach handlers run.
            IsAttachedToWorker = true;
            ServerRuntimeChecksum = response.RuntimeChecksum;
            OnAttachedToWorkerEvent(new AttachedToWorkerEventArgs(response.RuntimeChecksum));
        }

        /// <summary>
        /// Sends the breakpoints command.
        /// </summary>
        /// <param name="breakpoints">Breakpoints.</param>
        /// <param name="resetBreakpoints">If set to <c>true</c> reset
        /// breakpoints.</param>
        void SendBreakpointsCommand(IEnumerable<Instruction> breakpoints, bool resetBreakpoints)
        {
            RequestAction(new SetBreakpointsCommand(breakpoints, resetBreakpoints));
        }

        /// <summary>
        /// Triggers the status changed event.
        /// </summary>
        void OnStatusChanged()
        {
            var handler = StatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes the debug session.
        /// </summary>
        void CloseDebugSession()
        {
            // Cleared before the status change so StatusChanged handlers no longer see the old
            // checksum.
            ServerRuntimeChecksum = null;
            IsAttachedToWorker = false;

            if (DebugWorkerChannel != null)
            {
                DebugWorkerChannel.Dispose();
                // Set to null so the next attach builds a new channel and sender.
                DebugWorkerChannel = null;
            }
        }

        /// <summary>
        /// Raise the current instruction command received event.
        /// </summary>
        void OnCurrentInstructionCommandReceived(CurrentInstructionReceivedEventArgs eventArgs)
        {
            var handler = CurrentInstructionCommandReceived;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Sets a debug command to be run on the connected worker.
        /// </summary>
        /// <param name="command">Command.</param>
        void RequestAction(ICommand command)
        {
            // Plain actions are dropped without error when not attached.
            this.PostCommandAction(command, true);
        }

        /// <summary>
        /// Sets a debug command to be run on the connected worker.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="checkAttachedToWorker">If set to <c>true</c> check attached to worker.</param>
        void PostCommandAction(ICommand command, bool checkAttachedToWorker)
        {
            // When the check is skipped the channel must already exist, or Send fails on null.
            if (!checkAttachedToWorker || IsAttachedToWorker)
            {
                DebugWorkerChannel.Send(command);
            }
        }

        /// <summary>
        /// Sets a debug command to be run on the connected worker and a
        /// callback to be run when a response to command is received.
        /// </summary>
        /// <param name="command">Command to be issued.</param>
        /// <param name="synchronous">If set to <c>true</c> synchronous.</param>
        /// <param name="callbackAction">Callback to be run when a data
        /// response is received.</param>
        /// <typeparam name="ResponseCommandType">The 1st type parameter.</typeparam>
        void PostCommandDataAction<ResponseCommandType>(
            ICommand command,
            bool synchronous,
            Action<ResponseCommandType> callbackAction)
            where ResponseCommandType : ResponseCommand
        {
            this.PostCommandDataAction(command, true, synchronous, callbackAction);
        }

        /// <summary>
        /// Sets a debug command to be run on the connected worker and a
        /// callback to be run when a response to command is received.
        /// </summary>
        /// <param name="command">Command to be issued.</param>
        /// <param name="checkAttachedToWorker">If set to <c>true</c> check attached to worker.</param>
        /// <param name="synchronous">If set to <c>true</c> synchronous.</param>
        /// <param name="callbackAction">Callback to be run when a data
        /// response is received.</param>
        /// <typeparam name="ResponseCommandType">The 1st type parameter.</typeparam>
        void PostCommandDataAction<ResponseCommandType>(
            ICommand command,
            bool checkAttachedToWorker,
            bool synchronous,
            Action<ResponseCommandType> callbackAction)
            where ResponseCommandType : ResponseCommand
        {
            if (synchronous)
            {
                // A null response means the request was not sent; the callback is then not called.
                var response = this.PostCommandDataAndWait<ResponseCommandType>(command, checkAttachedToWorker);
                if (response != null)
                {
                    callbackAction(response);
                }
                // A synchronous request never registers a callback, so a late reply is not
                // delivered twice.
                return;
            }
            // register command callback before sending, so a very fast reply finds it
            _responseCommandsCallbacks[command.CommandInstanceId] = (responseCommand) =>
            {
                // A reply of another response type is ignored, but it still removes the callback
                // entry.
                var sessionStateCommand = responseCommand as ResponseCommandType;
                if (sessionStateCommand != null)
                {
                    callbackAction(sessionStateCommand);
                }
            };

            PostCommandAction(command, checkAttachedToWorker);
        }

        /// <summary>
        /// Posts a debug command that waits for a response from the connected
        /// worker.
        /// </summary>
        /// <returns>Response.</returns>
        /// <param name="command">Command.</param>
        /// <param name="checkAttachedToWorker">If set to <c>true</c> check attached to worker.</param>
        /// <typeparam name="ResponseCommandType">The 1st type parameter.</typeparam>
        ResponseCommandType PostCommandDataAndWait<ResponseCommandType>(ICommand command, bool checkAttachedToWorker)
            where ResponseCommandType : ResponseCommand
        {
            // Returns null, not an exception, when the check applies and the controller is not
            // attached.
            if (!checkAttachedToWorker || IsAttachedToWorker)
            {
                // POST command.
                var responseCommand =
                    _commandsProcessor.SendSynchronous(command);

                // Handle any other pushed commands.
                while (_deferredCommandsQueue.Count > 0)
                {
                    ICommand deferredCommand;
                    if (_deferredCommandsQueue.TryDequeue(out deferredCommand))
                    {
                        // Pushed commands are handled on this thread only after the reply arrives,
                        // so their events fire in arrival order after the wait ends.
                        HandleCommand(deferredCommand);
                    }
                }

                // Throws InvalidCastException if the reply is not of the expected response type.
                return (ResponseCommandType)responseCommand;
            }
            return null;
        }

        /// <summary>
        /// Processes the command.
        /// </summary>
        /// <param name="command">Command.</param>
        void HandleCommand(ICommand command)
        {
            switch (command.CommandType)
            {
                case CommandType.CurrentInstruction:
                    // Assumes a command of this type is always a CurrentInstructionCommand; any
                    // other type throws InvalidCastException.
                    var cmdResult = (CurrentInstructionCommand)command;
                    OnCurrentInstructionCommandReceived(
                        new CurrentInstructionReceivedEventArgs(cmdResult.Instruction));
                    break;
                case CommandType.SessionEnded:
                    OnSessionEndedEvent();
                    break;
                case CommandType.KeepAlive:
                    // Keep-alive messages can still arrive after the session has closed and the
                    // channel is null.
                    if (DebugWorkerChannel != null)
                    {
                        // record channel activity.
                        DebugWorkerChannel.RecordActivity();
                    }
                    break;
                default:
                    var responseCommand = command as ResponseCommand;
                    if (responseCommand != null)
                    {
                        // find a matching callback and invoke that.
                        Action<ICommand> responseCommandAction;
                        // A response with no registered callback is ignored, for example a late
                        // reply to a synchronous request.
                        if (_responseCommandsCallbacks.TryGetValue(responseCommand.ResponseForId,
                            out responseCommandAction))
                        {
                            // The callback runs before removal, so if it throws the entry stays
                            // registered.
                            responseCommandAction(responseCommand);
                            Action<ICommand> removedResult;
                            _responseCommandsCallbacks.TryRemove(responseCommand.ResponseForId, out removedResult);
                        }
                    }
                    else
                    {
                        // An unknown command type that is not a response surfaces as an exception
                        // on the receiving thread.
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises the close event.
        /// </summary>
        void OnClose(object sender, EventArgs e)
        {
            // Fires on disconnect from the channel; this detaches the controller but never raises
            // SessionEnded.
            CloseDebugSession();
        }

        /// <summary>
        /// Processes the command received.
        /// </summary>
        void OnCommandReceived(object sender, CommandEventArgs e)
        {
            var command = e.GetCommand();
            // While a synchronous request waits, only its matching reply is handed to the sender,
            // and everything else is held so events do not run in the middle of the request.
            if (_commandsProcessor.HasPendingCommand())
            {
                // check for expected data responses
                if (_commandsProcessor.IsMatchingResponse(command))
                {
                    _commandsProcessor.ReceiveResponse(command);
                }
                else
                {
                    // check for pushed commands.
                    _deferredCommandsQueue.Enqueue(command);
                }
            }
            else
            {
                // respond to commands
                HandleCommand(command);
            }
        }
    }
}
