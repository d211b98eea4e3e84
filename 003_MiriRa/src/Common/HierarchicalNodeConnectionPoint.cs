/*
 * Builds HierarchicalNodeConnection instances toward or from another point, and raises
 * ConnectionAdded or ConnectionRemoved after the base class has attached or detached a connection.
 * Each operation runs inside a try block. On failure it looks up the involved diagram nodes as
 * IProcessNode for the log message, records the exception and rethrows, so callers still receive
 * the original error.
 */
using System;
using Renravel.Common;
using MiriRa.Process;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
    public class HierarchicalNodeConnectionPoint : DiagramConnectionPoint, IConnectionPointConnectionBuilder
    {
        public event EventHandler<ConnectionChangedEventArgs> ConnectionAdded;

        public event EventHandler<ConnectionChangedEventArgs> ConnectionRemoved;

        public HierarchicalNodeConnectionPoint(IDiagramConnectable connectable, Edge edge)
            : base(connectable, edge)
        {
        }

        public HierarchicalNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection)
            : base(connectable, edge, flowDirection)
        {
        }

        public HierarchicalNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, int index)
            : base(connectable, edge, index)
        {
        }

        /// <summary>
        /// This point becomes the source; the target must be a DiagramConnectionPoint, otherwise
        /// the cast throws InvalidCastException, which is logged here and rethrown.
        /// </summary>
        public virtual IDiagramConnection CreateConnectionTo(IDiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                return new HierarchicalNodeConnection(this, (DiagramConnectionPoint)toConnectionPoint);
            }
            catch (Exception exception)
            {
                // If the connectable is not an IProcessNode, the as cast yields null and the
                // logged message shows null for the node.
                var diagramNode = ExceptionLogger.Try(() => toConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, "creating connection to node [{0}]", diagramNode);
                throw;
            }
        }

        /// <summary>
        /// Mirrors CreateConnectionTo with this point as the destination and the argument cast to
        /// DiagramConnectionPoint as the source.
        /// </summary>
        public virtual IDiagramConnection CreateConnectionFrom(IDiagramConnectionPoint fromConnectionPoint)
        {
            try
            {
                return new HierarchicalNodeConnection((DiagramConnectionPoint)fromConnectionPoint, this);
            }
            catch (Exception exception)
            {
                var diagramNode = ExceptionLogger.Try(() => fromConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, "creating connection from node [{0}]", diagramNode);
                throw;
            }
        }

        public override void AddConnection(IDiagramConnection connection)
        {
            try
            {
                // The event fires only after the base call returns, so handlers see the connection
                // already attached; if the base call throws, no event is raised.
                base.AddConnection(connection);
                // Exceptions thrown by subscribers also land in the catch below and are logged as
                // add failures before being rethrown.
                OnConnectionAdded(new ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                var sourceNode = ExceptionLogger.Try(() => connection.FromConnectionPoint.Connectable as IProcessNode);
                var destinationNode = ExceptionLogger.Try(() => connection.ToConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, "adding connection from source node [{0}] to destination node [{1}]. ", sourceNode, destinationNode);
                throw;
            }
        }

        public override void RemoveConnection(IDiagramConnection connection)
        {
            try
            {
                // Follows the same order as AddConnection: the base removal comes first, then
                // ConnectionRemoved, and subscriber errors are logged as removal failures.
                base.RemoveConnection(connection);
                OnConnectionRemoved(new ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                var sourceNode = ExceptionLogger.Try(() => connection.FromConnectionPoint.Connectable as IProcessNode);
                var destinationNode = ExceptionLogger.Try(() => connection.ToConnectionPoint.Connectable as IProcessNode);
                ExceptionLogger.LogException(exception, "removing connection from source node [{0}] to destination node [{1}]", sourceNode, destinationNode);
                throw;
            }
        }

        public override string ToString()
        {
            return $"ConnectionPoint: {GetType().Name}";
        }

        /// <summary>
        /// With no subscribers the null-conditional invoke does nothing; subclasses can override
        /// this to act before subscribers are notified.
        /// </summary>
        protected virtual void OnConnectionAdded(ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            ConnectionAdded?.Invoke(this, connectionChangedEventArgs);
        }

        protected virtual void OnConnectionRemoved(ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            ConnectionRemoved?.Invoke(this, connectionChangedEventArgs);
        }
    }
}
