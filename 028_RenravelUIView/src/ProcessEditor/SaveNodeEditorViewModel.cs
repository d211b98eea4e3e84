/*
 * Lets the user edit the list of entity expressions that a save node stores. On initialization the
 * node's expressions are copied into an observable collection, which the user grows through an add
 * mode that parses typed text and checks it, or shrinks with the remove command. On commit the
 * collection is written back to the node. Add mode changes what the inherited OK and cancel
 * commands do, and any change to the collection after loading marks the editor dirty.
 * ConfigureCommands must run before IsAddMode is set, because that setter calls
 * RaiseCanExecuteChanged on AddButtonCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Renravel.Infrastructure.Composition;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// View model for editing the entity expressions saved by a save node.
  /// </summary>
  public class SaveNodeEditorViewModel : ProcessNodeViewModelBase, ISaveNodeEditorViewModel
  {
    #region Private Fields

    private string _entityExpressionString;
    private ObservableCollection<IExpression> _entityExpressions;
    private bool _isAddMode;
    private DelegateCommand _addButtonCommand;
    private DelegateCommand<IExpression> _removeEntityCommand;
    private string _currentUserVariableName;

    #endregion Private Fields


    #region Public Properties

    /// <summary>
    /// The add button command.
    /// </summary>
    /// <value>The add button command.</value>
    public DelegateCommand AddButtonCommand
    {
      get
      {
        return _addButtonCommand;
      }
      private set
      {
        if (Equals(_addButtonCommand, value)) return;
        OnPropertyChanging(nameof(AddButtonCommand));
        _addButtonCommand = value;
        OnPropertyChanged(nameof(AddButtonCommand));
      }
    }

    /// <summary>
    /// The remove entity command.
    /// </summary>
    public DelegateCommand<IExpression> RemoveEntityCommand
    {
      get
      {
        return _removeEntityCommand;
      }
      private set
      {
        OnPropertyChanging(nameof(RemoveEntityCommand));

        if (Equals(RemoveEntityCommand, value)) return;

        _removeEntityCommand = value;
        OnPropertyChanged(nameof(RemoveEntityCommand));
      }
    }

    /// <summary>
    /// Determines if we are in the add mode
    /// </summary>
    public bool IsAddMode
    {
      get
      {
        return _isAddMode;
      }
      private set
      {
        if (_isAddMode == value) return;
        OnPropertyChanging(nameof(IsAddMode));
        _isAddMode = value;
        OnPropertyChanged(nameof(IsAddMode));
        // Add is enabled only outside add mode, and OK follows a different rule in each mode, so
        // both commands are told to re-query whenever the mode flips.
        AddButtonCommand.RaiseCanExecuteChanged();
        OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    public string EntityExpressionString
    {
      get
      {
        return _entityExpressionString;
      }
      set
      {
        // Every edit to the typed text re-queries OK, because CanExecuteOkCommand parses this
        // string each time it is asked.
        if (string.Equals(_entityExpressionString, value, StringComparison.Ordinal)) return;
        OnPropertyChanging(nameof(EntityExpressionString));
        _entityExpressionString = value;
        OnPropertyChanged(nameof(EntityExpressionString));
        OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Created on first access, so callers never see null, even before initialization.
    /// </summary>
    public ObservableCollection<IExpression> EntityExpressions => _entityExpressions ?? (_entityExpressions = new ObservableCollection<IExpression>());

    public new MiriRa.Process.SaveNode SourceNode
    {
      get
      {
        // The base node is cast to a save node, so a node of any other type throws
        // InvalidCastException here.
        return (MiriRa.Process.SaveNode)base.SourceNode;
      }

      set
      {
        OnPropertyChanging(nameof(SourceNode));
        if (Equals(SourceNode, value)) return;
        base.SourceNode = value;
        OnPropertyChanged(nameof(SourceNode));
      }
    }

    public string CurrentUserVariableName
    {
      get
      {
        return _currentUserVariableName;
      }
      private set
      {
        if (string.Equals(_currentUserVariableName, value, StringComparison.Ordinal)) return;
        OnPropertyChanging(nameof(CurrentUserVariableName));
        _currentUserVariableName = value;
        OnPropertyChanged(nameof(CurrentUserVariableName));
      }
    }
    #endregion Public Properties

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public SaveNodeEditorViewModel(ISaveNodeEditorView view) : base(view)
    {
    }
    #endregion Constructors

    #region Protected Methods

    /// <summary>
    /// Configure Commands
    /// </summary>
    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      AddButtonCommand = new DelegateCommand(ExecuteAddCommand, CanExecuteAddCommand);
      RemoveEntityCommand = new DelegateCommand<IExpression>(ExecuteRemoveCommand);
    }

    /// <summary>
    /// Update the IExpression
    /// </summary>
    protected override void UpdateNode()
    {
      // The node's entities are cleared first, so that after the loop it holds exactly the edited
      // list in collection order, without duplicating entries it already had.
      SourceNode.ClearEntities();
      foreach (var entity in EntityExpressions)
      {
        SourceNode.AddEntity(entity);
      }
    }

    /// <summary>
    /// Initialize the Node Editor View Model
    /// </summary>
    protected override void InitializeNodeEditorViewModel()
    {
      // The existing expressions are copied before the CollectionChanged handler is attached
      // below, so loading them does not mark the editor dirty.
      if (SourceNode.EntityExpressions.Any())
      {
        foreach (var entity in SourceNode.EntityExpressions)
        {
          EntityExpressions.Add(entity);
        }
      }

      CurrentUserVariableName = SourceNode.CurrentUserVariable.IfNotNull(variable => variable.MemberName);

      // notification handlers
      AutoCleanupAction(() => EntityExpressions.CollectionChanged += EntityExpressions_CollectionChanged,
        () => EntityExpressions.CollectionChanged -= EntityExpressions_CollectionChanged);
    }

    /// <summary>
    /// Execute cancel command
    /// </summary>
    protected override void ExecuteCancelCommand()
    {
      // Cancel in add mode only leaves add mode and drops the typed text; the list is kept, and
      // the whole editor's changes are discarded only outside add mode.
      if (IsAddMode)
      {
        IsAddMode = false;
        EntityExpressionString = null;
      }
      else
      {
        DiscardChanges();
      }
    }

    /// <summary>
    /// Can execute ok command
    /// </summary>
    /// <returns></returns>
    protected override bool CanExecuteOkCommand()
    {
      // In add mode OK requires text that matches no stored expression and parses to a single
      // entity. For example, if "Order" is already listed and the user types "Order", this returns
      // false without parsing. Outside add mode OK only needs a non-empty list.
      if (IsAddMode)
      {
        if (AreAllEntityExpressionsUniqueOrNull())
        {
          var iExpression = DiagramContext.ParseExpression(EntityExpressionString);
          return IsEntityExpressionValid(iExpression);
        }
        // If they are not unique expressions, return false
        return false;
      }
      // if we are not in the add mode
      return EntityExpressions.Any();
    }

    /// <summary>
    /// Execute ok command
    /// </summary>
    protected override void ExecuteOkCommand()
    {
      if (IsAddMode)
      {
        // If the expressions are unique
        if (AreAllEntityExpressionsUniqueOrNull())
        {
          var result = DiagramContext.ParseExpression(EntityExpressionString);
          // if it is a valid expression
          if (IsEntityExpressionValid(result))
          {
            // After a successful add the editor leaves add mode, so OK from then on means commit
            // and depends on the list being non-empty.
            EntityExpressions.Add(result);
            EntityExpressionString = null;
            IsAddMode = false;
            OkButtonCommand.RaiseCanExecuteChanged();
          }
        }
      }
      else
      {
        CommitChanges();
      }
    }

    /// <summary>
    /// Accepts only a non-null expression whose data type is an entity and is not a list.
    /// </summary>
    private bool IsEntityExpressionValid(IExpression expression)
    {
      return expression != null &&
             expression.DataType.IsEntity() &&
             !expression.DataType.IsList();
    }

    /// <summary>
    /// The typed text is compared with each stored expression's string form, not with parsed
    /// expressions, so equal expressions written differently can both be added. With an empty list
    /// this returns true.
    /// </summary>
    private bool AreAllEntityExpressionsUniqueOrNull()
    {
      return EntityExpressions.All(e => Convert.ToString(e) != EntityExpressionString);
    }


    private bool CanExecuteAddCommand()
    {
      return !IsAddMode;
    }

    private void ExecuteAddCommand()
    {
      IsAddMode = true;
      AddButtonCommand.RaiseCanExecuteChanged();
    }

    private void ExecuteRemoveCommand(IExpression entity)
    {
      // Removing fires CollectionChanged, which marks the editor dirty. OK is re-queried because
      // outside add mode it is disabled once the list is empty.
      EntityExpressions.Remove(entity);
      OkButtonCommand.RaiseCanExecuteChanged();
    }

    private void EntityExpressions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Runs for every add or remove after initialization, including entries added through OK in
      // add mode.
      MarkDirty();
    }

    #endregion Protected Methods
  }
}
