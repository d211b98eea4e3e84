/*
 * Builds a connection between two connection points, adds it to the diagram's connection list and
 * announces it through ConnectionCreated. It also decides whether a drag may end on a drop target.
 * Failures in either method are logged with the points involved and rethrown.
 */
using System;
using Renravel.Common;
using MiriRa.Process;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
    public class DiagramConnectionBuilder : IDiagramConnectionBuilder
    {
        public event EventHandler<DiagramConnectionCreatedEventArgs> ConnectionCreated;

        public void CreateConnection(IDiagramModel diagram, IDiagramConnectionPoint fromConnectionPoint, IDiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                // Joining a point to itself, or joining two points on the same connectable item,
                // makes no connection. This check runs only when both points are given.
                if (fromConnectionPoint != null && toConnectionPoint != null)
                    if (fromConnectionPoint == toConnectionPoint || fromConnectionPoint.Connectable == toConnectionPoint.Connectable)
                        return;

                // Only a source point that can build connections itself produces one. Any other
                // source, including null, leaves the diagram unchanged and raises no event.
                var connectionBuilder = fromConnectionPoint as IConnectionPointConnectionBuilder;
                if (connectionBuilder != null)
                {
                    IDiagramConnection newDiagramConnection = connectionBuilder.CreateConnectionTo(toConnectionPoint);
                    newDiagramConnection.ZOrder = 100;
                    diagram.Connections.Add(newDiagramConnection);

                    if (ConnectionCreated != null)
                        ConnectionCreated(this, new DiagramConnectionCreatedEventArgs(diagram, newDiagramConnection));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating connection from point [{0}] to point [{1}]", fromConnectionPoint, toConnectionPoint);
                throw;
            }
        }

        public bool CanCreateConnection(IDiagramModel diagram, IDiagramConnectionPoint connectionPoint, ConnectionDropTarget dropTarget)
        {
            try
            {
                // A drop is refused only when the target's point is the same point the drag
                // started from. Having no target at all counts as allowed.
                return dropTarget == null || dropTarget.ConnectionPoint != connectionPoint;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether a connection from point [{0}] to point [{1}] is valid", connectionPoint, dropTarget);
                throw;
            }
        }
    }
}
