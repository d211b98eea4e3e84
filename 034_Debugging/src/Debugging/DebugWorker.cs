/*
 * Routes debugger instrumentation calls from running code to whichever handler matches the
 * connection state. Current yields a no-op worker until InitializeServer installs a real one bound
 * to the shared DebugServer. The worker starts with a detached handler and listens to the server.
 * An Attach command replaces that handler with an attached one, while a Detach command or a lost
 * connection swaps back to a detached one, and every Begin, End and Set call forwards to the
 * handler in place at that moment.
 */
using System;
using System.Net.Sockets;
using NullDebugging;
using Events;

namespace Debugging
{
    public sealed class DebugWorker : IDebugWorker, IDisposable
    {
        private static IDebugWorker _instance;
        private readonly string _checksum;
        private DebugWorkerHandler _handler;
        private DebugServer _server; 
        private bool _clientAttached;

        /// <summary>
        /// Without InitializeServer this lazily returns a NullDebugWorker, so callers never get
        /// null; after Dispose clears the slot, the next read builds a new no-op worker.
        /// </summary>
        public static IDebugWorker Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NullDebugWorker();
                }

                return _instance;
            }
        }

        public bool ClientAttached {
            get {
                return _clientAttached;
                }
            private set {
                _clientAttached = value;
                }
        }

        DebugServer Server
        {
            get
            {
                // Once the server has stopped, for example after a Shutdown command, every access
                // through this property throws InvalidOperationException, including those made
                // during handler swaps and Dispose.
                if (_server != null && !_server.IsAlive)
                {
                    throw new InvalidOperationException("The debug server is no longer alive.");
                }

                return _server;
            }
            set
            {
                _server = value;
            }
        }

        private DebugWorker(int listenPort, string runtimeChecksum)
        {
            _checksum = runtimeChecksum;
            // GetInstance reuses an existing server, and in that case listenPort is ignored.
            Server = DebugServer.GetInstance(listenPort);
            Server.CommandReceived += OnServerCommandReceived;
            Server.ClientDisconnected += OnServerConnectionLost;
            _handler = new DetachedDebugWorkerHandler(Server, runtimeChecksum);
        }

        /// <summary>
        /// Replaces any current worker without disposing it.
        /// </summary>
        public static void InitializeServer(int listenPort, string runtimeChecksum)
        {
            _instance = new DebugWorker(listenPort, runtimeChecksum);
        }

        public void Dispose()
        {
            if (_handler != null)
            {
                _handler.Dispose();
                _handler = null;
            }

            Server.CommandReceived -= OnServerCommandReceived;
            Server.Dispose();
            Server = null;
            // Clearing the slot makes Current fall back to a no-op worker.
            _instance = null;
        }

        public void BeginDebugScope(string sessionId)
        {
            _handler.BeginDebugScope(sessionId);
        }

        public void EndDebugScope(string sessionId)
        {
            _handler.EndDebugScope(sessionId);
        }

        public void BeginProcess()
        {
            _handler.BeginProcess();
        }

        public void EndProcess()
        {
            _handler.EndProcess();
        }

        public void BeginInstruction(string processId, string instructionId)
        {
            _handler.BeginInstruction(processId, instructionId);
        }

        public void SetVariableValue(string variableName, object value)
        {
            _handler.SetVariableValue(variableName, value);
        }

        public void BeginBlockScope()
        {
            _handler.BeginBlockScope();
        }

        public void EndBlockScope()
        {
            _handler.EndBlockScope();
        }

        private void OnServerCommandReceived(object sender, CommandEventArgs e)
        {
            switch (e.GetCommand().CommandType)
            {
                case CommandType.Attach:
                    AttachCommand attachCommand = (AttachCommand)e.GetCommand();
                    HandleAttachCommand(attachCommand);
                    break;
                case CommandType.Detach:
                    HandleDetachCommand();
                    break;
            }
        }

        private void OnServerConnectionLost(object sender, EventArgs e)
        {
            HandleDetachCommand();
        }

        private void HandleAttachCommand(AttachCommand command)
        {
            // The previous handler, attached or detached, is disposed before the attached one is
            // created, so a repeated Attach starts a fresh attached handler.
            KillHandler();

            _handler = new AttachedDebugWorkerHandler(Server, _checksum);
            _handler.HandleAttach(command);
            // ClientAttached becomes true only after HandleAttach returns without throwing.
            ClientAttached = true;
        }

        private void KillHandler()
        {
            if (_handler != null)
            {
                _handler.Dispose();
                _handler = null;
            }
        }

        private void HandleDetachCommand()
        {
            // The detached handler takes over before the old one gets HandleDetach, not Dispose, so
            // a request thread it resumes runs on with the detached handler.
            ClientAttached = false;
            DebugWorkerHandler handler = _handler;
            _handler = new DetachedDebugWorkerHandler(Server, _checksum);

            if (handler != null)
            {
                handler.HandleDetach();
            }
        }
    }
}
