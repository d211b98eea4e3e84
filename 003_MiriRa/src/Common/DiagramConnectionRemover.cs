/*
 * Removes a list of connections from a diagram model, disposing each one that implements
 * IDisposable before taking it out of the model. ConnectionsRemoved is then raised once for the
 * whole batch. Both arguments are checked with Guard, and any failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
    public class DiagramConnectionRemover : IDiagramConnectionRemover
    {
        public event EventHandler ConnectionsRemoved;

        public void RemoveConnections(IDiagramModel model, IList<IDiagramConnection> connections)
        {
            try
            {
                Guard.NullArgument(model, "model");
                Guard.NullArgument(connections, "connections");

                // An empty list does nothing and raises no event, so listeners only hear about
                // actual removals.
                if (connections.Count > 0)
                {
                    foreach (IDiagramConnection connection in connections)
                    {
                        var disposable = connection as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();

                        model.Connections.Remove(connection);
                    }

                    OnConnectionsRemoved();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing the specified connections");
                throw;
            }
        }

        private void OnConnectionsRemoved()
        {
            if (ConnectionsRemoved != null)
                ConnectionsRemoved(this, EventArgs.Empty);
        }
    }
}
