/*
 * Edits a custom IL process node. InitializeNodeEditorViewModel copies the IL text, description,
 * variables and referenced model definitions from SourceNode into bindable properties, and loads
 * the selectable model definitions from the entity service and the query service. After that,
 * edits to Description or IlText, and changes to the referenced-definitions collection, call
 * MarkDirty through handlers registered with AutoCleanupAction. UpdateNode writes the edited
 * values back to SourceNode, dropping references that have no model definition and removing
 * duplicates.
 */
namespace Renravel.UI.View.ProcessEditor {

  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using JetBrains.Annotations;
  using MiriRa;
  using MiriRa.Common;
  using MiriRa.Entity;
  using MiriRa.Process;
  using MiriRa.QueryService;
  using MiriRa.TypeDefinition;
  using MiriRa.VariableDefinition;
  using Renravel.UI.Common.Converters;
  using Prism.Events;

  public class CustomIlNodeEditorViewModel: ProcessNodeViewModelBase, ICustomIlNodeEditorViewModel {

    private readonly IEntityDefinitionService entityDefinitionService;
    
    private ObservableCollection<ReferencedModelDefinition> _referencedModelDefinitions;

    private IVariableDefinitionCollection definedVariables;

    private string ilText;

    private ObservableCollection<IModelDefinition> models;

    private ObservableCollection<IVariableDefinition> inputOutputVariables;

    private Boolean referencesExpanded;
    
    public IVariableDefinitionCollection DefinedVariables {
      
      get => this.definedVariables;
      
      set {
        
        if (Object.Equals(this.definedVariables, value)) {
          return;
        }
        
        this.OnPropertyChanging();
        this.definedVariables = value;
        this.OnPropertyChanged();
      }
    }

    /// <summary>
    /// Hides the base property and casts base.SourceNode to CustomIlNode, so the getter throws
    /// InvalidCastException if the base holds a node of another type.
    /// </summary>
    public new CustomIlNode SourceNode {
      
      get => ((CustomIlNode)base.SourceNode);
      
      set {
        
        this.OnPropertyChanging();
        
        if (Object.Equals(SourceNode, value)) {
          return;
        }
        
        base.SourceNode = value;
        this.OnPropertyChanged();
      }
    }
    
    public string IlText {
      
      get => this.ilText;
      
      set {
        
        if (String.Equals(this.ilText, value, StringComparison.Ordinal)) {
          return;
        }
        
        this.OnPropertyChanging();
        this.ilText = value;
        this.OnPropertyChanged();
      }
    }

    public ObservableCollection<IModelDefinition> Models {
      
      get => this.models;
      
      set {
        
        this.OnPropertyChanging();
        
        if (Object.Equals(Models, value)) {
          return;
        }
        
        this.models = value;
        this.OnPropertyChanged();
      }
    }
    
    public ObservableCollection<IVariableDefinition> InputOutputVariables {
      
      get => this.inputOutputVariables;
      
      private set {
        
        this.OnPropertyChanging();
        
        if (Object.Equals(InputOutputVariables, value)) {
          return;
        }
        
        this.inputOutputVariables = value;
        this.OnPropertyChanged();
      }
    }
    
    public ObservableCollection<ReferencedModelDefinition> ReferencedModelDefinitions {
      
      get => this._referencedModelDefinitions;
      
      set {
        
        this.OnPropertyChanging();
        
        if (Object.Equals(this.ReferencedModelDefinitions, value)) {
          return;
        }
        
        this._referencedModelDefinitions = value;
        
        if (this._referencedModelDefinitions != null) {
          
          // The local copy makes the cleanup lambda detach the handler from this same collection
          // instance, even after the field later points at another collection.
          var collection = this._referencedModelDefinitions;
          
          this.AutoCleanupAction(
            () => collection.CollectionChanged += this.handleReferenceModelDefinitionCollectionChanged,
            () => collection.CollectionChanged -= this.handleReferenceModelDefinitionCollectionChanged
          );
        }
        
        this.OnPropertyChanged();
      }
    }

    public Boolean ReferencesExpanded {

      get => this.referencesExpanded;

      set {

        if (this.referencesExpanded == value) {
          return;
        }

        this.OnPropertyChanging();
        this.referencesExpanded = value;
        this.OnPropertyChanged();
      }
    }
    
