/*
 * Acts as a flow-diagram connection point that creates `ViewDiagramNodeConnection` objects, with
 * itself as the source or the target. It raises its own added and removed events after the base
 * class has changed its connection list. Any failure in creating, adding or removing is logged
 * with the process nodes at each end, then rethrown. An internal switch can let new connections
 * start here even when the owning connectable does not allow it.
 */
using System;
using Renravel.Common;
using MiriRa.Process;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.View
{
    public class ViewDiagramNodeConnectionPoint : FlowDiagramConnectionPoint, IConnectionPointConnectionBuilder
    {
        public ViewDiagramNodeConnectionPoint(IDiagramConnectable connectable, Edge edge)
            : base(connectable, edge)
        {
        }

        public ViewDiagramNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection)
            : base(connectable, edge, flowDirection)
        {
        }

        public ViewDiagramNodeConnectionPoint(IDiagramConnectable connectable, Edge edge, int index)
            : base(connectable, edge, index)
        {
        }

        #region Members

        #region IConnectionPointConnectionBuilder

        public event EventHandler<Process.ConnectionChangedEventArgs> ConnectionAdded;

        public event EventHandler<Process.ConnectionChangedEventArgs> ConnectionRemoved;

        /// <summary>
        /// Starts false, so the connectable decides; only `OverrideConnectionOrigination` changes
        /// it.
        /// </summary>
        private bool overrideCanOriginateNewConnections;

        /// <summary>
        /// The override wins when set; otherwise the connectable decides. With no override and a
        /// null `Connectable`, the result is false.
        /// </summary>
        public override bool CanOriginateNewConnections => overrideCanOriginateNewConnections || (Connectable != null && Connectable.CanOriginateNewConnections);

        public virtual IDiagramConnection CreateConnectionTo(IDiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                // This point is the source. A target that is not a `DiagramConnectionPoint` fails
                // the cast and goes through the catch.
                return new ViewDiagramNodeConnection(this, (DiagramConnectionPoint)toConnectionPoint);
            }
            catch (Exception exception)
            {
                // The descriptor is null when the target's connectable is not an `IProcessNode`.
                var toNodeDescriptor = ExceptionLogger.Try(() => (toConnectionPoint.Connectable as Process.IProcessNode));
                ExceptionLogger.LogException(exception, "creating connection to node [{0}]", toNodeDescriptor);
                // A bare `throw` keeps the original stack trace, so callers still see the failure
                // after it is logged.
                throw;
            }
        }

        public virtual IDiagramConnection CreateConnectionFrom(IDiagramConnectionPoint fromConnectionPoint)
        {
            try
            {
                // This is the mirror of `CreateConnectionTo`: here this point is the target.
                return new ViewDiagramNodeConnection((DiagramConnectionPoint)fromConnectionPoint, this);
            }
            catch (Exception exception)
            {
                var fromNodeDescriptor = ExceptionLogger.Try(() => (fromConnectionPoint.Connectable as Process.IProcessNode));
                ExceptionLogger.LogException(exception, "creating connection from node [{0}]", fromNodeDescriptor);
                throw;
            }
        }

        public override void AddConnection(IDiagramConnection connection)
        {
            try
            {
                base.AddConnection(connection);

                // The event fires only after the base call returns. If a handler throws, the
                // connection stays added, but the exception is still logged as an add failure and
                // rethrown.
                OnConnectionAdded(new Process.ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                // Both ends are read from the connection itself, because this point may be either
                // its source or its target.
                var sourceNodeDescriptor = ExceptionLogger.Try(() => (connection.FromConnectionPoint.Connectable as Process.IProcessNode));
                var destinationNodeDescriptor = ExceptionLogger.Try(() => (connection.ToConnectionPoint.Connectable as Process.IProcessNode));
                ExceptionLogger.LogException(exception, "adding connection from source node [{0}] to destination node [{1}]. ", sourceNodeDescriptor, destinationNodeDescriptor);
                throw;
            }
        }

        public override void RemoveConnection(IDiagramConnection connection)
        {
            try
            {
                base.RemoveConnection(connection);

                // As with adding, listeners are told only after the base removal succeeds.
                OnConnectionRemoved(new Process.ConnectionChangedEventArgs(connection));
            }
            catch (Exception exception)
            {
                var sourceNodeDescriptor = ExceptionLogger.Try(() => (connection.FromConnectionPoint.Connectable as Process.IProcessNode));
                var destinationNodeDescriptor = ExceptionLogger.Try(() => (connection.ToConnectionPoint.Connectable as Process.IProcessNode));
                ExceptionLogger.LogException(exception, "removing connection from source node [{0}] to destination node [{1}]", sourceNodeDescriptor, destinationNodeDescriptor);
                throw;
            }
        }

        /// <summary>
        /// Reports the runtime type, so a subclass shows its own name.
        /// </summary>
        public override string ToString() => $"ConnectionPoint: {GetType().Name}";

        #endregion IConnectionPointConnectionBuilder

        #endregion Members

        #region Internal

        /// <summary>
        /// Setting false hands the decision back to the connectable.
        /// </summary>
        internal void OverrideConnectionOrigination(bool canOriginateNewConnections) => overrideCanOriginateNewConnections = canOriginateNewConnections;

        /// <summary>
        /// With no subscribers nothing happens; subclasses can override this to act before or
        /// instead of raising the event.
        /// </summary>
        protected virtual void OnConnectionAdded(Process.ConnectionChangedEventArgs connectionChangedEventArgs) => ConnectionAdded?.Invoke(this, connectionChangedEventArgs);

        protected virtual void OnConnectionRemoved(Process.ConnectionChangedEventArgs connectionChangedEventArgs) => ConnectionRemoved?.Invoke(this, connectionChangedEventArgs);

        #endregion Internal
    }
}
