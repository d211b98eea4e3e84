/*
 * Runs a single loopback TCP debug endpoint that accepts debugger connections and passes on their
 * commands. GetInstance builds one shared server. Its constructor binds the port and starts a task
 * that blocks in AcceptTcpClient. Each accepted socket is wrapped in a command channel on its own
 * thread and becomes the current client, displacing any earlier one. Commands from that client are
 * raised through CommandReceived, and disconnects or protocol errors through ClientDisconnected,
 * while a Shutdown command makes the server stop itself so a newer process can take over the port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MessageChannel = Transport.CommandChannel;
using Events;

namespace Debugging
{
    public sealed class DebugServer : IDisposable
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; Stop clears it so a later call builds and
        /// binds a fresh server.
        /// </summary>
        private static DebugServer _instance;
        private readonly int _port;
        Task _listenerTask;
        /// <summary>
        /// Threads started for accepted connections; Kill clears the list without joining them.
        /// </summary>
        List<System.Threading.Thread> _threads = new List<System.Threading.Thread>();
        TcpListener _listener;
        MessageChannel _client;
        /// <summary>
        /// Set only while Kill runs, so the accept loop ends once the stopped listener makes
        /// AcceptTcpClient fail.
        /// </summary>
        bool _killed;
        EventHandler<CommandEventArgs> _commandReceived;
        EventHandler _connectionLost;
        bool _isAlive;

        public bool IsAlive { get { return _isAlive; } private set { _isAlive = value; } }

        MessageChannel Client
        {
            get
            {
                return _client;
            }

            set
            {
                // Replacing a live client with another one disposes the old client and raises
                // ClientDisconnected; assigning null only clears the field, so DisconnectClient
                // and Kill raise no event.
                if (_client != null && value != null)
                {
                    DisconnectClient();
                    OnConnectionLost();
                }

                _client = value;
                if (_client != null)
                {
                    // Both a disconnect and a protocol error reach subscribers as a lost
                    // connection.
                    _client.OnDisconnected(this.OnClientDisconnected);
                    _client.OnProtocolError(this.OnClientDisconnected);
                }
            }
        }

        internal event EventHandler<CommandEventArgs> CommandReceived
        {
            add
            {
                _commandReceived += value;
            }
            remove
            {
                _commandReceived -= value;
            }
        }

        internal event EventHandler ClientDisconnected
        {
            add
            {
                _connectionLost += value;
            }
            remove
            {
                _connectionLost -= value;
            }
        }

        private DebugServer(int listenPort)
        {
            _port = listenPort;
            Listen();
        }

        public void Dispose()
        {
            Stop();
        }

        public void DisconnectClient()
        {
            if (Client != null)
            {
                Client.Dispose();
            }

            Client = null;
        }

        /// <summary>
        /// Requires a connected client: unlike SendCommand, this has no null check on Client.
        /// </summary>
        public void KeepAlive()
        {
            Client.SendKeepAlive();
        }

        /// <summary>
        /// The port matters only to the call that creates the instance; later calls return the
        /// existing server whatever port they pass.
        /// </summary>
        internal static DebugServer GetInstance(int listenPort)
        {
            if (_instance == null)
            {
                _instance = new DebugServer(listenPort);
            }

            return _instance;
        }

        /// <summary>
        /// With no connected client the command is dropped without error.
        /// </summary>
        internal void SendCommand(ICommand command)
        {
            if (Client != null)
            {
                Client.SendCommand(command);
            }
        }

        private void Stop()
        {
            // Kill runs first, so the listener is closed and the accept task has finished before
            // the instance slot is freed.
            Kill();
            _instance = null;

            if (_connectionLost != null)
            {
                foreach (var handler in _connectionLost.GetInvocationList())
                {
                    Delegate.RemoveAll(_connectionLost, handler);
                }
            }

            if (_commandReceived != null)
            {
                foreach (var handler in _commandReceived.GetInvocationList())
                {
                    Delegate.RemoveAll(_commandReceived, handler);
                }
            }
        }

        private void OnConnectionLost()
        {
            var handler = _connectionLost;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnCommandReceived(CommandEventArgs e)
        {
            var handler = _commandReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Kill()
        {
            if (_listener != null)
            {
                // The flag is set before the listener is stopped: stopping makes the blocked
                // AcceptTcpClient throw, the loop swallows that, sees the flag and exits, so the
                // Wait below can return.
                _killed = true;
                if (Client != null)
                {
                    Client.Dispose();
                }
                Client = null;

                _listener.Stop();
                _listenerTask.Wait();
                _listenerTask.Dispose();

                IsAlive = false;
                _listener = null;
                _listenerTask = null;
                _killed = false;
                _threads.Clear();
            }
        }

        private void Listen()
        {
            if (_listener == null)
            {
                _listener = new TcpListener(IPAddress.Loopback, _port);
            }

            // Binding and starting the task happen only while the socket is unbound, so Listen on
            // a running listener does nothing.
            if (!_listener.Server.IsBound)
            {
                StartListener();

                this.IsAlive = true;
                _listenerTask = Task.Factory.StartNew(this.ListenerTaskMethod);
            }
        }

        private void StartListener()
        {
            // Up to 26 bind attempts (i from 0 to 25). Each failure before the last asks whatever
            // holds the port to shut down, sleeps 100 ms if that connection worked, and retries,
            // so at most about 2.5 seconds are spent sleeping before the final SocketException is
            // rethrown.
            for (int i = 0; i <= 25; i++)
            {
                try
                {
                    _listener.Start();
                }
                catch (SocketException)
                {
                    // If the bind failed, fail on the last loop
                    if (i == 25)
                    {
                        throw;
                    }

                    // Maybe we're in a crash loop. Try to connect to the port and say shut down.
                    try
                    {
                        using (var tcpClient = new TcpClient())
                        {
                            tcpClient.Connect("localhost", _port);

                            using (var client = MessageChannel.Create(tcpClient))
                            {
                                client.SendCommand(new ShutdownCommand());
                            }

                            // Gives the old holder time to run its Stop and release the port
                            // before the next Start.
                            Thread.Sleep(100);
                        }
                    }
                    catch (SocketException)
                    {
                        // We're probably fine
                    }

                    continue;
                }

                break;
            }
        }

        private void OnClientConnected(object tcpClient)
        {
            this.Client = MessageChannel.Create((TcpClient)tcpClient);
            this.Client.CommandReceived += this.OnClientCommandReceived;
            this.Client.ListenDetached();
        }

        private void OnClientCommandReceived(object sender, CommandEventArgs e)
        {
            // Subscribers see every command, Shutdown included, before the server stops.
            OnCommandReceived(e);

            // A newer instance that could not bind the port (see StartListener) asks this one to stop.
            if (e.GetCommand().CommandType == CommandType.Shutdown)
            {
                Stop();
            }
        }

        private void OnClientDisconnected(object sender, EventArgs e)
        {
            OnConnectionLost();
        }

        private void ListenerTaskMethod()
        {
            do
            {
                try
                {
                    // IsBackground false makes this a foreground thread, which keeps the process
                    // running until it ends.
                    Thread currentThread = new Thread(this.OnClientConnected)
                        {
                            IsBackground = false
                        };

                    // Blocks until a client connects; once Kill stops the listener this throws,
                    // the catch swallows it, and the loop condition is checked.
                    TcpClient aClient = _listener.AcceptTcpClient();

                    currentThread.Start(aClient);
                    _threads.Add(currentThread);
                }
                catch (Exception)
                {
                }
            }
            while (!_killed);
        }
    }
}