    public CustomIlNodeEditorViewModel(
      [NotNull] ICustomIlNodeEditorView view,
      [NotNull] IEntityDefinitionService entityDefinitionService
    ):base(view) {
      
      this.entityDefinitionService = entityDefinitionService;
      this.InputOutputVariables = new ObservableCollection<IVariableDefinition>();
    }

    protected override void InitializeNodeEditorViewModel() {

      this.Models = new ObservableCollection<IModelDefinition>();
      // Starts with an empty, subscribed collection so the property is not null here;
      // readReferencedModelDefinitions replaces it only when the node already has references.
      this.ReferencedModelDefinitions = new ObservableCollection<ReferencedModelDefinition>();
      
      this.IlText = SourceNode.IlText;
      
      this.Description = SourceNode.Description;

      // An empty node description falls back to the name of the process definition in the diagram
      // context.
      if (this.Description.IsEmpty()) {
        this.Description = SourceNode.DiagramContext.ProcessDefinition.Name;
      }
      
      this.DefinedVariables = SourceNode.DiagramContextVariableDefinitions;
      
      // Appends to the collection created in the constructor instead of replacing it.
      this.InputOutputVariables.AddRange(SourceNode.DiagramContext.RetrieveInputOutputVariables());

      this.retrieveModels();
      this.readReferencedModelDefinitions();

      // Subscribed last, so the IlText and Description assignments above do not mark the node
      // dirty; later edits to either property do.
      this.AutoCleanupAction(
        () => base.PropertyChanged += this.handlePropertyChanged,
        () => base.PropertyChanged -= this.handlePropertyChanged
      );
    }

    protected override void UpdateNode() {
      
      SourceNode.IlText = IlText;
      SourceNode.Description = Description;

      // Drops entries whose ModelDefinition is null and keeps the first of each (ModelDefinition,
      // ProcessDefinition) pair; for example (A,P1), (A,P1), (null,P2) leaves one (A,P1). The LINQ
      // query is deferred, so it runs when the node enumerates it, against the collection's
      // contents at that time.
      SourceNode.ReferencedModelDefinitions =
        this.ReferencedModelDefinitions
          .Where(definition => definition.ModelDefinition != null)
          .GroupBy(definition => new { definition.ModelDefinition, definition.ProcessDefinition })
          .Select(group => group.First());
    }
    
    private void readReferencedModelDefinitions() {
      
      if (this.SourceNode.ReferencedModelDefinitions != null) {
        this.ReferencedModelDefinitions = this.SourceNode.ReferencedModelDefinitions.ToObservable();
      }
    }

    private void retrieveModels() {

      // Merges definitions from both services into one set, so a definition returned by both
      // appears once.
      var types = new HashSet<IModelDefinition>(
        this.entityDefinitionService.RetrieveDefinitions(DiagramContext.OperatingContext)
      );

      types.AddRange(QueryServiceDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
      
      // Removes models neither service still offers and adds new ones; the result is then sorted
      // by Name and then by namespace name into a fresh collection that replaces Models.
      Models.RemoveWhere(type => !types.Contains(type));
      Models.AddRange(types.Where(entity => !Models.Contains(entity)));
      var orderedTypes = Models.OrderBy(entity => entity.Name).ThenBy(entity => entity.Namespace.Name);

      this.Models = new ObservableCollection<IModelDefinition>(orderedTypes);
      this.OnPropertyChanged(nameof(Models));
    }

    private void handlePropertyChanged(Object o, PropertyChangedEventArgs s) {
      
      // Only Description and IlText edits count as changes; ReferencesExpanded and other
      // properties do not call MarkDirty.
      if (s.WasRaisedForProperty(nameof(Description), nameof(IlText))) {
        this.MarkDirty();
      }
    }
    
    /// <summary>
    /// Any add, remove, replace, move or reset in the subscribed referenced-definitions collection
    /// marks the node dirty.
    /// </summary>
    private void handleReferenceModelDefinitionCollectionChanged(Object o, NotifyCollectionChangedEventArgs s) {
      this.MarkDirty();
    }
  }
}
