using System;
using System.Linq;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.Process
{
    /// <summary>
    /// A connection point for ProcessWorld
    /// </summary>
    public class ProcessNodeConnectionPoint : FlowDiagramConnectionPoint, IConnectionPointConnectionBuilder
    {
        /// <summary>
        /// Raised when a connection is added.
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionAdded;

        /// <summary>
        /// Raised when a connection is removed.
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionRemoved;

        public ProcessNodeConnectionPoint(IDiagramConnectable connectable, Edge edge)
            : base(connectable, edge)
        {
        }

        public ProcessNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection)
            : base(connectable, edge, flowDirection)
        {
        }

        public ProcessNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, int index)
            : base(connectable, edge, index)
        {
        }

        /// <summary>
        /// Creates a connection to an IDiagramConnectionPoint.
        /// </summary>
        /// <param name="toConnectionPoint">The connection point to connect to.</param>
        /// <returns>Returns an IDiagramConnection if the connection is successfully created.</returns>
        public virtual IDiagramConnection CreateConnectionTo(IDiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                // The cast fails for a point that is not a DiagramConnectionPoint; the resulting
                // exception is logged below and rethrown, so callers still see it.
                return new ProcessNodeConnection(this, (DiagramConnectionPoint)toConnectionPoint);
            }
            catch (Exception exception)
            {
                // Looking up the node goes through ExceptionLogger.Try so that a failure while
                // describing the node cannot replace the original exception.
                var toNode = ExceptionLogger.Try(() => toConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, $"creating connection to node [{toNode}]");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Creates a connection from an connection point to this connection point.
        /// </summary>
        /// <param name="fromConnectionPoint">The connection point to make a connection from.</param>
        /// <returns>Returns an IDiagramConnection if the connection is successfully created.</returns>
        public virtual IDiagramConnection CreateConnectionFrom(IDiagramConnectionPoint fromConnectionPoint)
        {
            try
            {
                // Mirror of CreateConnectionTo with the roles swapped: the other point becomes the
                // source and this point the destination.
                return new ProcessNodeConnection((DiagramConnectionPoint)fromConnectionPoint, this);
            }
            catch (Exception exception)
            {
                var fromNode = ExceptionLogger.Try(() => fromConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, $"creating connection from node [{fromNode}]");
                throw;
            }
        }

        /// <summary>
        /// Adds a new connection to the collection of connections.
        /// </summary>
        /// <param name="connection">The connection to add.</param>
        public override void AddConnection(IDiagramConnection connection)
        {
            try
            {
                // The base call runs first, so ConnectionAdded fires only after the connection is
                // in the collection; if the base call throws, no event is raised.
                base.AddConnection(connection);
                OnConnectionAdded(new ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                // Either end of the connection may be missing while it is being built, so each
                // node lookup is guarded separately.
                var fromNode = ExceptionLogger.Try(() => connection.FromConnectionPoint.Connectable as IProcessNode);
                var toNode = ExceptionLogger.Try(() => connection.ToConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, $"adding connection from source node [{fromNode}] to destination node [{toNode}]. ");
                throw;
            }
        }

        /// <summary>
        /// Removes the specified connection.
        /// </summary>
        /// <param name="connection">The connection to remove.</param>
        public override void RemoveConnection(IDiagramConnection connection)
        {
            try
            {
                // Removal happens before the event, so handlers see the collection already without
                // the connection.
                base.RemoveConnection(connection);
                OnConnectionRemoved(new ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                var fromNode = ExceptionLogger.Try(() => connection.FromConnectionPoint.Connectable as IProcessNode);
                var toNode = ExceptionLogger.Try(() => connection.ToConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, $"removing connection from source node [{fromNode}] to destination node [{toNode}]");
                throw;
            }
        }

        /// <summary>
        /// Gets the text representation of this object.
        /// </summary>
        public override string ToString()
        {
            // Only the runtime type name is shown, so two points of the same type print
            // identically in log messages.
            return $"ConnectionPoint: {GetType().Name}";
        }

        /// <summary>
        /// Raises the ConnectionAdded event.
        /// </summary>
        /// <param name="connectionChangedEventArgs">The ConnectionChangedEventArgs to pass to the event handlers.</param>
        protected virtual void OnConnectionAdded(ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            // The null-conditional call skips raising when no handler is attached.
            ConnectionAdded?.Invoke(this, connectionChangedEventArgs);
        }

        /// <summary>
        /// Raises the ConnectionRemoved event.
        /// </summary>
        /// <param name="connectionChangedEventArgs">The ConnectionChangedEventArgs to pass to the event handlers.</param>
        protected virtual void OnConnectionRemoved(ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            ConnectionRemoved?.Invoke(this, connectionChangedEventArgs);
        }
    }
}
