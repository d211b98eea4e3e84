using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using MiriRa.Process;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// ViewModel for the node to enter a definition.
  /// </summary>
  public class ReverseNodeEditorViewModel : ProcessNodeViewModelBase, IReverseNodeEditorViewModel
  {
    private ObservableCollection<string> entitySuggestions;

    private ObservableCollection<IEntityDefinition> excludedEntities;

    private bool isAddMode;

    /// <summary>
    /// The add button command
    /// </summary>
    public DelegateCommand AddButtonCommand
    {
      get => this.addButtonCommand;
      private set
      {
        if (Equals(this.addButtonCommand, value)) return;
        this.OnPropertyChanging(propertyName: "AddButtonCommand");
        this.addButtonCommand = value;
        OnPropertyChanged(propertyName: "AddButtonCommand");
      }
    }

    private DelegateCommand addButtonCommand;

    /// <summary>
    /// Gets the remove entity command.
    /// </summary>
    /// <value>
    /// The remove entity command.
    /// </value>
    public DelegateCommand<IEntityDefinition> RemoveEntityCommand
    {
      get => this.removeEntityCommand;
      private set
      {
        this.OnPropertyChanging(propertyName: "RemoveEntityCommand");
        if (Equals(this.RemoveEntityCommand, value)) return;
        this.removeEntityCommand = value;
        OnPropertyChanged(propertyName: "RemoveEntityCommand");
      }
    }

    private DelegateCommand<IEntityDefinition> removeEntityCommand;

    /// <summary>
    /// Determines if we are in add entity mode
    /// </summary>
    public bool IsAddMode
    {
      get => this.isAddMode;
      private set
      {
        if (this.isAddMode == value) return;
        this.OnPropertyChanging(propertyName: "IsAddMode");
        this.isAddMode = value;
        OnPropertyChanged(propertyName: "IsAddMode");
        // The add button is enabled only outside add mode, so its state must be re-queried
        // whenever the mode flips.
        this.AddButtonCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// The name of the entity being added
    /// </summary>
    public string EntityName
    {
      get => this.entityName;
      set
      {
        if (String.Equals(this.entityName, value, comparisonType: StringComparison.Ordinal)) return;
        this.OnPropertyChanging(propertyName: "EntityName");
        this.entityName = value;
        OnPropertyChanged(propertyName: "EntityName");
      }
    }

    private string entityName;

    /// <summary>
    /// Gets or sets the entity suggestions.
    /// </summary>
    /// <value>
    /// The entity suggestions.
    /// </value>
    public ObservableCollection<string> EntitySuggestions
    {
      get
      {
        // Filled lazily on first read; RefreshEntitySuggestions writes the backing field directly,
        // so it relies on this getter having created the collection first.
        if (this.entitySuggestions == null)
        {
          this.entitySuggestions = new ObservableCollection<string>();
          this.RefreshEntitySuggestions();
        }

        return this.entitySuggestions;
      }
    }

    /// <summary>
    /// Gets the excluded entities.
    /// </summary>
    /// <value>
    /// The excluded entities.
    /// </value>
    public ObservableCollection<IEntityDefinition> ExcludedEntities => this.excludedEntities ?? (this.excludedEntities = new ObservableCollection<IEntityDefinition>());

    /// <summary>
    /// Gets or sets the source node.
    /// </summary>
    /// <value>
    /// The source node.
    /// </value>
    public ReverseNode SourceNode
    {
      get => (ReverseNode)base.SourceNode;
      set
      {
        this.OnPropertyChanging(propertyName: "SourceNode");
        if (Equals(this.SourceNode, value)) return;
        base.SourceNode = value;
        OnPropertyChanged(propertyName: "SourceNode");
      }
    }

    private IEnumerable<IEntityDefinition> EntityDefinitions
    {
      // Loaded once and cached sorted by name, so suggestions appear alphabetically; later changes
      // to the definitions are not picked up.
      get { return this.entityDefinitions ?? (this.entityDefinitions = new List<IEntityDefinition>(collection: EntityDefinitionService.Current.RetrieveDefinitions(this.OperatingContext).OrderBy(entity => entity.Name))); }
    }

    private IEnumerable<IEntityDefinition> entityDefinitions;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReverseNodeEditorViewModel"/> class.
    /// </summary>
    /// <param name="view">The view.</param>
    public ReverseNodeEditorViewModel(IReverseNodeEditorView view)
      : base(view)
    {
    }

    /// <summary>
    /// Configures the commands.
    /// </summary>
    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      this.AddButtonCommand = new DelegateCommand(executeMethod: this.ExecuteAddButtonCommand, canExecuteMethod: this.CanExecuteAddButtonCommand);
      this.RemoveEntityCommand = new DelegateCommand<IEntityDefinition>(executeMethod: this.ExecuteRemoveEntityCommand);
    }

    /// <summary>
    /// Writes the excluded entities to the node.
    /// </summary>
    protected override void UpdateNode()
    {
      // Clears before re-adding so the node ends up holding exactly the editor's list, with no
      // stale or doubled entries.
      this.SourceNode.ClearExcludedEntities();

      foreach (var entity in this.ExcludedEntities)
      {
        this.SourceNode.AddExcludedEntity(entityDefinition: entity);
      }
    }

    /// <summary>
    /// Initializes the node editor view model.
    /// </summary>
    protected override void InitializeNodeEditorViewModel()
    {
      // Copies the node's entities before the change handler is attached, so loading them does not
      // mark the editor dirty.
      if (this.SourceNode.ExcludedEntities.Any())
      {
        foreach (var entity in this.SourceNode.ExcludedEntities)
        {
          this.ExcludedEntities.Add(item: entity);
        }
      }

      // The handler is attached only while active and removed on deactivate, so a closed editor
      // stops reacting to list changes.
      this.AutoCleanupAction(
        action: () => 
        {
          ExcludedEntities.CollectionChanged += this.OnExcludedEntitiesCollectionChanged;
        },

        cleanupAction: () => 
        {
          ExcludedEntities.CollectionChanged -= this.OnExcludedEntitiesCollectionChanged;
        });
    }

    /// <summary>
    /// Executes the cancel command.
    /// </summary>
    protected override void ExecuteCancelCommand()
    {
      // Cancel first leaves add mode and clears the typed name; only outside add mode does it
      // discard the node edits.
      if (this.IsAddMode)
      {
        this.IsAddMode = false;
        this.EntityName = null;
      }
      else
      {
        this.DiscardChanges();
      }
    }

    /// <summary>
    /// Executes the OK command.
    /// </summary>
    protected override void ExecuteOkCommand()
    {
      // Only add an entity if we ARE in add mode.
      if (this.IsAddMode)
      {
        var entity = EntityDefinitionService.Current.FindByName(entityName: this.EntityName, operatingContext: this.OperatingContext);
        // An unknown name or one already excluded leaves the editor in add mode with the text
        // kept, so the user can correct it.
        if (entity != null && !this.ExcludedEntities.Contains(entity))
        {
          this.ExcludedEntities.Add(entity);
          this.EntityName = null;
          this.IsAddMode = false;
          // The newly excluded entity is dropped from the suggestions.
          this.RefreshEntitySuggestions();
        }
      }
      else
      {
        this.CommitChanges();
      }
    }

    private void RefreshEntitySuggestions()
    {
      this.entitySuggestions.Clear();

      // Suggestions offer only entities not already excluded.
      foreach (var entity in this.EntityDefinitions.Except(this.ExcludedEntities))
      {
        this.entitySuggestions.Add(item: entity.Name);
      }
    }

    private bool CanExecuteAddButtonCommand()
    {
      return !this.IsAddMode;
    }

    private void ExecuteAddButtonCommand()
    {
      this.IsAddMode = true;
      this.AddButtonCommand.RaiseCanExecuteChanged();
    }

    private void ExecuteRemoveEntityCommand(IEntityDefinition entity)
    {
      this.ExcludedEntities.Remove(item: entity);
      // The removed entity becomes available again as a suggestion.
      this.RefreshEntitySuggestions();
    }

    private void OnExcludedEntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Any add or remove on the excluded list marks the node as having unsaved changes.
      this.MarkDirty();
    }
  }
}
