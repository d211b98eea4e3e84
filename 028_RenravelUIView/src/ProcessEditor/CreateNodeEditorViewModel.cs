/*
 * Backs the editor for a create node, loading the node's settings into editable properties and
 * writing them back when the editor is confirmed. The chosen data type and the list flag combine
 * into TypeDefinition. Any change to TypeDefinition rebuilds the Properties rows: the first
 * rebuild reuses the node's stored assignments, and later rebuilds start from the type's
 * initialization members. On confirmation each row's text is parsed into an expression and stored
 * on the node. Edits to the tracked properties or to any row mark the editor dirty, and edits to
 * the tracked properties also re-evaluate whether OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using PropertyChanged;
using ObjectExtensions = System.ObjectExtensions;

namespace Renravel.UI.View.ProcessEditor
{
  public class CreateNodeEditorViewModel : ProcessNodeViewModelBase, ICreateNodeEditorViewModel
  {
    private readonly IExpressionParser m_expressionParser;
    private readonly ITypeDefinitionService m_typeDefinitionService;
    /// <summary>
    /// Stays false until the first rebuild of Properties, so only that rebuild copies the node's
    /// stored assignments. Later type changes start from the type's members instead.
    /// </summary>
    private bool m_isPropertyValueSet;
    /// <summary>
    /// InitializeNodeEditorViewModel writes this backing field directly, which skips the IsList
    /// setter and therefore does not run SynchronizeTypeDefinition while loading.
    /// </summary>
    private bool m_isListType;
    /// <summary>
    /// Also written directly during loading, so restoring the selection does not rebuild
    /// TypeDefinition.
    /// </summary>
    private ITypeDefinition? m_selectedDataType;
    

    /// <summary>
    ///   Gets or sets the source node.
    /// </summary>
    public new CreateNode SourceNode
    {
      // The cast throws if the base node is not a CreateNode.
      get => (CreateNode)base.SourceNode;
      set => base.SourceNode = value;
    }

    /// <summary>
    ///   Gets or sets the TargetVariable.
    /// </summary>
    public string? TargetVariable { get; set; }

    /// <summary>
    ///   Gets a reference to the declarable data types.
    /// </summary>
	public ObservableCollection<ITypeDefinition> DeclarableDataTypes =>
		EnumerableExtensions.ToObservable( TypeDefinitionService.Current.RetrieveDeclarableDataTypes( DiagramContext.OperatingContext ).Where( typeDefinition => !IsDynamic || IsImplementAnyDescendants( typeDefinition ) ).OrderBy( typeDefinition => typeDefinition.DisplayName ).ThenBy( typeDefinition => typeDefinition.Namespace ) );

	/// <summary>
	///   Gets the Properties
	/// </summary>
	public ObservableCollection<PropertyViewItem>? Properties { get; private set; }

	/// <summary>
	///   Gets or sets the TypeDefinition.
	/// </summary>
	[OnChangedMethod( nameof( DoCreateMemberCollection ) )]
	public ITypeDefinition? TypeDefinition { get; set; }

	/// <summary>
	///   Gets or sets the IsList.
	/// </summary>
	[OnChangedMethod( nameof( SynchronizeTypeDefinition ) )]
	public bool IsList
	{
		get => m_isListType;
		set => m_isListType = value;
	}

	/// <summary>
	///   Gets or sets the IsDynamic.
	/// </summary>
	[OnChangedMethod( nameof( UpdateIsDynamicImplementation ) )]
	public bool IsDynamic { get; set; }

	/// <summary>
	///   Gets or sets the DynamicTypeProvider.
	/// </summary>
	public string? DynamicTypeProvider { get; set; }

	/// <summary>
	///   Gets or sets the SelectedDataType
	/// </summary>
	[OnChangedMethod( nameof( SynchronizeTypeDefinition ) )]
	public ITypeDefinition? SelectedDataType
	{
		get => m_selectedDataType;
		set => m_selectedDataType = value;
	}

	/// <summary>
	///   Gets the ArePropertiesPresent.
	/// </summary>
	public bool ArePropertiesPresent => TypeDefinition is {TypeInitializationMode: TypeInitializationMode.Simple or TypeInitializationMode.Complex};
    
    /// <summary>
    ///   Initializes a new instance of the <see cref="CreateNodeEditorViewModel" /> class.
    /// </summary>
    public CreateNodeEditorViewModel(ICreateNodeEditorView view, ITypeDefinitionService typeDefinitionService, IExpressionParser expressionParser)
        : base(view)
    {
      Title = "Create";
      m_typeDefinitionService = typeDefinitionService;
      m_expressionParser = expressionParser;
    }

    /// <summary>
    ///   Determines if the Ok command can execute.
    /// </summary>
    protected override bool CanExecuteOkCommand()
    {
      // All three values are required; a blank or whitespace variable name, or a missing type
      // selection, disables OK.
      if (string.IsNullOrWhiteSpace(TargetVariable))
        return false;

      if (SelectedDataType is null)
        return false;

      if (TypeDefinition is null)
        return false;

      return true;
    }

    /// <summary>
    ///   Called to update the node with its new configuration.
    /// </summary>
    protected override void UpdateNode()
    {
      SourceNode.TypeDefinition = TypeDefinition;
	  SourceNode.IsDynamic = IsDynamic;
      // The provider is stored as text in the editor and parsed through the diagram context only
      // when the node is updated.
      SourceNode.DynamicTypeProvider = DiagramContext.ParseExpression(DynamicTypeProvider);
      SourceNode.Properties = GetProperties();

      // The null-forgiving operator relies on CanExecuteOkCommand, which rejects a blank
      // TargetVariable.
      SourceNode.RegisterTargetVariableFromName(TargetVariable!);
    }

    /// <summary>
    ///   Initializes the node editor view model.
    /// </summary>
    protected override void InitializeNodeEditorViewModel()
    {
      // Resetting the flag makes the next rebuild load the node's stored assignments again.
      m_isPropertyValueSet = false;
      TypeDefinition = SourceNode.TypeDefinition;
      IsDynamic = SourceNode.IsDynamic;
      DynamicTypeProvider = Convert.ToString(SourceNode.DynamicTypeProvider);
      // The event handler is attached only after these assignments, so loading does not mark the
      // editor dirty.
      TargetVariable = Convert.ToString(SourceNode.TargetVariable);
	  
      if (TypeDefinition is not null)
      {
        // For a list of X, the editor shows X as the selected type with IsList set.
        if (TypeDefinition.IsList())
        {
          m_isListType = true;

          if (TypeDefinition is ListTypeDefinition listTypeDefinition)
            m_selectedDataType = listTypeDefinition.ListItemTypeDefinition;
        }
        else
        {
          m_selectedDataType = TypeDefinition;
        }
      }

      AutoCleanupAction(() => PropertyChanged += HandlePropertyChanged,
        () => PropertyChanged -= HandlePropertyChanged);
    }

    void SynchronizeTypeDefinition()
    {
      // For example, X with IsList true becomes a new ListTypeDefinition(X), and X with IsList
      // false is used as is. A null selection leaves TypeDefinition unchanged.
      if (SelectedDataType is not null)
        TypeDefinition = IsList ? new ListTypeDefinition(SelectedDataType) : SelectedDataType;
    }

    void DoCreateMemberCollection()
    {
      var itemCollection = new ObservableCollection<PropertyViewItem>();

      // On the first call, rows are copied from the node's saved properties when there are any.
      if (!m_isPropertyValueSet)
      {
        if (SourceNode.Properties is not null)
        {
          foreach (var propertyItem in SourceNode.Properties)
          {
            var viewModelItem = CreatePropertyViewItem(propertyItem);
            itemCollection.Add(viewModelItem);
          }
        }

        m_isPropertyValueSet = true;
      }

      // This path runs when the node had no saved assignments or the call is not the first. For a
      // type with members B and A, it yields rows A then B with empty values.
      if (!itemCollection.Any())
      {
        if (TypeDefinition!.InitializationMembers.Any())
        {
          foreach (var member in TypeDefinition.InitializationMembers.OrderBy(member => member.MemberName))
          {
             var viewModelItem = new PropertyViewItem(member.MemberName, member.DataType, string.Empty, member.IsOptional );
             itemCollection.Add(viewModelItem);
          }
        }
        else if (TypeDefinition.TypeInitializationMode == TypeInitializationMode.Simple)
        {
          var viewModelItem = new PropertyViewItem("Value", TypeDefinition, string.Empty);
          itemCollection.Add(viewModelItem);
        }
       
      }

	  // Each row is paired with an unsubscribe through AutoCleanupAction, so edits to a row mark
	  // the editor dirty.
	  foreach (var item in itemCollection)
		  AutoCleanupAction(() => item.PropertyChanged += OnPropertyViewItemChanged,
			  () => item.PropertyChanged -= OnPropertyViewItemChanged);

      Properties = itemCollection;
    }

    private void OnPropertyViewItemChanged(object? o, PropertyChangedEventArgs s)
    {
      MarkDirty();
    }

    PropertyViewItem CreatePropertyViewItem(VariableAssignmentItem o)
    {
      var expressionValue = string.Empty;
      ITypeDefinition? definition = null;
      var isOptional = true;
      // A saved assignment whose name matches no current member keeps a null data type and is
      // treated as optional.
      var memberDefinition = TypeDefinition!.InitializationMembers.FirstOrDefault(member => member.MemberName == Convert.ToString(o.Name));
      
      if (memberDefinition is not null)
      {
        definition = memberDefinition.DataType;
        isOptional = memberDefinition.IsOptional;
      }

      if (o.Value is not null)
        expressionValue = Convert.ToString(o.Value);

      return new PropertyViewItem(Convert.ToString(o.Name), definition, expressionValue, isOptional);
    }

    IEnumerable<VariableAssignmentItem?>? GetProperties()
    {
      var propertiesList = new List<VariableAssignmentItem?>();
      // When there are no rows, an empty list is returned rather than null.
      if (Properties is not null)
      {
        foreach (var item in Properties)
        {
          // Each row's text is parsed against the diagram's variable definitions, using the row's
          // data type as the expected type.
          var value = m_expressionParser.Parse(item.ExpressionValue, SourceNode.DiagramContext!.VariableDefinitions, item.DataType, SourceNode.OperatingContext);
          var propertyItem = new VariableAssignmentItem(TypeDefinition, item.Name, value);
          propertiesList.Add(propertyItem);
        }
      }
      return propertiesList;
    }

    bool IsImplementAnyDescendants(ITypeDefinition typeDefinition)
    {
      // A type qualifies only when its model is an entity definition with descendants in the
      // current operating context. When IsDynamic is set, DeclarableDataTypes keeps only such
      // types.
      return typeDefinition.ModelDefinition is IEntityDefinition entityDefinition &&
             entityDefinition.HasDescendants(DiagramContext.OperatingContext);
    }

    private void UpdateIsDynamicImplementation()
    {
      if (!IsDynamic)
      {
        // Clearing the provider when dynamic mode is turned off keeps an old provider expression
        // from being saved.
        DynamicTypeProvider = null;
      }
    }

    private void HandlePropertyChanged(object? o, PropertyChangedEventArgs s)
    {
      // Only these properties affect OK and dirtiness; changes to other properties are ignored
      // here.
      if (ObjectExtensions.WasRaisedForProperty(s, nameof(TargetVariable), nameof(SelectedDataType), nameof(IsList), nameof(Description), nameof(TypeDefinition), nameof(IsDynamic), nameof(DynamicTypeProvider)))
      {
        OkButtonCommand.RaiseCanExecuteChanged();
        MarkDirty();
      }
    }
  }
}
