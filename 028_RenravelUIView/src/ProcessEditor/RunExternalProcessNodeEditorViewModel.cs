/*
 * Edits a RunExternalProcessNode. InitializeNodeEditorViewModel copies the node's reference,
 * process, target variable and saved assignments into this object, and UpdateNode writes them
 * back, with row values parsed into expressions. Choosing a reference clears the process. Choosing
 * a process rebuilds the input and output rows from its parameters and resets the target variable
 * name. Row edits, and changes to the process, Description or target variable, mark the editor
 * dirty and refresh the OK command's state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MiriRa;
using MiriRa.ExternalService;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ProcessEditor
{
	public class RunExternalProcessNodeEditorViewModel : ProcessNodeViewModelBase, IRunExternalProcessNodeEditorViewModel, IVariableOriginatorNodeEditorViewModel
	{
		#region Properties

		public String TargetVariable
		{
			get
			{
				return _TargetVariable;
			}
			set
			{
				// Ordinal comparison, so a change in letter case alone still counts as a change
				// and raises both notifications.
				if(String.Equals(_TargetVariable, value, StringComparison.Ordinal)) return;
				OnPropertyChanging(nameof(TargetVariable));
				_TargetVariable = value;
				OnPropertyChanged(nameof(TargetVariable));
			}
		}
		private String _TargetVariable;

		/// <summary>The process node for editing</summary>
		public new RunExternalProcessNode SourceNode
		{
			get
			{
				// The cast assumes the base node is a RunExternalProcessNode; any other node type
				// throws InvalidCastException here.
				return (RunExternalProcessNode)base.SourceNode;
			}
			set
			{
				OnPropertyChanging(nameof(SourceNode));
				
				if(Object.Equals(SourceNode, value))
				{
					return;
				}

				base.SourceNode = value;
				OnPropertyChanged(nameof(SourceNode));
			}
		}

		/// <summary>
		/// Gets the list of available external processes of the selected external reference.
		/// </summary>
		public ObservableCollection<IExternalProcessDefinition> ExternalProcesses
		{
			get
			{
				// Null until a reference is chosen. Every read queries the service and builds a
				// new sorted collection, so bindings refresh when the reference setter raises
				// change for this property.
				if(ExternalReferenceDefinition == null) return null;
				return ExternalReferenceDefinitionService.Current.RetrieveExternalProcessDefinitions(OperatingContext, ExternalReferenceDefinition)
					.OrderBy(service => service.Name).ToObservable();
			}
		}

		/// <summary>
		/// Gets the list of available external references.
		/// </summary>
		public ObservableCollection<IExternalReferenceDefinition> ExternalReferences
		{
			get
			{
				// The loaded list is cached only when it has items; an empty result is not cached,
				// so the service is queried again on each read.
				if(_ExternalReferences.IsNullOrEmpty())
				{
					ObservableCollection<IExternalReferenceDefinition> services = new ObservableCollection<IExternalReferenceDefinition>();
					services.AddRange(ExternalReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext));
					_ExternalReferences = services.OrderBy(service => service.Name).ToObservable();
				}
				return _ExternalReferences;
			}
		}
		private ObservableCollection<IExternalReferenceDefinition> _ExternalReferences;

		/// <summary>
		/// Gets and sets the external reference definition of the node.
		/// </summary>
		public IExternalReferenceDefinition ExternalReferenceDefinition
		{
			get
			{
				return _ExternalReferenceDefinition;
			}
			set
			{
				if(Object.Equals(_ExternalReferenceDefinition, value)) return;
				// ExternalProcesses is computed from this field, so its notifications are raised
				// around the change as well.
				OnPropertyChanging(nameof(ExternalProcesses));
				OnPropertyChanging(nameof(ExternalReferenceDefinition));
				_ExternalReferenceDefinition = value;
				OnPropertyChanged(nameof(ExternalProcesses));
				OnPropertyChanged(nameof(ExternalReferenceDefinition));
				// Clearing the process also empties the input and output rows and sets the target
				// variable to null, because a process of the old reference no longer applies.
				ExternalProcessDefinition = null;
			}
		}
		private IExternalReferenceDefinition _ExternalReferenceDefinition;

		/// <summary>
		/// Gets and sets the external process definition of the node.
		/// </summary>
		public IExternalProcessDefinition ExternalProcessDefinition
		{
			get
			{
				return _ExternalProcessDefinition;
			}
			set
			{
				if(Object.Equals(_ExternalProcessDefinition, value)) return;
				OnPropertyChanging(nameof(ExternalProcessDefinition));
				_ExternalProcessDefinition = value;
				OnPropertyChanged(nameof(ExternalProcessDefinition));
				// Rows are rebuilt without saved assignments, so values typed for the previous
				// process are dropped, and the target name is then regenerated from the new
				// process name.
				SetInputVariablesFromDefinition();
				SetOutputVariablesFromDefinition();
				UpdateTargetVariableFromDefinition();
			}
		}
		private IExternalProcessDefinition _ExternalProcessDefinition;

		public IEnumerable<VariableAssignmentData> InputVariables
        {
            get
            {
				return _InputVariables;
            }
			private set
            {
				// Reference comparison; each rebuild passes a new list, so every rebuild raises
				// notifications even when the rows look the same.
				if(ReferenceEquals(InputVariables, value)) return;
				// AreInputVariablesAvailable is derived from this list, so its notifications wrap
				// the change.
				OnPropertyChanging(nameof(AreInputVariablesAvailable));
				OnPropertyChanging(nameof(InputVariables));
				_InputVariables = value;
				OnPropertyChanged(nameof(InputVariables));
				OnPropertyChanged(nameof(AreInputVariablesAvailable));
			}
        }
		private IEnumerable<VariableAssignmentData> _InputVariables;

		public IEnumerable<VariableAssignmentData> OutputVariables
		{
			get
			{
				return _OutputVariables;
			}
			private set
			{
				if(ReferenceEquals(OutputVariables, value)) return;
				OnPropertyChanging(nameof(AreOutputVariablesAvailable));
				OnPropertyChanging(nameof(OutputVariables));
				_OutputVariables = value;
				OnPropertyChanged(nameof(OutputVariables));
				OnPropertyChanged(nameof(AreOutputVariablesAvailable));
			}
		}
		private IEnumerable<VariableAssignmentData> _OutputVariables;
		
		public Boolean AreInputVariablesAvailable
		{
			get
			{
				// True only when the list is non-null and holds at least one row.
				return !InputVariables.IsNullOrEmpty();
			}
		}

		public Boolean AreOutputVariablesAvailable
		{
			get
			{
				return !OutputVariables.IsNullOrEmpty();
			}
		}

		#endregion

		#region Initialization

		public RunExternalProcessNodeEditorViewModel(IRunExternalProcessNodeEditorView view)
			: base(view)
		{
		}

		/// <summary>
		/// Backing fields are set directly rather than through the setters. The process setter
		/// would rebuild the rows without the node's saved assignments and overwrite the stored
		/// target variable name.
		/// </summary>
		protected override void InitializeNodeEditorViewModel()
		{
			_ExternalReferenceDefinition = SourceNode.ExternalReferenceDefinition;
			_ExternalProcessDefinition = SourceNode.ExternalProcessDefinition;
			TargetVariable = Convert.ToString(SourceNode.TargetVariable);

			// Here the node's saved assignments are passed, so existing rows start with their
			// stored expression text.
			SetInputVariablesFromDefinition(SourceNode.InputVariableAssignments);
			SetOutputVariablesFromDefinition(SourceNode.OutputVariableAssignments);

			// The handler is attached only after the initial values are loaded, so loading does
			// not mark the editor dirty; the paired action detaches it again.
			AutoCleanupAction(
				() => PropertyChanged += mapping_PropertyChanged,
				() => PropertyChanged -= mapping_PropertyChanged
			);
		}

		#endregion


		#region Methods

		/// <summary>
		/// Determines whether the OK command can be executed.
		/// </summary>
		protected override Boolean CanExecuteOkCommand()
		{
			// With a process chosen and no output rows, OK is allowed whatever the target variable
			// is. If output rows exist, the target variable must not be blank.
			return ExternalProcessDefinition != null && (!AreOutputVariablesAvailable || !String.IsNullOrWhiteSpace(TargetVariable));
		}

		protected override void UpdateNode()
		{
			SourceNode.ExternalReferenceDefinition = ExternalReferenceDefinition;
			SourceNode.ExternalProcessDefinition = ExternalProcessDefinition;
			SourceNode.RegisterTargetVariableFromName(TargetVariable);
			// Rows with blank values are left out, so the node can receive an empty dictionary.
			SourceNode.InputVariableAssignments = ExpressionsFromAssignmentData(InputVariables);
			SourceNode.OutputVariableAssignments = ExpressionsFromAssignmentData(OutputVariables);
		}

		private Dictionary<IVariableDefinition, IExpression> ExpressionsFromAssignmentData(IEnumerable<VariableAssignmentData> assignmentData)
        {
			Dictionary<IVariableDefinition, IExpression> assignments = new Dictionary<IVariableDefinition, IExpression>();

			if(assignmentData != null)
            {
				foreach(VariableAssignmentData assignment in assignmentData)
                {
					if(!String.IsNullOrWhiteSpace(assignment.Value))
                    {
						// The row text is parsed through the diagram context, and the row's
						// variable definition becomes the key.
						IExpression assignmentValue = DiagramContext.ParseExpression(assignment.Value);
						assignments.Add(assignment.Variable, assignmentValue);
					}
				}
            }
			return assignments;
        }
		
		private void UpdateTargetVariableFromDefinition()
        {
			// A process named Lookup gives LookupResult; with no process the name becomes null.
			TargetVariable = ExternalProcessDefinition != null ? String.Format("{0}Result", ExternalProcessDefinition.Name) : null;
        }

		private void SetInputVariablesFromDefinition(Dictionary<IVariableDefinition, IExpression> assignments = null)
        {
			List<VariableAssignmentData> inputVariables = new List<VariableAssignmentData>();

			if(ExternalProcessDefinition != null)
            {
				ExternalProcessParameterCollection inputParameters = ExternalProcessDefinition.InputParameters;
				// When assignments is null, as it is from the process setter, every row starts
				// with a null value.
				inputVariables = InitializeVariablesFromParameters(assignments, inputParameters, VariableType.Input);
			}

			InputVariables = inputVariables;
		}

		private void SetOutputVariablesFromDefinition(Dictionary<IVariableDefinition, IExpression> assignments = null)
		{
			List<VariableAssignmentData> outputVariables = new List<VariableAssignmentData>();

			if(ExternalProcessDefinition != null)
			{
				ExternalProcessParameterCollection outputParameters = ExternalProcessDefinition.OutputParameters;
				outputVariables = InitializeVariablesFromParameters(assignments, outputParameters, VariableType.Output);
			}

			OutputVariables = outputVariables;
		}

		private List<VariableAssignmentData> InitializeVariablesFromParameters(Dictionary<IVariableDefinition, IExpression> assignments, IEnumerable<ExternalProcessParameter> parameters, VariableType variableType)
        {
			List<VariableAssignmentData> inputVariables = new List<VariableAssignmentData>();

			if (parameters != null)
			{
				// Rows are sorted by parameter name. Each row gets a new VariableDefinition built
				// from the parameter's name, its data type and the input or output kind.
				foreach(ExternalProcessParameter parameter in parameters.OrderBy(p => p.Name))
				{
					String variableValue = null;
					if(!assignments.IsNullOrEmpty())
					{
						// A saved assignment is matched by comparing the variable's MemberName
						// with the parameter name; the first match wins. Comparing with the
						// default pair detects that nothing matched.
						var pair = assignments.FirstOrDefault(keyValuePair => keyValuePair.Key.MemberName == parameter.Name);
						if(!pair.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)))
						{
							variableValue = Convert.ToString(pair.Value);
						}
					}
					IVariableDefinition variableDefinition = new VariableDefinition(parameter.Name, parameter.DataType, variableType);
					VariableAssignmentData variableAssignmentData = new VariableAssignmentData(variableDefinition, variableValue);
					// Each row's changes are routed to PropertyChanged_Variable. A rebuild
					// subscribes the new rows, with paired unsubscribe actions.
					AutoCleanupAction(
						() => variableAssignmentData.PropertyChanged += PropertyChanged_Variable,
						() => variableAssignmentData.PropertyChanged -= PropertyChanged_Variable
					);
					inputVariables.Add(variableAssignmentData);
				}
			}
			return inputVariables;
		}

		private void PropertyChanged_Variable(Object sender, PropertyChangedEventArgs e)
        {
			// Any change to a row marks the editor dirty and re-evaluates whether OK can run.
			MarkDirty();
			OkButtonCommand.RaiseCanExecuteChanged();
		}

		private void mapping_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// Only these three properties trigger the refresh; other notifications from this
			// object, such as InputVariables, are ignored here.
			if(e.WasRaisedForProperty(nameof(ExternalProcessDefinition), nameof(Description), nameof(TargetVariable)))
			{
				OkButtonCommand.RaiseCanExecuteChanged();
				MarkDirty();
			}
		}

		#endregion
	}
}
