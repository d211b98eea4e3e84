/*
 * Models one outgoing branch of a decision node, labelled "Yes" or "No" through Data. Both
 * constructors call Initialize, and the connection point calls it again when the connection is
 * added. Initialize turns an undefined branch type into IfBranch, or into ElseBranch if another
 * outbound boolean connection of the same node is already IfBranch. Setting BranchType afterwards,
 * as the serializer and CloneConnection do, overrides that choice and refreshes Data.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
  public class BooleanDecisionProcessNodeConnection : ProcessNodeConnection
  {
    /// <summary>
    /// The decision node this connection leaves from. It is set only by Initialize, and only when
    /// the source is a DecisionNode.
    /// </summary>
    private DecisionNode _decisionNode;
    private BooleanDecisionBranchType _branchType;

    public BooleanDecisionBranchType BranchType
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this._branchType;
      [MethodImpl(MethodImplOptions.NoInlining)] set
      {
        // An unchanged value returns before any notification, so listeners see no empty change.
        if (this._branchType == value)
          return;
        this.OnPropertyChanging(new PropertyChangingEventArgs(nameof (BranchType)));
        this._branchType = value;
        // Data is refreshed before PropertyChanged, so handlers already see the matching
        // "Yes"/"No" label.
        this.SetBooleanData();
        this.OnPropertyChanged(nameof (BranchType));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BooleanDecisionProcessNodeConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint)
      : base(fromConnectionPoint, toConnectionPoint)
    {
      this.Initialize(fromConnectionPoint);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BooleanDecisionProcessNodeConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint, IList<DiagramConnectionSegment> segments)
      : base(fromConnectionPoint, toConnectionPoint, segments)
    {
      this.Initialize(fromConnectionPoint);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString() => string.Format("{0}, BranchType: {1}", base.ToString(), this.BranchType);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override IProcessNodeConnection CloneConnection()
    {
      try
      {
        // The constructor's Initialize may guess a different branch, and the BranchType
        // initializer then restores the original's. For example, cloning an IfBranch connection
        // makes the constructor find the original as an existing IfBranch and pick ElseBranch, and
        // the initializer sets it back to IfBranch.
        return new BooleanDecisionProcessNodeConnection(this.FromConnectionPoint, this.ToConnectionPoint)
        {
          PreviousFromConnectionPoint = this.PreviousFromConnectionPoint,
          PreviousToConnectionPoint = this.PreviousToConnectionPoint,
          BranchType = this.BranchType,
          _decisionNode = this._decisionNode
        };
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "cloning connection [{0}]", new object[1]
        {
          this
        });
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Initialize(IDiagramConnectionPoint fromConnectionPoint)
    {
      // The method returns when there is no source, when the source is not a DecisionNode, or when
      // the connection is already bound to that same node. A different decision node rebinds the
      // connection.
      if (fromConnectionPoint == null || !(fromConnectionPoint.Connectable is DecisionNode connectable) || this._decisionNode != null && this._decisionNode == fromConnectionPoint.Connectable)
        return;
      this._decisionNode = (DecisionNode) fromConnectionPoint.Connectable;
      // Only an undefined type is chosen here. An existing type is kept even when the connection
      // is rebound to another node.
      if (this._branchType == BooleanDecisionBranchType.Undefined)
      {
        this._branchType = BooleanDecisionBranchType.IfBranch;
        // For example, the node's first boolean connection finds no IfBranch and becomes "Yes",
        // and the second finds the first and becomes "No". A third also becomes ElseBranch.
        // Excluding this connection stops it from matching itself.
        if (Enumerable.OfType<BooleanDecisionProcessNodeConnection>(this._decisionNode.OutboundConnections).FirstOrDefault<BooleanDecisionProcessNodeConnection>(connection => connection.BranchType == BooleanDecisionBranchType.IfBranch && connection != this) != null)
          this._branchType = BooleanDecisionBranchType.ElseBranch;
      }
      this.SetBooleanData();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetBooleanData() => this.Data = this._branchType == BooleanDecisionBranchType.IfBranch ? "Yes" : "No";
  }
}
