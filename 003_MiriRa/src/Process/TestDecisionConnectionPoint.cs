/*
 * Connection point that starts test-decision connections: drawing from it creates a
 * TestDecisionProcessNodeConnection, and when such a connection leaving this point is added, it is
 * initialized against its source so it gets a branch type.
 */
using System;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process {
  public class TestDecisionConnectionPoint : ProcessNodeConnectionPoint {
    public TestDecisionConnectionPoint(
        IDiagramConnectable connectable,
        Edge edge)
        : base(connectable, edge) { }

    public TestDecisionConnectionPoint(
        IDiagramConnectable connectable,
        Edge edge,
        ConnectionPointDirection flowDirection)
        : base(connectable, edge, flowDirection) { }

    public TestDecisionConnectionPoint(
        IDiagramConnectable connectable,
        Edge edge,
        int index)
        : base(connectable, edge, index) { }

    public override IDiagramConnection CreateConnectionTo(
        IDiagramConnectionPoint toConnectionPoint) {
      try {
        // The target must be a DiagramConnectionPoint; any other implementation fails the cast,
        // which is logged and rethrown.
        return new TestDecisionProcessNodeConnection(
            this,
            (DiagramConnectionPoint) toConnectionPoint);
      } catch (Exception exception) {
        // The target node is looked up only to name it in the log message.
        var processNode = ExceptionLogger.Try(
            () => toConnectionPoint.Connectable as IProcessNode);
        ExceptionLogger.LogException(
            exception,
            "creating test decision connection to node [{0}]",
            processNode);
        throw;
      }
    }

    protected override void OnConnectionAdded(
        ConnectionChangedEventArgs connectionChangedEventArgs) {
      // Only outgoing test-decision connections are initialized; incoming ones and other
      // connection types go straight to the base handler.
      if (connectionChangedEventArgs.DiagramConnection
              .FromConnectionPoint ==
          this &&
          connectionChangedEventArgs.DiagramConnection is
              TestDecisionProcessNodeConnection
              testDecisionProcessNodeConnection) {
        testDecisionProcessNodeConnection.Initialize(
            connectionChangedEventArgs.DiagramConnection
                .FromConnectionPoint);
      }
      base.OnConnectionAdded(connectionChangedEventArgs);
    }
  }
}
