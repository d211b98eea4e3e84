/*
 * Connection leaving a test decision node that carries a TestResultType branch and mirrors its
 * friendly name into Data. When first tied to a TestDecisionNode source with no branch yet, it
 * takes AreAllTrue unless a sibling already holds it, then AreAllFalse, and IsInconclusive when
 * both are taken. Both constructors, the connection point's OnConnectionAdded and the XML
 * serializer reach Initialize or the BranchType setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process {
  public class TestDecisionProcessNodeConnection
      : ProcessNodeConnection {
    private TestResultType _testResultType;
    private TestDecisionNode _testDecisionSource;

    public TestResultType BranchType {
      get => _testResultType;
      set {
        if (_testResultType == value) {
          return;
        }

        // Changing is raised before the field moves and Changed after Data is refreshed, so
        // listeners see the old value first, then both new values.
        OnPropertyChanging(new PropertyChangingEventArgs(
                               nameof(BranchType)));
        _testResultType = value;
        SetQualityAssuranceData();
        OnPropertyChanged(nameof(BranchType));
      }
    }

    public TestDecisionProcessNodeConnection(
        DiagramConnectionPoint fromConnectionPoint,
        DiagramConnectionPoint toConnectionPoint)
        : base(
            fromConnectionPoint,
            toConnectionPoint) {
      Initialize(fromConnectionPoint: fromConnectionPoint);
    }

    public TestDecisionProcessNodeConnection(
        DiagramConnectionPoint fromConnectionPoint,
        DiagramConnectionPoint toConnectionPoint,
        IList<DiagramConnectionSegment> segments)
        : base(
            fromConnectionPoint,
            toConnectionPoint,
            segments) {
      Initialize(fromConnectionPoint: fromConnectionPoint);
    }

    public override string ToString() =>
        $"{base.ToString()}, BranchType: {BranchType}";

    public override IProcessNodeConnection CloneConnection() {
      try {
        // The constructor runs Initialize first and may pick a default branch from the original's
        // siblings; the initializer then sets BranchType and the source field to match this
        // connection.
        return new TestDecisionProcessNodeConnection(
            FromConnectionPoint,
            ToConnectionPoint) {
          PreviousFromConnectionPoint = PreviousFromConnectionPoint,
          PreviousToConnectionPoint = PreviousToConnectionPoint,
          BranchType = BranchType,
          _testDecisionSource = _testDecisionSource
        };
      } catch (Exception exception) {
        ExceptionLogger.LogException(
            exception,
            "cloning the connection [{0}]",
            this);
        throw;
      }
    }

    internal void Initialize(
        IDiagramConnectionPoint fromConnectionPoint) {
      if (fromConnectionPoint != null &&
          fromConnectionPoint.Connectable is
              TestDecisionNode) {
        // Runs only for a new or changed source node, so calling Initialize again for the same
        // node keeps the existing branch.
        if (_testDecisionSource == null ||
            _testDecisionSource !=
            fromConnectionPoint.Connectable) {
          _testDecisionSource = (TestDecisionNode) fromConnectionPoint.Connectable;
          if (_testResultType == TestResultType.None) {
            // The field is set directly, so no BranchType change events fire; only Data is
            // announced below.
            _testResultType = TestResultType.AreAllTrue;
            // Example: if a sibling already has AreAllTrue and none has AreAllFalse, this
            // connection becomes AreAllFalse; if both exist, IsInconclusive; if neither or only
            // AreAllFalse exists, it stays AreAllTrue.
            var outboundTrueTestDecisionConnection =
                _testDecisionSource.OutboundConnections
                    .OfType<TestDecisionProcessNodeConnection>()
                    .FirstOrDefault(
                        o => o != this &&
                             o._testResultType ==
                             TestResultType.AreAllTrue);
            var outboundFalseTestDecisionConnection =
                _testDecisionSource.OutboundConnections
                    .OfType<TestDecisionProcessNodeConnection>()
                    .FirstOrDefault(
                        o => o != this &&
                             o._testResultType ==
                             TestResultType.AreAllFalse);
            if (outboundTrueTestDecisionConnection != null &&
                outboundFalseTestDecisionConnection == null) {
              _testResultType = TestResultType.AreAllFalse;
            } else if (outboundFalseTestDecisionConnection != null &&
                       outboundTrueTestDecisionConnection != null) {
              _testResultType = TestResultType.IsInconclusive;
            }
          }

          SetQualityAssuranceData();
        }
      }
    }

    private void SetQualityAssuranceData() {
      Data = EnumFriendlyNameRetriever.RetrieveFriendlyName(
          _testResultType);
      OnPropertyChanged(nameof(Data));
    }
  }
}
