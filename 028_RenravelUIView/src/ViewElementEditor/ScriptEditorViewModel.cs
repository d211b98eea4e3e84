/*
 * Collects script text and a group for a view element definition and, on commit, adds them as a
 * script resource to that definition's referenced resources. The OK command is enabled only when
 * both values are non-blank, and each setter asks the command to re-check that rule.
 * ViewElementDefinition must be set before committing, because the commit dereferences it and its
 * library definition.
 */
using System;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.View;

namespace Renravel.UI.View.ViewElementEditor
{
  public class ScriptEditorViewModel : DataEditorViewModel, IScriptEditorViewModel
  {
    private string group;
    private string script;
    private IViewElementDefinition viewElementDefinition;
    public IViewElementDefinition ViewElementDefinition
    {
      get
      {
        return this.viewElementDefinition;
      }
      set
      {
        if (object.Equals(this.viewElementDefinition, value))
          return;
        this.OnPropertyChanging("ViewElementDefinition");
        this.viewElementDefinition = value;
        this.OnPropertyChanged("ViewElementDefinition");
      }
    }
    public string Group
    {
      get
      {
        return this.group;
      }
      set
      {
        if (string.Equals(this.group, value, StringComparison.Ordinal))
          return;
        // IsComponent is derived from Group, so its changing and changed notifications are raised
        // together with Group's.
        this.OnPropertyChanging("IsComponent");
        this.OnPropertyChanging("Group");
        this.group = value;
        this.OnPropertyChanged("IsComponent");
        this.OnPropertyChanged("Group");
        this.OkButtonCommand.RaiseCanExecuteChanged();
      }
    }
    public string Script
    {
      get
      {
        return this.script;
      }
      set
      {
        if (string.Equals(this.script, value, StringComparison.Ordinal))
          return;
        this.OnPropertyChanging("Script");
        this.script = value;
        this.OnPropertyChanged("Script");
        this.OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    private bool IsComponent
    {
      get
      {
        // An exact, case-sensitive match: "View/Scripts" counts as a component, while
        // "view/scripts" or "View/Scripts/" do not.
        return this.Group == "View/Scripts";
      }
    }

    public ScriptEditorViewModel(IScriptEditorView view)
      : base(view)
    {
    }

    protected override bool CanExecuteOkCommand()
    {
      // For example, Script "alert()" with Group "  " disables OK, because a whitespace-only group
      // counts as blank.
      if (!string.IsNullOrWhiteSpace(this.Script))
        return !string.IsNullOrWhiteSpace(this.Group);
      return false;
    }

    protected override void PerformCommitChanges()
    {
      // The group goes to exactly one slot: for "View/Scripts" it is passed as the fourth argument
      // with the second null, and for any other group the reverse.
      this.ViewElementDefinition.ReferencedResources.AddScriptResource(this.Script, this.IsComponent ? null : this.Group, this.IsComponent, this.IsComponent ? this.Group : null, this.ViewElementDefinition.LibraryDefinition.LibraryDco);
    }
  }
}
