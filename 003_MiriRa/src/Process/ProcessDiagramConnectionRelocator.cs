/*
 * Controls how the end of an existing process diagram connection is dragged onto another
 * connectable. CanRelocateConnection lets the target end move freely but only lets a process node
 * connection's source end drop back onto its previous connectable. RelocateConnection assigns the
 * new endpoints and then raises ConnectionRelocated. UndoRelocation removes the connection and,
 * for a ProcessNodeConnection, adds a clone wired to the old endpoints. Each method logs an
 * exception with the objects involved before rethrowing it.
 */
using System;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// Provides a mechanism for relocating a connection from one node to another.
    /// </summary>
    public class ProcessDiagramConnectionRelocator : IDiagramConnectionRelocator
    {
        /// <summary>
        /// Raised when a connection is relocated.
        /// </summary>
        public event EventHandler<ProcessDiagramConnectionRelocatedEventArgs> ConnectionRelocated;
        public bool CanRelocateConnection(IDiagramModel diagram, IDiagramConnection connection, IDiagramConnectionPoint connectionPoint, ConnectionDropTarget dropTarget)
        {
            try
            {
                var processNodeConnection = connection as IProcessNodeConnection;
                // Only a drop of the source end of an IProcessNodeConnection is restricted. A null
                // drop target, another connection type or a target-end drop falls through to true.
                if (dropTarget != null
                    && processNodeConnection != null
                    && dropTarget.ConnectionEnd == ConnectionEnd.Source)
                {
                    // When no previous source point is recorded, the source end cannot be moved at
                    // all.
                    return processNodeConnection.PreviousFromConnectionPoint != null
                        && dropTarget.Connectable == processNodeConnection.PreviousFromConnectionPoint.Connectable;
                }
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"determining whether connection [{connection}] can be relocated to node [{dropTarget}]");
                throw;
            }          
        }

        /// <summary>
        /// Moves a connection from one node to another.
        /// </summary>
        public void RelocateConnection(ConnectionRelocationInfo info)
        {          
            try
            {
                if (info == null)
                {
                    throw new ArgumentNullException(nameof(info), "Can not relocate a connection based on null ConnectionRelocationInfo.");
                }

                // Both endpoints are reassigned even when only one end was dragged, so info must
                // carry the intended point for each end; subscribers are notified only afterwards.
                info.Connection.FromConnectionPoint = info.NewSource;
                info.Connection.ToConnectionPoint = info.NewDestination;

                ConnectionRelocated?.Invoke(this, new ProcessDiagramConnectionRelocatedEventArgs(info));
            }
            catch (Exception exception)
            {
                // Values are read through ExceptionLogger.Try because info itself may be null
                // here, when the ArgumentNullException above is the exception being logged.
                var connection = ExceptionLogger.Try(() => info.Connection);
                var source = ExceptionLogger.Try(() => info.NewSource);
                var destination = ExceptionLogger.Try(() => info.NewDestination);

                var message = $"relocating connection [{connection}] to source node [{source}] and destination node [{destination}].";
                ExceptionLogger.LogException(exception, message);
                throw;
            }
        }

        /// <summary>
        /// Undos the relocation of a connection.
        /// </summary>
        public void UndoRelocation(ConnectionRelocationInfo info)
        {
            try
            {
                if (info == null)
                {
                    throw new ArgumentNullException(nameof(info), "Can not relocate a connection based on null ConnectionRelocationInfo.");
                }

                var diagram = info.Connection.Diagram;
                var processNodeConnection = info.Connection as ProcessNodeConnection;

                // The connection is removed in every case. One that is not a ProcessNodeConnection
                // is never re-added, so undoing leaves it out of the diagram.
                diagram.Connections.Remove(info.Connection);

                if (processNodeConnection != null)
                {
                    // A clone carrying the old endpoints is added instead of the removed object.
                    // An old source or destination that is not a DiagramConnectionPoint becomes
                    // null through the as casts.
                    var connectionClone = processNodeConnection.CloneConnection();
                    connectionClone.FromConnectionPoint = info.OldSource as DiagramConnectionPoint;
                    connectionClone.ToConnectionPoint = info.OldDestination as DiagramConnectionPoint;
                    diagram.Connections.Add(connectionClone);
                }
            }
            catch (Exception exception)
            {
                var connection = ExceptionLogger.Try(() => info.Connection);
                var source = ExceptionLogger.Try(() => info.OldSource);
                var destination = ExceptionLogger.Try(() => info.OldDestination);

                var message = $"reverting connection [{connection}] back to source node [{source}] and destination node [{destination}].";
                ExceptionLogger.LogException(exception, message);
                throw;
            }
        }
    }
}
