/*
 * Makes each new outgoing connection from a decision node's connection point a
 * BooleanDecisionProcessNodeConnection. When a connection starting here is added, it passes this
 * point to that connection's Initialize so the connection can pick its branch type. A failure
 * while creating a connection is logged with the target node as context and then rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
  public class BooleanDecisionConnectionPoint : ProcessNodeConnectionPoint
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BooleanDecisionConnectionPoint(IDiagramConnectable connectable, Edge edge)
      : base(connectable, edge)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BooleanDecisionConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection)
      : base(connectable, edge, flowDirection)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BooleanDecisionConnectionPoint(IDiagramConnectable connectable, Edge edge, int index)
      : base(connectable, edge, index)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override IDiagramConnection CreateConnectionTo(IDiagramConnectionPoint toConnectionPoint)
    {
      try
      {
        // The cast to DiagramConnectionPoint throws InvalidCastException for any other
        // IDiagramConnectionPoint implementation, and the catch below logs that.
        return new BooleanDecisionProcessNodeConnection(this, (DiagramConnectionPoint) toConnectionPoint);
      }
      catch (Exception ex)
      {
        // The node is only context for the log message and is null when the connectable is not an
        // IProcessNode.
        IProcessNode processNode = ExceptionLogger.Try<IProcessNode>(() => toConnectionPoint.Connectable as IProcessNode);
        ExceptionLogger.LogException(ex, "creating boolean decision connection to node [{0}]", new object[1]
        {
          processNode
        });
        // A bare throw rethrows the original exception with its stack trace intact.
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnConnectionAdded(ConnectionChangedEventArgs connectionChangedEventArgs)
    {
      // Only boolean decision connections that start at this point are initialized, and
      // connections ending here go straight to the base handler. Initialize returns early when the
      // connection is already bound to this node, so repeating it after the constructor is
      // harmless.
      if (connectionChangedEventArgs.DiagramConnection.FromConnectionPoint == this && connectionChangedEventArgs.DiagramConnection is BooleanDecisionProcessNodeConnection connection)
        connection.Initialize(connectionChangedEventArgs.DiagramConnection.FromConnectionPoint);
      base.OnConnectionAdded(connectionChangedEventArgs);
    }
  }
}
