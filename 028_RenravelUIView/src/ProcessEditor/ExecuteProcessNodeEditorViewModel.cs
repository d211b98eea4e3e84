/*
 * Edits a node that runs a process belonging to some model definition. On initialization the
 * node's saved model, process, target variable, instance expression, suppress flag and variable
 * assignments are copied into bindable properties. The user picks a model definition from a list
 * built according to the owning model's type, then one of its process properties, then fills in
 * expressions for the process's input and output variables. Choosing a model resets the process,
 * and choosing a process resets the expression, rebuilds the variable rows and prefills a target
 * name. Change handlers mark the editor dirty and re-check the OK command, and UpdateNode writes
 * everything back to the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.UserInterface;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
  public class ExecuteProcessNodeEditorViewModel : ProcessNodeViewModelBase, IExecuteProcessNodeEditorViewModel
  {
    /// <summary>
    /// Rows for the selected process's input variables. They are replaced by a new list whenever
    /// the process property changes, never edited in place.
    /// </summary>
    private IEnumerable<VariableAssignmentData> _inputVariables;

    private IPropertiesProviderModelDefinition _modelDefinition;
    private IEnumerable<VariableAssignmentData> _outputVariables;
    private ProcessEntityDefinitionProperty _processProperty;
    private string _targetVariable;

    /// <summary>
    /// Candidate models for the picker, built once during initialization by
    /// PrepareModelDefinitions.
    /// </summary>
    private ObservableCollection<IPropertiesProviderModelDefinition> _modelDefinitions;
    private string _modelVariableExpression;
    private bool _suppressValidations;

    public string TargetVariable
    {
      get => _targetVariable;
      set
      {
        // An equal value returns early, so no change notifications are raised.
        if (string.Equals(_targetVariable, value))
        {
          return;
        }

        OnPropertyChanging();
        _targetVariable = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// ProcessOwnerModelType comes from the base class and describes the model that owns the
    /// process being edited, not the selected ModelDefinition.
    /// </summary>
    public bool IsEntityProcess => ProcessOwnerModelType == ModelType.Entity;

    public ExecuteProcessNode SourceNode
    {
      get => (ExecuteProcessNode) base.SourceNode;
      set
      {
        OnPropertyChanging();
        if (Equals(SourceNode, value))
        {
          return;
        }

        base.SourceNode = value;
        OnPropertyChanged();
      }
    }

    public ObservableCollection<IPropertiesProviderModelDefinition> ModelDefinitions
    {
      get => _modelDefinitions;
      private set
      {
        OnPropertyChanging();
        if (Equals(ModelDefinitions, value))
        {
          return;
        }

        _modelDefinitions = value;
        OnPropertyChanged();
      }
    }

    public IPropertiesProviderModelDefinition ModelDefinition
    {
      get => _modelDefinition;
      set
      {
        if (Equals(_modelDefinition, value))
        {
          return;
        }

        // IsInstanceExpressionAvailable and ProcessProperties are computed from ModelDefinition,
        // so they are announced around the change. Clearing ProcessProperty then cascades through
        // its setter, which empties the expression, the variable rows and TargetVariable.
        OnPropertyChanging(nameof(IsInstanceExpressionAvailable));
        OnPropertyChanging(nameof(ProcessProperties));
        OnPropertyChanging();
        _modelDefinition = value;
        OnPropertyChanged(nameof(IsInstanceExpressionAvailable));
        OnPropertyChanged(nameof(ProcessProperties));
        OnPropertyChanged();
        ProcessProperty = null;
      }
    }

    public bool IsInstanceExpressionAvailable
    {
      get
      {
        // Also true when no model is chosen, so the expression field stays available until a model
        // that is neither an entity nor a state machine is selected.
        return ModelDefinition == null || ModelDefinition.ModelType == ModelType.Entity ||
               ModelDefinition.ModelType == ModelType.StateMachineDefinition;
      }
    }

    public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
    {
      get
      {
        // Returning null gives the picker no items until a model is chosen.
        if (ModelDefinition == null)
        {
          return null;
        }

        // When a non-entity owner is also the selected model, the process currently being edited
        // is filtered out by id. Entity owners keep the full list.
        if (Equals(ProcessOwner, ModelDefinition) && ModelDefinition.ModelType != ModelType.Entity)
        {
          // Each read builds a new sorted collection, so callers should not hold on to it
          // expecting later updates.
          return ModelDefinition.ProcessProperties.Where(processProperty => !Equals(processProperty.Id, DiagramContext.ProcessDefinition.Id)).OrderBy(processProperty => processProperty.Name).ToObservable();
        }

        return ModelDefinition.ProcessProperties.OrderBy(processProperty => processProperty.Name).ToObservable();
      }
    }

    public ProcessEntityDefinitionProperty ProcessProperty
    {
      get => _processProperty;
      set
      {
        if (Equals(_processProperty, value))
        {
          return;
        }

        OnPropertyChanging();
        _processProperty = value;
        OnPropertyChanged();
        // The order matters: the expression is cleared and the rows are rebuilt with no saved
        // values (null dictionary) before the target name is prefilled from the new selection.
        ModelVariableExpression = null;
        PrepareInputVariables(null);
        PrepareOutputVariables(null);
        PrefillTargetVariableName();
      }
    }

    public string ModelVariableExpression
    {
      get => _modelVariableExpression;
      set
      {
        if (string.Equals(_modelVariableExpression, value))
        {
          return;
        }

        OnPropertyChanging();
        _modelVariableExpression = value;
        OnPropertyChanged();
      }
    }

    public IEnumerable<VariableAssignmentData> InputVariables
    {
      get => _inputVariables;
      private set
      {
        // This is reference equality. The Prepare methods always pass a freshly built list, so in
        // practice every rebuild raises notifications.
        if (InputVariables == value)
        {
          return;
        }

        OnPropertyChanging(nameof(AreInputVariablesAvailable));
        OnPropertyChanging();
        _inputVariables = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(AreInputVariablesAvailable));
      }
    }

    public IEnumerable<VariableAssignmentData> OutputVariables
    {
      get => _outputVariables;
      private set
      {
        if (OutputVariables == value)
        {
          return;
        }

        OnPropertyChanging(nameof(AreOutputVariablesAvailable));
        OnPropertyChanging();
        _outputVariables = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(AreOutputVariablesAvailable));
      }
    }

    /// <summary>
    /// IsNullOrEmpty treats a null list as unavailable, the same as an empty one.
    /// </summary>
    public bool AreInputVariablesAvailable => !InputVariables.IsNullOrEmpty();

    public bool AreOutputVariablesAvailable => !OutputVariables.IsNullOrEmpty();

    public bool SuppressValidations
    {
      get => _suppressValidations;
      set
      {
        if (_suppressValidations == value)
        {
          return;
        }

        OnPropertyChanging();
        _suppressValidations = value;
        OnPropertyChanged();
      }
    }

    public ExecuteProcessNodeEditorViewModel(IExecuteProcessNodeEditorView view) : base(view) => Title = "Execute Process";

    protected override void InitializeNodeEditorViewModel()
    {
      // The backing fields are set directly to skip the setters' cascade, which would otherwise
      // wipe the saved expression, rows and target name loaded below.
      _modelDefinition = SourceNode.ModelDefinition;
      _processProperty = SourceNode.ProcessProperty;
      // Convert.ToString turns the node's stored variable and expression objects into their text
      // form for editing.
      TargetVariable = Convert.ToString(SourceNode.TargetVariable);
      ModelVariableExpression = Convert.ToString(SourceNode.ModelVariableExpression);
      SuppressValidations = SourceNode.SuppressValidations;
      ModelDefinitions = PrepareModelDefinitions();
      // The node's saved dictionaries are passed in so each new row is prefilled with the
      // expression previously assigned to its variable.
      PrepareInputVariables(SourceNode.InputVariableAssignments);
      PrepareOutputVariables(SourceNode.OutputVariableAssignments);

      // The handler is attached last, so the property assignments made during initialization
      // neither mark the editor dirty nor re-query the OK command.
      AutoCleanupAction(() => PropertyChanged += OnViewModelPropertyChanged, () => PropertyChanged -= OnViewModelPropertyChanged);
    }

    private void OnViewModelPropertyChanged(object source, PropertyChangedEventArgs args)
    {
      // Only these editable properties count. Changes to derived or list properties such as
      // ModelDefinitions or InputVariables are ignored here.
      if (!args.WasRaisedForProperty(nameof(ModelDefinition), nameof(ProcessProperty), nameof(ModelVariableExpression), nameof(Description), nameof(SuppressValidations), nameof(TargetVariable)))
      {
        return;
      }

      OkButtonCommand.RaiseCanExecuteChanged();
      MarkDirty();
    }

    protected override bool CanExecuteOkCommand()
    {
      // A model, a process and a non-blank target name are all required. Without them the method
      // falls through to false.
      if (ModelDefinition != null && ProcessProperty != null && !string.IsNullOrWhiteSpace(TargetVariable))
      {
        if (OutputVariables != null)
        {
          // Blank output values are allowed, but every non-blank one must name an existing diagram
          // variable. For example, with outputs "total" and "" the blank row is skipped and
          // "total" must be found by FindVariable.
          if (OutputVariables.Where(variableAssignmentData => !string.IsNullOrWhiteSpace(variableAssignmentData.Value)).Any(variableAssignmentData => DiagramContext.FindVariable(variableAssignmentData.Value) == null))
          {
            return false;
          }
        }

        // A blank expression is accepted for every model type. UpdateNode then treats the run as
        // static.
        if (string.IsNullOrWhiteSpace(ModelVariableExpression))
        {
          return true;
        }

        // A non-blank expression only passes if it parses and the model is an entity,
        // data-transfer or state-machine definition. Other model types with an expression fall
        // through to false.
        if (DiagramContext.ParseExpression(ModelVariableExpression) is IExpression expression)
        {
          // For a state machine, any expression that parses is accepted without a type check.
          if (ModelDefinition.ModelType == ModelType.StateMachineDefinition)
          {
            return true;
          }
          if (ModelDefinition is IEntityDefinition entityModelDefinition)
          {
            return IsInstanceExpressionValidEntity(entityModelDefinition, expression);
          }

          if (ModelDefinition is IDataTransferDefinition dataTransferModelDefinition)
          {
            return IsInstanceExpressionValidDataTransfer(dataTransferModelDefinition, expression);
          }
        }
      }

      return false;
    }

    private bool IsInstanceExpressionValidEntity(IEntityDefinition modelDefinition, IExpression expression)
    {
      // An expression whose DataType is not an ITypeDefinition fails the check.
      if (modelDefinition != null && expression.DataType is ITypeDefinition expressionReturnType)
      {
        // The candidate set is the model's descendants plus its extensions, with duplicates
        // removed through Contains. For example, if Order has the descendant SpecialOrder, an
        // expression typed SpecialOrder passes and one typed Customer fails.
        var allEntityDefinitions = EntityDefinitionService.Current.FindDescendants(modelDefinition, DiagramContext.OperatingContext, true).ToList();

        foreach (var entityDefinition in EntityDefinitionService.Current.FindAllExtensions(modelDefinition, DiagramContext.OperatingContext, true))
        {
          if (!allEntityDefinitions.Contains(entityDefinition))
          {
            allEntityDefinitions.Add(entityDefinition);
          }
        }

        // The match is made against the expression type's InnerTypeDefinition, not the type
        // itself.
        return allEntityDefinitions.Any(matchingDefinition => matchingDefinition.Equals(expressionReturnType.InnerTypeDefinition));
      }

      return false;
    }

    private bool IsInstanceExpressionValidDataTransfer(IDataTransferDefinition modelDefinition, IExpression expression)
    {
      if (modelDefinition != null && expression.DataType is ITypeDefinition expressionReturnType)
      {
        // Unlike the entity check, only descendants are considered here; extensions are not
        // included.
        var allDataTransferDefinitions = DataTransferDefinitionService.Current.FindDescendants(modelDefinition, DiagramContext.OperatingContext, true).ToList();

        return allDataTransferDefinitions.Any(matchingDefinition => matchingDefinition.Equals(expressionReturnType.InnerTypeDefinition));
      }

      return false;
    }

    private ObservableCollection<IPropertiesProviderModelDefinition> PrepareModelDefinitions()
    {
      // The list starts empty and gains definitions according to the owner type. An owner type not
      // covered by the switch yields an empty list.
      IEnumerable<IPropertiesProviderModelDefinition> availableModelDefinitions = Enumerable.Empty<IPropertiesProviderModelDefinition>();
      switch (ProcessOwnerModelType)
      {
        case ModelType.Entity:
          availableModelDefinitions = availableModelDefinitions.Concat(EntityDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(DataTransferDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          break;
        case ModelType.ViewElement:
          availableModelDefinitions = availableModelDefinitions.Concat(EntityDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewElementDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewElementPackDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(DataTransferDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          break;
        case ModelType.View:
          availableModelDefinitions = availableModelDefinitions.Concat(EntityDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewElementDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewElementPackDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(DataTransferDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          break;
        case ModelType.DataTransfer:
          availableModelDefinitions = availableModelDefinitions.Concat(EntityDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(ViewElementDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(DataTransferDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          break;
        case ModelType.StateMachineDefinition:
          availableModelDefinitions = availableModelDefinitions.Concat(EntityDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          availableModelDefinitions = availableModelDefinitions.Concat(DataTransferDefinitionService.Current.RetrieveDefinitions(DiagramContext.OperatingContext));
          break;
      }

      // Models without any process property are dropped, and the rest are sorted by name. Concat
      // is lazy, so the services are queried when ToObservable enumerates.
      return availableModelDefinitions.Where(modelDefinition => modelDefinition.ProcessProperties.Any()).OrderBy(model => model.Name).ToObservable();
    }

    /// <summary>
    /// Turns the edited rows back into parsed expressions keyed by variable definition. Rows with
    /// blank values are left out, so clearing a value removes its assignment. Dictionary.Add throws
    /// if two rows share the same Variable.
    /// </summary>
    private Dictionary<IVariableDefinition, IExpression> PrepareVariableExpressions(IEnumerable<VariableAssignmentData> variableAssignments)
    {
      var variableExpressions = new Dictionary<IVariableDefinition, IExpression>();
      if (variableAssignments != null)
      {
        foreach (var assignmentData in variableAssignments)
        {
          if (string.IsNullOrWhiteSpace(assignmentData.Value))
          {
            continue;
          }

          IExpression expression = DiagramContext.ParseExpression(assignmentData.Value);
          variableExpressions.Add(assignmentData.Variable, expression);
        }
      }

      return variableExpressions;
    }

    private void PrefillTargetVariableName()
    {
      // If either selection is missing, the target name is cleared rather than left stale.
      if (ModelDefinition == null || ProcessProperty == null)
      {
        TargetVariable = null;
        return;
      }

      // For example, model "Order" and process "Approve" give "OrderApproveResult". Any name the
      // user typed is overwritten whenever the process changes.
      TargetVariable = $"{ModelDefinition.Name}{ProcessProperty.Name}Result";
    }

    private void PrepareInputVariables(Dictionary<IVariableDefinition, IExpression> variableExpressions)
    {

      // An empty list, not null, is used when no process is selected, so the rows clear but the
      // property never holds null after a rebuild.
      List<VariableAssignmentData> variableAssignmentData = new List<VariableAssignmentData>();
      if (ProcessProperty != null)
      {
        IEnumerable<IVariableDefinition> variables = ProcessProperty.ProcessDefinition.RetrieveInputVariables();
        variableAssignmentData = PrepareVariableAssignmentData(variableExpressions, variables);
      }

      InputVariables = variableAssignmentData;
    }

    private void PrepareOutputVariables(Dictionary<IVariableDefinition, IExpression> variableExpressions)
    {
      List<VariableAssignmentData> variableAssignmentData = new List<VariableAssignmentData>();
      if (ProcessProperty != null)
      {
        IEnumerable<IVariableDefinition> variables = ProcessProperty.ProcessDefinition.RetrieveOutputVariables();
        variableAssignmentData = PrepareVariableAssignmentData(variableExpressions, variables);
      }

      OutputVariables = variableAssignmentData;
    }

    private List<VariableAssignmentData> PrepareVariableAssignmentData(Dictionary<IVariableDefinition, IExpression> variableExpressions, IEnumerable<IVariableDefinition> variables)
    {
      var variableAssignmentData = new List<VariableAssignmentData>();
      if (variables != null)
      {
        // Rows are ordered by VariableId. Saved expressions are matched by MemberName rather than
        // by definition identity, so they still attach when the definitions are reloaded objects.
        foreach (var variable in variables.OrderBy(variable => variable.VariableId))
        {
          string expressionExpressionText = null;
          if (!variableExpressions.IsNullOrEmpty())
          {
            var matchingAssignment = variableExpressions.FirstOrDefault(keyValuePair => keyValuePair.Key.MemberName == variable.MemberName);
            // FirstOrDefault returns the default pair when nothing matches, so comparing against
            // the default detects a missing assignment.
            if (!matchingAssignment.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)))
            {
              expressionExpressionText = Convert.ToString(matchingAssignment.Value);
            }
          }

          var assignmentData = new VariableAssignmentData(variable, expressionExpressionText);
          // Each row's change event is wired with a paired unsubscribe, which AutoCleanupAction
          // runs when the editor cleans up.
          AutoCleanupAction(() => { assignmentData.PropertyChanged += OnAssignmentDataPropertyChanged; }, () => { assignmentData.PropertyChanged -= OnAssignmentDataPropertyChanged; });
          variableAssignmentData.Add(assignmentData);
        }
      }

      return variableAssignmentData;
    }

    /// <summary>
    /// Edits inside a row do not reach OnViewModelPropertyChanged, so they mark the editor dirty
    /// and re-check OK here.
    /// </summary>
    private void OnAssignmentDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      MarkDirty();
      OkButtonCommand.RaiseCanExecuteChanged();
    }

    protected override void UpdateNode()
    {
      SourceNode.ModelDefinition = ModelDefinition;
      SourceNode.ProcessProperty = ProcessProperty;
      // The target is registered on the node by name rather than assigned as a variable object.
      SourceNode.RegisterTargetVariableFromName(TargetVariable);
      // The RunProcessType chosen below depends on whether this parse produced an expression: null
      // means a static or type-level run.
      SourceNode.ModelVariableExpression = DiagramContext.ParseExpression(ModelVariableExpression);
      SourceNode.SuppressValidations = SuppressValidations;

      if (ModelDefinition != null)
      {
        // For example, an entity with an expression becomes EntityInstance and one without becomes
        // EntityStatic. View and DataTransfer both map to DataTransferInstance. Other model types
        // leave RunProcessType unchanged.
        switch (ModelDefinition.ModelType)
        {
          case ModelType.Entity:
            SourceNode.RunProcessType = SourceNode.ModelVariableExpression != null ? RunProcessType.EntityInstance : RunProcessType.EntityStatic;
            break;
          case ModelType.View:
          case ModelType.DataTransfer:
            SourceNode.RunProcessType = RunProcessType.DataTransferInstance;
            break;
          case ModelType.ViewElement:
            SourceNode.RunProcessType = RunProcessType.Element;
            break;
          case ModelType.StateMachineDefinition:
            SourceNode.RunProcessType = SourceNode.ModelVariableExpression != null ? RunProcessType.StateMachineProcessInstance : RunProcessType.StateMachineProcessType;
            break;
        }
      }


      // Both dictionaries are rebuilt from the current rows, so assignments belonging to a
      // previously selected process are replaced, not merged.
      SourceNode.InputVariableAssignments = PrepareVariableExpressions(InputVariables);
      SourceNode.OutputVariableAssignments = PrepareVariableExpressions(OutputVariables);
    }
  }
}
