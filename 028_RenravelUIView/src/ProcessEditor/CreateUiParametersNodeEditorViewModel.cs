/*
 * Edits a node that builds UI parameters. The user picks a view or view element pack definition,
 * then one of its process properties whose process is a query service or action process, then
 * enters values for that process's input variables and names a target variable. Initialization
 * loads the node's stored values before the view model listens to its own changes, so later edits
 * mark it dirty and re-check the OK command. Changing the container clears the process property,
 * which rebuilds the parameter rows. On OK the selections are written back and each non-blank
 * value is parsed into an expression.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace Renravel.UI.View.ProcessEditor
{
  public class CreateUiParametersNodeEditorViewModel
    : ProcessNodeViewModelBase, ICreateUiParametersNodeEditorViewModel
  {
    public CreateUiParametersNodeEditorViewModel(ICreateUiParametersNodeEditorView view) :
      base(view)
    {
      Title = "Create Parameters";
    }

    public new CreateUiParametersNode SourceNode
    {
      get => (CreateUiParametersNode) base.SourceNode;
      set
      {
        OnPropertyChanging();
        if (Equals(SourceNode, value)) { return; }
        base.SourceNode = value;
        OnPropertyChanged();
      }
    }

    public string Variable
    {
      get => _variable;
      set
      {
        if (string.Equals(_variable, value, StringComparison.Ordinal)) { return; }
        OnPropertyChanging();
        _variable = value;
        OnPropertyChanged();
      }
    }

    public ObservableCollection<IViewElementContainerDefinition> AvailableViewElementContainerDefinitions
    {
      get
      {
        // The list is built lazily from view definitions followed by element pack definitions.
        // Because the check is emptiness rather than null, an empty result is fetched again on
        // every read.
        if (_availableViewElementContainerDefinitions.IsNullOrEmpty())
        {
          _availableViewElementContainerDefinitions = new ObservableCollection<IViewElementContainerDefinition>();
          _availableViewElementContainerDefinitions.AddRange(ViewDefinitionService.Current
            .RetrieveDefinitions(OperatingContext));
          _availableViewElementContainerDefinitions.AddRange(ViewElementPackDefinitionService.Current
            .RetrieveDefinitions(OperatingContext));
        }

        return _availableViewElementContainerDefinitions;
      }
    }

    public IViewElementContainerDefinition SelectedViewElementContainer
    {
      get => _selectedViewElementContainer;
      set
      {
        if (Equals(_selectedViewElementContainer, value)) { return; }
        // ProcessProperties is derived from the selected container, so its notifications bracket
        // the change as well.
        OnPropertyChanging(nameof(ProcessProperties));
        OnPropertyChanging();
        _selectedViewElementContainer = value;
        OnPropertyChanged(nameof(ProcessProperties));
        OnPropertyChanged();
        // Goes through the setter so the parameter rows are rebuilt. If the property was already
        // null the setter returns early and the rows stay as they were.
        ProcessProperty = null;
      }
    }

    public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
    {
      get
      {
        // Returns null when no container is selected. Otherwise a new filtered collection, sorted
        // by name, is built on each read.
        return SelectedViewElementContainer?.ProcessProperties.Where(property =>
          property.ProcessDefinition.Classification.HasAnyFlag(
            ProcessClassificationType.QueryService, ProcessClassificationType.ActionProcess))
          .OrderBy(processProperty => processProperty.Name)
          .ToObservable();
      }
    }

    public ProcessEntityDefinitionProperty ProcessProperty
    {
      get => _processProperty;
      set
      {
        if (Equals(_processProperty, value)) { return; }
        OnPropertyChanging();
        _processProperty = value;
        OnPropertyChanged();
        // Passing null drops any entered values. Each input variable of the new process starts
        // with a null value.
        UpdateVariableAssignments(null);
      }
    }

    public IEnumerable<VariableAssignmentData> Parameters
    {
      get => _parameters;
      private set
      {
        // This is a reference comparison. UpdateVariableAssignments always passes a new list, so
        // every rebuild raises notifications.
        if (Parameters == value) { return; }
        OnPropertyChanging(nameof(AreParametersAvailable));
        OnPropertyChanging();
        _parameters = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(AreParametersAvailable));
      }
    }

    public bool AreParametersAvailable => !Parameters.IsNullOrEmpty(); 

    protected override void InitializeNodeEditorViewModel()
    {
      // The fields are set directly to skip the setters. This avoids clearing ProcessProperty and
      // rebuilding the parameters with null.
      _selectedViewElementContainer = SourceNode.ViewElementContainer;
      _processProperty = SourceNode.ProcessProperty;
      Variable = Convert.ToString(SourceNode.TargetVariable);
      // Stored parameters are matched to input variables by name, so their saved values reappear
      // in the rows.
      UpdateVariableAssignments(SourceNode.Parameters);
      // This comes after the values are loaded, so loading them does not go through
      // OnSelfPropertyChanged.
      AutoCleanupAction(
        delegate { PropertyChanged += OnSelfPropertyChanged; }, 
        delegate { PropertyChanged -= OnSelfPropertyChanged; });
    }

    protected override bool CanExecuteOkCommand()
    {
      if (SelectedViewElementContainer == null || ProcessProperty == null || string.IsNullOrWhiteSpace(Variable))
      {
        return false;
      }
      var expression = DiagramContext.ParseExpression(Variable);
      if (expression == null)
      {
        return false;
      }
      // OK is enabled only when the parsed variable's type equals InvalidTypeDefinition or a list
      // of UiParameterTypeDefinition. For example, a variable of any other type disables it.
      return Equals(expression.DataType, new InvalidTypeDefinition()) ||
             new ListTypeDefinition(new UiParameterTypeDefinition()).Equals(expression.DataType);
    }

    protected override void UpdateNode()
    {
      SourceNode.ViewElementContainer = SelectedViewElementContainer;
      SourceNode.ProcessProperty = ProcessProperty;
      // Only the name is handed over; the node registers the target variable itself.
      SourceNode.RegisterTargetVariableFromName(Variable);
      SourceNode.Parameters = ComposeParameters(Parameters);
    }

    private void UpdateVariableAssignments(IList<ParameterAssignmentItem> parameters)
    {
      var variableAssignments = new List<VariableAssignmentData>();
      if (ProcessProperty != null)
      {
        // Read-only variables, identity tokens and the member named CurrentUser are left out.
        // Ordering by VariableId keeps the rows in a stable order.
        var inputVariables = ProcessProperty.ProcessDefinition.RetrieveInputVariables()
          .Where(variable => !variable.IsReadOnly && variable.MemberName != "CurrentUser" && !variable.IsIdentityToken)
          .OrderBy(variable => variable.VariableId);
        if (inputVariables != null)
        {
          foreach (var inputVariable in inputVariables)
          {
            string assignedValue = null;
            if (!parameters.IsNullOrEmpty())
            {
              // With duplicate names the first stored item wins. A variable with no match keeps a
              // null value.
              var parameterAssignment =
                parameters.FirstOrDefault(parameter => Convert.ToString(parameter.Name) == inputVariable.MemberName);
              if (parameterAssignment != null)
              {
                assignedValue = Convert.ToString(parameterAssignment.Value);
              }
            }

            var variableAssignmentData = new VariableAssignmentData(inputVariable, assignedValue);
            // Every row is subscribed, so editing any value marks the editor dirty and
            // re-evaluates OK.
            AutoCleanupAction(
              delegate { variableAssignmentData.PropertyChanged += OnParameterPropertyChanged; },
              delegate { variableAssignmentData.PropertyChanged -= OnParameterPropertyChanged; });
            variableAssignments.Add(variableAssignmentData);
          }
        }
      }

      Parameters = variableAssignments;
    }

    private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      MarkDirty();
      OkButtonCommand.RaiseCanExecuteChanged();
    }

    private List<ParameterAssignmentItem> ComposeParameters(IEnumerable<VariableAssignmentData> variableAssignments)
    {
      var parameters = new List<ParameterAssignmentItem>();
      if (variableAssignments != null)
      {
        foreach (var assignment in variableAssignments)
        {
          // Blank values are skipped, so clearing a row removes its assignment. For example,
          // values "a", "" and "b" give two items.
          if (String.IsNullOrWhiteSpace(assignment.Value)) { continue; }
          var expression = DiagramContext.ParseExpression(assignment.Value);
          parameters.Add(new ParameterAssignmentItem(ProcessProperty.ProcessDefinition,
            assignment.Variable.MemberName, expression));
        }
      }

      return parameters;
    }

    private void OnSelfPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Only these properties affect the node's saved state or the OK check; other notifications
      // are ignored.
      if (args.WasRaisedForProperty(nameof(SelectedViewElementContainer), nameof(ProcessProperty), nameof(Variable),
        nameof(Description)))
      {
        OkButtonCommand.RaiseCanExecuteChanged();
        MarkDirty();
      }
    }

    private ObservableCollection<IViewElementContainerDefinition> _availableViewElementContainerDefinitions;
    private ProcessEntityDefinitionProperty _processProperty;
    private IViewElementContainerDefinition _selectedViewElementContainer;
    private IEnumerable<VariableAssignmentData> _parameters;
    private string _variable;
  }
}
