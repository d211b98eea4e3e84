using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using Mindscape.WpfDiagramming;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace MiriRa.Process {
  /// <summary>
  ///   Represents an event data lookup node in a process diagram.
  /// </summary>
  public sealed class EventDataLookupNode : DataLookupNode {

    private IExpression _uiEventVariable;
    private LookupMode _lookupMode;

    /// <inheritdoc/>
    public override string FriendlyName => "Event Data Lookup";

    /// <inheritdoc/>
    public override string DefaultNodeText {
      get {
        // Without a target variable there is nothing to describe, so the generic name is shown.
        if (TargetVariable.IsNullOrEmpty()) {
          return FriendlyName;
        }

        // Example: result type "Value", target "Total", mode "Before" and event "Save" produce
        // "Load value Total before Save event" plus the criteria value.
        return string.Format(
            "Load {0} {1} {2} {3} event {4}",
            ResultType.RetrieveFriendlyName().ToLower(),
            TargetVariable.RetrieveFriendlyName(false),
            Convert.ToString(LookupMode).ToLower(),
            UiEventVariable,
            RetrieveCriteriaValue());
      }
    }
    /// <summary>
    ///   Gets or sets the UI event name or expression that will return the
    ///   UI event name.
    /// </summary>
    public IExpression UiEventVariable {
      get => _uiEventVariable;
      set {
        // Equals handles null on either side, so clearing an unset value raises no notifications.
        if (Equals(
            objA: _uiEventVariable,
            objB: value)) {
          return;
        }

        _uiEventVariable = value;
        // The node text is built from this value, so it is refreshed too.
        OnPropertyChanged(nameof(DefaultNodeText));
        OnPropertyChanged(nameof(UiEventVariable));
      }
    }

    /// <summary>
    ///   Gets or sets the <see cref="LookupMode"/>.
    /// </summary>
    public LookupMode LookupMode {
      get => _lookupMode;
      set {
        if (_lookupMode == value) {
          return;
        }

        _lookupMode = value;
        // The mode appears lower-cased in the node text, so the text is refreshed too.
        OnPropertyChanged(nameof(DefaultNodeText));
        OnPropertyChanged(nameof(LookupMode));
      }
    }

    /// <summary>
    /// Intializes a new instance of the <see cref="EventDataLookupNode"/> class.
    /// </summary>
    public EventDataLookupNode(
        IProcessDiagramContext diagramContext)
        : base(diagramContext) {
      // Only this constructor creates connection points; the parameterless one leaves them to
      // whoever fills the node later.
      CreateConnectionPoints();
    }


    /// <summary>
    /// Intializes a new instance of the <see cref="EventDataLookupNode"/> class.
    /// </summary>
    public EventDataLookupNode() { }

    /// <inheritdoc/>
    public override void Accept(
        IProcessNodeVisitor processNodeVisitor) {
      try {
        // Visitor failures are logged with this node's description, then rethrown.
        processNodeVisitor.Visit(this);
      } catch (Exception exception) {
        ExceptionLogger.LogException(
            exception,
            "processing [{0}]",
            this);
        throw;
      }
    }
  }
}
