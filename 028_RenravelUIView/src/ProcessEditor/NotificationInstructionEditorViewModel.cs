/*
 * Edits a notification page instruction through string properties for the title, message, icon id
 * and name, transition and duration. InitializeNodeEditorViewModel loads them from
 * PageInstructionNode, and PerformCommitChanges writes them back. Each setter raises changing and
 * changed notifications only when the value differs. The constructor registers every editable
 * property with ChangeMonitor. Title, message and duration go onto the node as ExpressionParser
 * results, parsed against the diagram's variable definitions and operating context, and come back
 * as text through Convert.ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Infrastructure.Composition;
using MiriRa.Expression;

namespace Renravel.UI.View.ProcessEditor
{
  public class NotificationInstructionEditorViewModel : PageInstructionEditorViewModelBase, INotificationInstructionEditorViewModel
  {
    #region Fields

    private List<PageInstructionActionDetail> _availableActions;
    private string _transition;
    private string _notificationTitle;
    private string _selectedIconId;
    private string _selectedIconName;
    private string _notificationMessage;
    private string _duration;

    #endregion

    #region Properties

    /// <summary>
    /// The list is built on first access and then cached, so later lookups by ActionName search the
    /// same single Show entry.
    /// </summary>
    public override List<PageInstructionActionDetail> AvailableActions => _availableActions ?? (_availableActions = new List<PageInstructionActionDetail>
    {
      new PageInstructionActionDetail("Show")
      {
        OnSelectAction = () =>
        {
        },
      },
    });

    public string Transition
    {
      get { return _transition; }
      set
      {
        if (_transition == value) return;

        OnPropertyChanging(nameof(Transition));
        _transition = value;
        OnPropertyChanged(() => Transition);
      }
    }

    /// <summary>
    /// Each read builds a new list of the five transition names, so changes to a returned list
    /// never reach other callers.
    /// </summary>
    public List<string> Transitions { get { return new List<string> { "Default", "Fade", "Slide", "SlideLeft", "SlideRight" }; } }

    public string NotificationTitle
    {
      get { return _notificationTitle; }
      set
      {
        if (_notificationTitle == value) return;

        OnPropertyChanging(nameof(NotificationTitle));
        _notificationTitle = value;
        OnPropertyChanged(() => NotificationTitle);
      }
    }

    public string SelectedIconId
    {
      get { return _selectedIconId; }
      set
      {
        if (_selectedIconId == value) return;

        OnPropertyChanging(nameof(SelectedIconId));
        _selectedIconId = value;
        OnPropertyChanged(() => SelectedIconId);
      }
    }

    public string SelectedIconName
    {
      get { return _selectedIconName; }
      set
      {
        if (_selectedIconName == value) return;

        OnPropertyChanging(nameof(SelectedIconName));
        _selectedIconName = value;
        OnPropertyChanged(() => SelectedIconName);
      }
    }

    public string NotificationMessage
    {
      get { return _notificationMessage; }
      set
      {
        if (_notificationMessage == value) return;

        OnPropertyChanging(nameof(NotificationMessage));
        _notificationMessage = value;
        OnPropertyChanged(() => NotificationMessage);
      }
    }

    public string Duration
    {
      get { return _duration; }
      set
      {
        if (_duration == value) return;

        OnPropertyChanging(nameof(Duration));
        _duration = value;
        OnPropertyChanged(() => Duration);
      }
    }

    #endregion

    #region Constructors

    public NotificationInstructionEditorViewModel(INotificationInstructionEditorView view)
      : base(view)
    {
      // A property that is not registered here is not tracked by ChangeMonitor, so any new
      // editable property needs its own line.
      ChangeMonitor.MonitorProperties(this, model => model.Transition);
      ChangeMonitor.MonitorProperties(this, model => model.NotificationMessage);
      ChangeMonitor.MonitorProperties(this, model => model.NotificationTitle);
      ChangeMonitor.MonitorProperties(this, model => model.SelectedIconId);
      ChangeMonitor.MonitorProperties(this, model => model.SelectedIconName);
      ChangeMonitor.MonitorProperties(this, model => model.Duration);
    }

    #endregion

    #region Methods


    protected override void PerformCommitChanges()
    {
      // A null SelectedAction writes a null action name to the node.
      PageInstructionNode.Action = SelectedAction?.ActionName;
      PageInstructionNode.Instruction = Transition;

      // An empty or null message skips the assignment and keeps the node's previous
      // NotificationMessage; for example, clearing the field and committing leaves the old parsed
      // value in place.
      if (!NotificationMessage.IsNullOrEmpty())
        PageInstructionNode.NotificationMessage = ExpressionParser.Current.Parse(NotificationMessage, DiagramContext.VariableDefinitions, DiagramContext.OperatingContext);

      if (!NotificationTitle.IsNullOrEmpty())
        PageInstructionNode.NotificationTitle = ExpressionParser.Current.Parse(NotificationTitle, DiagramContext.VariableDefinitions, DiagramContext.OperatingContext);

      PageInstructionNode.NotificationIconId = SelectedIconId;
      PageInstructionNode.NotificationIconName = SelectedIconName;
      // Unlike title and message, Duration has no emptiness check, so an empty or null value is
      // passed to the parser as it is.
      PageInstructionNode.NotificationDuration = ExpressionParser.Current.Parse(Duration, DiagramContext.VariableDefinitions, DiagramContext.OperatingContext);
    }

    protected override void OnInstructionActionChanged()
    {
    }

    /// <summary>
    /// Load runs only when a node is attached; the fallback below then selects Show.
    /// </summary>
    protected override void InitializeNodeEditorViewModel()
    {
      if (PageInstructionNode != null)
      {
        // A stored action name that matches no available action leaves SelectedAction null at this
        // point.
        SelectedAction = AvailableActions.FirstOrDefault(o => o.ActionName == PageInstructionNode.Action);
        Transition = PageInstructionNode.Instruction;
        // Convert.ToString returns an empty string for a null expression, so the loaded message,
        // title and duration fields start empty rather than null.
        NotificationMessage = Convert.ToString(PageInstructionNode.NotificationMessage);
        NotificationTitle = Convert.ToString(PageInstructionNode.NotificationTitle);
        SelectedIconId = PageInstructionNode.NotificationIconId;
        SelectedIconName = PageInstructionNode.NotificationIconName;
        Duration = Convert.ToString(PageInstructionNode.NotificationDuration);
      }

      // Covers both a missing node and an unmatched stored action, so the editor starts with Show
      // selected.
      if (SelectedAction == null)
      {
        SelectedAction = AvailableActions.FirstOrDefault(action => action.ActionName == "Show");
      }
    }

    #endregion
  }
}
