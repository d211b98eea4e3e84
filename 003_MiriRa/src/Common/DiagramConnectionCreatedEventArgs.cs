/*
 * Carries the diagram and the connection just added to it, for handlers of
 * DiagramConnectionBuilder's ConnectionCreated event.
 */
using System;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
    public class DiagramConnectionCreatedEventArgs : EventArgs
    {
        public IDiagramModel Diagram { get; set; }
        public IDiagramConnection DiagramConnection { get; set; }

        public DiagramConnectionCreatedEventArgs(IDiagramModel diagram, IDiagramConnection diagramConnection)
        {
            Diagram = diagram;
            DiagramConnection = diagramConnection;
        }
    }
}
