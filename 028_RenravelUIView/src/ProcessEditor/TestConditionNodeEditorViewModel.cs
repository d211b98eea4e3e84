/*
 * Edits a test condition node by loading its name and boolean expressions into an observable list
 * of BooleanConditionData, then writing both back in UpdateNode. Individual conditions are added
 * or changed through one staging slot, CurrentCondition, with OriginalCondition marking which list
 * entry is being edited. The pair sets the mode: no current condition is idle, a current condition
 * without an original is add mode, and both set is edit mode. Commits, cancels and the can-execute
 * state of the commands all branch on that mode, and changes to the name, the list or the staged
 * condition mark the editor dirty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Renravel.Infrastructure.Composition;
using MiriRa.Expression;
using MiriRa.Process;

using JetBrains.Annotations;

using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Test Condition Node Editor View Model
  /// </summary>
  public class TestConditionNodeEditorViewModel : ProcessNodeViewModelBase, ITestConditionNodeEditorViewModel
  {
    /// <summary>
    /// The staged condition being added or edited; null when no add or edit is in progress.
    /// </summary>
    private BooleanConditionData _currentCondition;
    private string _name;
    private DelegateCommand _addUpdateConditionDataCommand;
    private DelegateCommand<BooleanConditionData> _deleteConditionCommand;
    private DelegateCommand<BooleanConditionData> _editConditionCommand;
    private DelegateCommand _addButtonCommand;
    private ObservableCollection<BooleanConditionData> _conditions;
    private bool _isCollapsed;
    /// <summary>
    /// The list entry under edit, which receives the staged values on commit; null in add mode and
    /// when idle.
    /// </summary>
    private BooleanConditionData _originalCondition;
    /// <summary>
    /// Gets or sets the source node.
    /// </summary>
    /// <value>The source node.</value>
    public new TestConditionNode SourceNode
    {
      // The direct cast throws InvalidCastException if the base node is not a TestConditionNode.
      get => (TestConditionNode) base.SourceNode;
      set
      {
        OnPropertyChanging();
        if (Equals(SourceNode, value)) return;
        base.SourceNode = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get => _name;
      set
      {
        if (string.Equals(_name, value, StringComparison.Ordinal)) return;
        OnPropertyChanging();
        _name = value;
        OnPropertyChanged();
        // The add/update command's can-execute checks Name when no condition is staged, so it is
        // re-queried here.
        AddUpdateConditionDataCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Gets or sets the conditions.
    /// </summary>
    /// <value>The conditions.</value>
    public ObservableCollection<BooleanConditionData> Conditions
    {
      get => _conditions;
      set
      {
        OnPropertyChanging();
        if (Equals(Conditions, value)) return;
        _conditions = value;
        OnPropertyChanged();
      }
    }

    public BooleanConditionData CurrentCondition
    {
      get => _currentCondition;
      private set
      {
        if (_currentCondition == value)
        {
          return;
        }

        // IsCurrentConditionAvailable, IsAddMode and IsEditMode are computed from this field, so
        // their notifications bracket the assignment.
        OnPropertyChanging(nameof(IsCurrentConditionAvailable));
        OnPropertyChanging(nameof(IsAddMode));
        OnPropertyChanging(nameof(IsEditMode));
        OnPropertyChanging();
        _currentCondition = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(IsCurrentConditionAvailable));
        OnPropertyChanged(nameof(IsAddMode));
        OnPropertyChanged(nameof(IsEditMode));
        // All four commands' can-execute results depend on whether a condition is staged.
        AddButtonCommand.RaiseCanExecuteChanged();
        EditConditionCommand.RaiseCanExecuteChanged();
        DeleteConditionCommand.RaiseCanExecuteChanged();
        AddUpdateConditionDataCommand.RaiseCanExecuteChanged();
        // Edits to the staged condition's fields must mark the editor dirty and re-check validity.
        // The local copy makes the cleanup lambda detach from this same instance even after
        // CurrentCondition changes.
        if (CurrentCondition != null)
        {
          var condition = CurrentCondition;
          AutoCleanupAction(() => condition.PropertyChanged += ConditionData_PropertyChanged, () => condition.PropertyChanged -= ConditionData_PropertyChanged);
        }
      }
    }

    /// <summary>
    /// For example, the Add button stages a new condition with no original (add mode), while Edit
    /// stages a clone and sets the original (edit mode).
    /// </summary>
    public bool IsAddMode => IsCurrentConditionAvailable && OriginalCondition == null;

    public bool IsEditMode => IsCurrentConditionAvailable && OriginalCondition != null;

    public bool IsCollapsed
    {
      get => _isCollapsed;
      set
      {
        if (_isCollapsed == value) return;
        OnPropertyChanging();
        _isCollapsed = value;
        OnPropertyChanged();
      }
    }

    public bool IsCurrentConditionAvailable => CurrentCondition != null;

    public BooleanConditionData OriginalCondition
    {
      get => _originalCondition;
      set
      {
        if (Equals(_originalCondition, value)) return;

        OnPropertyChanging(nameof(IsAddMode));
        OnPropertyChanging(nameof(IsEditMode));
        OnPropertyChanging();
        _originalCondition = value;
        OnPropertyChanged(nameof(IsAddMode));
        OnPropertyChanged(nameof(IsEditMode));
        OnPropertyChanged();
      }
    }

    public DelegateCommand AddUpdateConditionDataCommand
    {
      get => _addUpdateConditionDataCommand;
      private set
      {
        if (Equals(_addUpdateConditionDataCommand, value)) return;
        OnPropertyChanging();
        _addUpdateConditionDataCommand = value;
        OnPropertyChanged();
      }
    }

    public DelegateCommand<BooleanConditionData> DeleteConditionCommand
    {
      get => _deleteConditionCommand;
      private set
      {
        OnPropertyChanging();
        if (Equals(DeleteConditionCommand, value)) return;
        _deleteConditionCommand = value;
        OnPropertyChanged();
      }
    }

    public DelegateCommand<BooleanConditionData> EditConditionCommand
    {
      get => _editConditionCommand;
      private set
      {
        OnPropertyChanging();
        if (Equals(EditConditionCommand, value)) return;
        _editConditionCommand = value;
        OnPropertyChanged();
      }
    }

    public DelegateCommand AddButtonCommand
    {
      get => _addButtonCommand;
      private set
      {
        if (Equals(_addButtonCommand, value)) return;
        OnPropertyChanging();
        _addButtonCommand = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TestConditionNodeEditorViewModel" /> class.
    /// </summary>
    /// <param name="view">The view.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TestConditionNodeEditorViewModel([NotNull] ITestConditionNodeEditorView view)
      : base(view)
    {
      Title = "Test Condition";
    }

    /// <summary>
    /// Configures the commands.
    /// </summary>
    /// <exception cref="InvalidOperationException">Occurs if the required commands are not defined in the class overriding this method.</exception>
    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      // The Name and CurrentCondition setters call RaiseCanExecuteChanged on these commands, so
      // the commands must exist before those setters run.
      AddUpdateConditionDataCommand = new DelegateCommand(AddConditionDateTimeCommand_Execute, AddConditionDateTimeCommand_CanExecute);
      AddButtonCommand = new DelegateCommand(AddButtonCommand_Execute, AddButtonCommand_CanExecute);
      EditConditionCommand = new DelegateCommand<BooleanConditionData>(EditConditionDateTimeCommand_Execute, EditConditionDateTimeCommand_CanExecute);
      DeleteConditionCommand = new DelegateCommand<BooleanConditionData>(DeleteConditionDateTimeCommand_Execute, DeleteConditionDateTimeCommand_CanExecute);
      // Replaces the cancel handler so that cancel first leaves a pending add or edit before
      // discarding the whole editor.
      CancelButtonCommand = new DelegateCommand(CancelButton_Execute);
    }

    protected override void InitializeNodeEditorViewModel()
    {
      // Name is only copied when the node's name fails the IsEmpty check; otherwise it keeps its
      // current value.
      if (!SourceNode.Name.IsEmpty())
      {
        Name = SourceNode.Name;
      }

      // Name is assigned and the list is filled before this handler is attached, so loading the
      // node does not mark the editor dirty.
      CreateConditionExpressionsCollection();
      AutoCleanupAction(() => PropertyChanged += ViewModel_PropertyChanged, () => PropertyChanged -= ViewModel_PropertyChanged);
    }

    protected override void UpdateNode()
    {
      SourceNode.Name = Name;
      // Only entries in Conditions reach the node, so a staged condition that was never committed
      // is left out.
      SourceNode.BooleanExpressions = RetrieveUpdatedBooleanExpressions(Conditions);
    }

    private void CreateConditionExpressionsCollection()
    {
      // A fresh collection is built on every call, and the change handler below is attached to
      // this new instance.
      Conditions = new ObservableCollection<BooleanConditionData>();
      if (!SourceNode.BooleanExpressions.IsNullOrEmpty())
      {
        foreach (var bef in SourceNode.BooleanExpressions)
        {
          var bcd = new BooleanConditionData(bef);
          Conditions.Add(bcd);
        }
      }

      var collection = Conditions;
      // Captured in a local so the cleanup detaches from this exact collection even if Conditions
      // is reassigned later.
      AutoCleanupAction(() => collection.CollectionChanged += ConditionCollectionDataChanged, () => collection.CollectionChanged -= ConditionCollectionDataChanged);
    }

    private void AddConditionDateTimeCommand_Execute()
    {
      // An edit copies the staged clone into the existing list entry. The list itself does not
      // change, so no CollectionChanged event fires and MarkDirty is called explicitly. An add
      // appends the staged condition, which raises CollectionChanged. When idle, the command
      // commits the whole editor.
      if (IsEditMode)
      {
        OriginalCondition.UpdateFrom(CurrentCondition);
        MarkDirty();
      }
      else if (IsAddMode)
      {
        Conditions.Add(CurrentCondition);
      }
      else
      {
        CommitChanges();
      }

      // Clearing both fields returns to idle mode, which re-enables Add, Edit and Delete.
      CurrentCondition = null;

      OriginalCondition = null;
    }

    private bool AddConditionDateTimeCommand_CanExecute()
    {
      // When idle, a blank Name or an empty list disables the commit. For example, Name "X" with
      // zero conditions gives false. When a condition is staged, only its expression validity
      // decides, whatever the name.
      if (!IsCurrentConditionAvailable && (string.IsNullOrWhiteSpace(Name) || !Conditions.Any()))
      {
        return false;
      }

      if (IsCurrentConditionAvailable)
      {
        return CurrentCondition.IsValidExpression();
      }

      return true;
    }

    private bool AddButtonCommand_CanExecute()
    {
      // Only one condition can be staged at a time, so Add, Edit and Delete are all disabled while
      // one is pending.
      return !IsCurrentConditionAvailable;
    }

    private void AddButtonCommand_Execute()
    {
      CurrentCondition = new BooleanConditionData();
      OriginalCondition = null;
    }

    private bool EditConditionDateTimeCommand_CanExecute(BooleanConditionData o)
    {
      return !IsCurrentConditionAvailable;
    }

    private void EditConditionDateTimeCommand_Execute(BooleanConditionData o)
    {
      // The edit works on a clone, so cancelling leaves the list entry untouched. The original
      // reference is kept for UpdateFrom on commit.
      CurrentCondition = (BooleanConditionData) o.Clone();
      OriginalCondition = o;
    }

    private bool DeleteConditionDateTimeCommand_CanExecute(BooleanConditionData o)
    {
      return !IsCurrentConditionAvailable;
    }

    private void DeleteConditionDateTimeCommand_Execute(BooleanConditionData o)
    {
      // Removal raises CollectionChanged, which marks the editor dirty. An item not in the list is
      // ignored.
      Conditions.Remove(o);
    }

    private void CancelButton_Execute()
    {
      // The first cancel drops only the pending add or edit, discarding the clone. A cancel while
      // idle discards the editor's changes.
      if (IsCurrentConditionAvailable)
      {
        CurrentCondition = null;
        OriginalCondition = null;
        return;
      }

      DiscardChanges();
    }

    /// <summary>
    /// Handles the PropertyChanged event of the ViewModel control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Name and Description affect whether OK may run, so the command is re-queried and the
      // editor marked dirty.
      if (e.WasRaisedForProperty(nameof(Name), nameof(Description)))
      {
        OkButtonCommand.RaiseCanExecuteChanged();
        MarkDirty();
      }
    }

    private void ConditionData_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Marks dirty on any change to the staged condition, even before it is committed, and
      // re-checks whether its expression is valid.
      MarkDirty();
      AddUpdateConditionDataCommand.RaiseCanExecuteChanged();
    }

    private void ConditionCollectionDataChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      MarkDirty();
    }
  }
}
