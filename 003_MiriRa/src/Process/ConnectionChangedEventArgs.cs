/*
 * Carries the connection involved in a connection notification, such as the one
 * BooleanDecisionConnectionPoint.OnConnectionAdded inspects to find connections that start at
 * itself. The connection is set only by the constructor and cannot be replaced afterwards.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
  public class ConnectionChangedEventArgs : EventArgs
  {
    private IDiagramConnection _diagramConnection;

    public IDiagramConnection DiagramConnection
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this._diagramConnection;
      [MethodImpl(MethodImplOptions.NoInlining)] private set => this._diagramConnection = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ConnectionChangedEventArgs(IDiagramConnection diagramConnection)
    {
      this.DiagramConnection = diagramConnection;
    }
  }
}
