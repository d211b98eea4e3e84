/*
 * CommandChannel carries commands over a TCP connection. Each outgoing command is serialized to
 * XML and written as a CompressedText frame, and incoming frames are parsed back into commands and
 * raised through CommandReceived. A three-second timer sends keep-alives and closes the channel
 * once no activity has been recorded for more than ten seconds. The public constructor connects
 * and starts reading at once, while Create wraps an existing client and waits for ListenDetached
 * before reading. Dispose, I/O failures and protocol errors all end in Close, which also releases
 * WaitForClose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Debugging;
using Events;
using Messaging;

namespace Transport
{
    internal sealed class CommandChannel : IDisposable
    {
        private readonly TcpClient client;
        /// <summary>
        /// Close signals this event, and WaitForClose blocks on it until the channel is torn down.
        /// </summary>
        private readonly ManualResetEvent manualResetEvent;
        private bool disposed;
        private Timer timer;
        /// <summary>
        /// Initialize and RecordActivity set this value, and TimerCallback compares it with the
        /// clock to detect an idle remote end.
        /// </summary>
        private DateTime lastCommandTime;
        private NetworkStream stream;

        public event EventHandler Disconnected;

        public event EventHandler<CommandEventArgs> CommandReceived;

        public event EventHandler ProtocolError;

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public CommandChannel(string host, int port)
        {
            manualResetEvent = new ManualResetEvent(false);
            client = new TcpClient();

            Connect(host, port);
        }

        public void Connect(string host, int port)
        {
            try
            {
                // A connection failure surfaces as CommunicationChannelConnectionFailedException,
                // with the socket error as its inner exception. The timer and the reader start
                // only after a successful connect.
                client.Connect(host, port);
            }
            catch (SocketException e)
            {
                throw new CommunicationChannelConnectionFailedException(e.Message, e);
            }

            Initialize(client);
            BeginReadFromStream();
        }

        /// <summary>
        /// This constructor does not set the client field, so for channels made by Create, Close
        /// closes only the stream. Its timer starts here, but reading waits for ListenDetached.
        /// </summary>
        private CommandChannel(TcpClient client)
        {
            // create new object from an existing client suposedly originating from remote
            manualResetEvent = new ManualResetEvent(false);

            Initialize(client);
        }

        public void Dispose()
        {
            Close();
        }

        public void WaitForClose()
        {
            manualResetEvent.WaitOne();
        }

        public void Close()
        {
            if (disposed == false)
            {
                // The flag is set first, so later calls to Close do nothing, and Send and
                // BeginReadFromStream stop working from this point.
                disposed = true;

                // Change(-1, -1) stops further callbacks before the timer is disposed.
                timer.Change(-1, -1);
                timer.Dispose();
                stream.Close();

                if (client != null)
                {
                    client.Close();
                }

                if (Disconnected != null)
                {
                    foreach (var @delegate in Disconnected.GetInvocationList())
                    {
                        Delegate.RemoveAll(Disconnected, @delegate);
                    }
                }

                if (CommandReceived != null)
                {
                    foreach (var @delegate in CommandReceived.GetInvocationList())
                    {
                        Delegate.RemoveAll(CommandReceived, @delegate);
                    }
                }

                // This releases any thread blocked in WaitForClose.
                manualResetEvent.Set();
            }
        }

        public void RecordActivity()
        {
            lastCommandTime = DateTime.Now;
        }

        internal static CommandChannel Create(TcpClient tcpClient)
        {
            return new CommandChannel(tcpClient);
        }

        public void OnDisconnected(EventHandler handler)
        {
            Disconnected += handler;
        }

        public void OnProtocolError(EventHandler handler)
        {
            ProtocolError += handler;
        }

        /// <summary>
        /// A channel made by Create reads only from here on, so handlers are in place before the
        /// first command arrives.
        /// </summary>
        public void ListenDetached()
        {
            BeginReadFromStream();
        }

        internal void SendCommand(ICommand command)
        {
            Send(command);
        }

        /// <summary>
        /// Answers the remote keep-alive, which also counts as its activity.
        /// </summary>
        public void SendKeepAlive()
        {
            RecordActivity();
            Send(new KeepAliveCommand());
        }

        internal void Send(ICommand command)
        {
            // Once the channel is closed, commands are dropped without notice.
            if (disposed)
            {
                return;
            }

            try
            {
                var serializedData = SerializeCommandToXml(command);
                var constructedCommand = new CompressedText(serializedData);

                constructedCommand.Write(stream);
            }
            catch (SocketException)
            {
                // A socket or I/O failure means the connection is gone, so listeners are notified
                // and the channel closes. An ObjectDisposedException means the stream was already
                // closed, so it is ignored.
                NotifyClientDisconnected();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (IOException)
            {
                NotifyClientDisconnected();
            }
        }

        private static string SerializeCommandToXml(ICommand command)
        {
            using (var writer = new StringWriter(new StringBuilder()))
            {
                var settings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true };
                using (var xmlWriter = XmlWriter.Create(writer, settings))
                {
                    // The XmlWriter is disposed before the text is read, which flushes it; reading
                    // inside the inner using could return incomplete XML.
                    command.Serialize().WriteTo(xmlWriter);
                }

                // Convert.ToString calls StringWriter.ToString, which returns the text written so
                // far.
                return Convert.ToString(writer);
            }
        }

        private void RaiseConnectionLost()
        {
            var handler = Disconnected;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCommandReceived(ICommand command)
        {
            var handler = CommandReceived;
            if (handler != null)
            {
                handler(this, new CommandEventArgs(command));
            }
        }

        private void Initialize(TcpClient c)
        {
            stream = c.GetStream();
            lastCommandTime = DateTime.Now;

            // The timer first fires three seconds after setup and then every three seconds.
            timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
        }

        private void BeginReadFromStream()
        {
            if (disposed)
            {
                return;
            }

            var buffer = new byte[1024];
            try
            {
                // A zero-length read consumes no data. It only completes once the stream is
                // readable or closed, and ReceiveCallback then reads whole frames itself.
                stream.BeginRead(buffer, 0, 0, ReceiveCallback, null);
            }
            catch (SocketException)
            {
                NotifyClientDisconnected();
            }
            catch (IOException)
            {
                NotifyClientDisconnected();
            }
        }

        private void NotifyClientDisconnected()
        {
            // Disconnected is raised before Close tears down the timer and the stream.
            RaiseConnectionLost();
            Close();
        }

        private void TimerCallback(object o)
        {
            // For example, with the last activity at 0 s, the ticks at 3, 6 and 9 s send
            // keep-alives and the tick at 12 s closes the channel. The keep-alives sent here do
            // not update lastCommandTime; only RecordActivity does.
            if (DateTime.Now - lastCommandTime > TimeSpan.FromSeconds(10))
            {
                // remote connection idle too long
                NotifyClientDisconnected();

                return;
            }

            // keep connection alive
            Send(new KeepAliveCommand());
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                stream.EndRead(ar);

                // the empty read also ends when the remote end has closed: then nothing is left to read
                if (!stream.DataAvailable)
                {
                    NotifyClientDisconnected();
                    return;
                }

                // parse command from data and invoke event if succesful
                while (stream.DataAvailable)
                {
                    // Each pass reads one whole frame, so several commands that arrived together
                    // are handled in a single callback.
                    var rawCommand = CompressedText.Read(stream).GetContent();
                    var commandDocument = XDocument.Parse(rawCommand);
                    var command = Command.Deserialize(commandDocument);

                    // Frames that Command.Deserialize turns into null are skipped without raising
                    // an event.
                    if ( command != null )
                    {
                        RaiseCommandReceived(command);
                    }
                }

                // The next read is armed only after every available frame has been handled, so
                // frames are processed in arrival order.
                BeginReadFromStream();
            }
            catch (SocketException)
            {
                NotifyClientDisconnected();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (IOException)
            {
                NotifyClientDisconnected();
            }
            catch (Exception e) when (e is XmlException || e is ArgumentException || e is FormatException || e is InvalidCastException || e is InvalidDataException || e is TargetInvocationException)
            {
                // the remote end sent a frame that is no command: the stream can't be followed any further
                ProtocolError?.Invoke(this, EventArgs.Empty);
                // A malformed frame raises ProtocolError rather than Disconnected, and then closes
                // the channel.
                Close();
            }
        }
    }
}

namespace Debugging
{
    /// <summary>
    /// The protected serialization constructor lets this exception, marked [Serializable], be
    /// rebuilt by formatter-based serialization.
    /// </summary>
    [Serializable]
    public class CommunicationChannelConnectionFailedException : Exception
    {
        public CommunicationChannelConnectionFailedException(string message, Exception innerException) : base(message, innerException)
        {    
        }

        protected CommunicationChannelConnectionFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
