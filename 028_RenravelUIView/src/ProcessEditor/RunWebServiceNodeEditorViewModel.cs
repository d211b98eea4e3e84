/*
 * View model for the dialog that edits a node which calls a web service in a process diagram.
 * Initialization copies the node's settings into bindable properties. Picking a service reference
 * clears the chosen process and reloads the process list from the REST, SOAP or gRPC definition
 * service that matches the reference's type. Picking a process rebuilds the input and output
 * parameter rows with empty text and resets the target variable name. Property and row edits mark
 * the editor dirty and re-evaluate the OK command, and UpdateNode writes everything back, parsing
 * row text into expressions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;

namespace Renravel.UI.View.ProcessEditor
{
	public class RunWebServiceNodeEditorViewModel
		: ProcessNodeViewModelBase, IRunWebServiceNodeEditorViewModel
	{
		private IEnumerable<VariableAssignmentData> _inputVariables;
		private IEnumerable<VariableAssignmentData> _outputVariables;
		private IWebServiceProcessDefinition _serviceProcessDefinition;
		private IServiceReferenceDefinition _serviceReferenceDefinition;
		/// <summary>
		/// Cache for ServiceReferences, filled lazily by its getter rather than through a setter.
		/// </summary>
		private ObservableCollection<IServiceReferenceDefinition> _serviceReferences;
		private string _targetVariable;
		private bool _runAsEvent;
		private bool _suppressValidations;
		/// <summary>
		/// Processes offered for the current ServiceReferenceDefinition; rebuilt by
		/// UpdateServiceProcessDefinitionAvailableDefinitions.
		/// </summary>
		private ObservableCollection<IServiceProcessDefinition> _serviceProcesses;

		public string TargetVariable
		{
			get => _targetVariable;
			set
			{
				if (String.Equals(_targetVariable, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging();
				_targetVariable = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Depends on ServiceProcessDefinition, so that setter raises change notifications for this
		/// property too.
		/// </summary>
		public bool AllowRunAsEvent => ServiceProcessDefinition != null && ServiceProcessDefinition.IsRenravelWebService;

		public new RunWebServiceNode SourceNode
		{
			get => (RunWebServiceNode) base.SourceNode;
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

		public bool RunAsEvent
		{
			get => _runAsEvent;
			set
			{
				if (_runAsEvent == value)
				{
					return;
				}

				OnPropertyChanging();
				_runAsEvent = value;
				OnPropertyChanged();
			}
		}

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

		public ObservableCollection<IServiceProcessDefinition> ServiceProcesses
		{
			get => _serviceProcesses;
			set
			{
				OnPropertyChanging();

				if (Equals(ServiceProcesses, value))
				{
					return;
				}

				_serviceProcesses = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Built on first read from all three reference services, sorted by Name. The cache is
		/// rebuilt on every read while it is null or empty, so if no service returns anything, each
		/// read queries all three again. No change notification is raised when the cache is filled.
		/// </summary>
		public ObservableCollection<IServiceReferenceDefinition> ServiceReferences
		{
			get
			{
				if (_serviceReferences.IsNullOrEmpty())
				{
					var references = new ObservableCollection<IServiceReferenceDefinition>();
					references.AddRange(RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext));
					references.AddRange(SoapServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext));
					references.AddRange(GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(OperatingContext));
					_serviceReferences = references.OrderBy(service => service.Name).ToObservable();
				}

				return _serviceReferences;
			}
		}

		public IWebServiceProcessDefinition ServiceProcessDefinition
		{
			get => _serviceProcessDefinition;
			set
			{
				if (Equals(_serviceProcessDefinition, value))
				{
					return;
				}

				// AllowRunAsEvent is derived from this value, so its changing and changed events
				// bracket the assignment together with this property's own events.
				OnPropertyChanging(nameof(AllowRunAsEvent));
				OnPropertyChanging();
				_serviceProcessDefinition = value;
				OnPropertyChanged(nameof(AllowRunAsEvent));
				OnPropertyChanged();
				// Passing null drops any earlier assignments, so every parameter row of the new
				// process starts with no expression text.
				PopulateVariables(null);
				PopulateOutputVariables(null);
				// Runs last and overwrites any typed name: a process named GetOrder yields
				// GetOrderResult, and a null process yields null, which disables OK.
				SetDefaultTargetVariableName();
			}
		}

		public IServiceReferenceDefinition ServiceReferenceDefinition
		{
			get => _serviceReferenceDefinition;
			set
			{
				if (Equals(_serviceReferenceDefinition, value))
				{
					return;
				}

				OnPropertyChanging();
				_serviceReferenceDefinition = value;
				OnPropertyChanged();
				// The old process belongs to the previous reference, so it is cleared before the
				// list is reloaded. This raises ServiceProcessDefinition notifications only if a
				// process was selected.
				ServiceProcessDefinition = null;
				UpdateServiceProcessDefinitionAvailableDefinitions();
			}
		}

		public IEnumerable<VariableAssignmentData> InputVariables
		{
			get => _inputVariables;
			private set
			{
				// Reference comparison; the populate methods always pass a new list, so
				// notifications fire on every rebuild.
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

		public bool AreInputVariablesAvailable => !InputVariables.IsNullOrEmpty();

		public bool AreOutputVariablesAvailable => !OutputVariables.IsNullOrEmpty();

		public RunWebServiceNodeEditorViewModel( IRunWebServiceNodeEditorView view )
			: base( view )
		{
		}

		/// <summary>
		/// The order matters. Setting the reference clears the process and loads the list. Setting
		/// the process builds empty rows and a default target name, which the node's stored target
		/// name and assignments then replace. Events are attached last, so these loading
		/// assignments happen before OnPropertyChange is subscribed.
		/// </summary>
		protected override void InitializeNodeEditorViewModel()
		{
			ServiceReferenceDefinition = SourceNode.ServiceReferenceDefinition;
			ServiceProcessDefinition = SourceNode.ServiceProcessDefinition;
			TargetVariable = Convert.ToString(SourceNode.TargetVariable);
			RunAsEvent = SourceNode.RunAsEvent;
			SuppressValidations = SourceNode.SuppressValidations;
			PopulateVariables(SourceNode.InputVariableAssignments);
			PopulateOutputVariables(SourceNode.OutputVariableAssignments);
			AutoCleanupAction(AttachEvents, DetachEvents);
		}

		protected override bool CanExecuteOkCommand()
		{
			// For example, a selected process with a target of "   " still keeps OK disabled.
			return ServiceProcessDefinition != null && !String.IsNullOrWhiteSpace(TargetVariable);
		}

		protected override void UpdateNode()
		{
			SourceNode.ServiceReferenceDefinition = ServiceReferenceDefinition;
			SourceNode.ServiceProcessDefinition = ServiceProcessDefinition;
			SourceNode.RegisterTargetVariableFromName(TargetVariable);
			SourceNode.RunAsEvent = RunAsEvent;
			SourceNode.SuppressValidations = SuppressValidations;
			// Rows with blank text are left out, so clearing a row's text removes its assignment
			// from the node.
			SourceNode.InputVariableAssignments = PopulateDictionary(InputVariables);
			SourceNode.OutputVariableAssignments = PopulateDictionary(OutputVariables);
		}

		private Dictionary<IVariableDefinition, IExpression> PopulateDictionary(IEnumerable<VariableAssignmentData> variables)
		{
			Dictionary<IVariableDefinition, IExpression> newDictionary = new Dictionary<IVariableDefinition, IExpression>();
			if (variables == null)
			{
				return newDictionary;
			}

			foreach (VariableAssignmentData variable in variables)
			{
				// Whitespace-only values count as unassigned and are never parsed.
				if (String.IsNullOrWhiteSpace(variable.Value))
				{
					continue;
				}

				IExpression newExpression = DiagramContext.ParseExpression(variable.Value);
				// Dictionary.Add throws ArgumentException if two rows carry equal Variable keys.
				newDictionary.Add(variable.Variable, newExpression);
			}

			return newDictionary;
		}

		private void SetDefaultTargetVariableName()
		{
			TargetVariable = ServiceProcessDefinition == null ? null : $"{ServiceProcessDefinition.Name}Result";
		}

		/// <summary>
		/// With no process selected, InputVariables becomes an empty list, not null, and
		/// AreInputVariablesAvailable is false.
		/// </summary>
		private void PopulateVariables(Dictionary<IVariableDefinition, IExpression> assignments)
		{
			var inputVariables = new List<VariableAssignmentData>();
			if (ServiceProcessDefinition != null)
			{
				inputVariables = PopulateFromAssignments(assignments, ServiceProcessDefinition.RetrieveInputParameters(), VariableType.ServiceInput);
			}

			InputVariables = inputVariables;
		}

		private void PopulateOutputVariables( Dictionary< IVariableDefinition, IExpression> assignments)
		{
			var outputVariables = new List<VariableAssignmentData>();
			if (ServiceProcessDefinition != null)
			{
				outputVariables = PopulateFromAssignments(assignments, ServiceProcessDefinition.RetrieveOutputParameters(), VariableType.ServiceOutput);				
			}
			OutputVariables = outputVariables;
		}

		/// <summary>
		/// Returns one row per parameter, ordered by parameter name. A stored assignment is matched
		/// when its key's MemberName equals the parameter name. For example, parameters b and a
		/// give rows a then b, and an assignment keyed with MemberName a puts its expression's
		/// string form into row a. Parameters without a match get null text.
		/// </summary>
		private List<VariableAssignmentData> PopulateFromAssignments(Dictionary<IVariableDefinition, IExpression> assignments, IEnumerable<IProcessParameter> parameters, VariableType variableType)
		{
			var variables = new List<VariableAssignmentData>();
			if (parameters == null)
			{
				return variables;
			}
			foreach (var currentParameter in parameters.OrderBy(p => p.Name))
			{
				String expressionText = null;
				if (!assignments.IsNullOrEmpty())
				{
					KeyValuePair<IVariableDefinition, IExpression> exp = assignments.FirstOrDefault(keyValuePair => keyValuePair.Key.MemberName == currentParameter.Name);
					// A default pair has a null key, which means FirstOrDefault found no matching
					// assignment.
					if (!exp.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)))
					{
						expressionText = Convert.ToString(exp.Value);
					}
				}

				// A new VariableDefinition is made for each parameter, carrying the parameter's
				// name, data type and optional flag; the variableType argument tells input rows
				// from output rows.
				var parameter = new VariableDefinition(currentParameter.Name, currentParameter.DataType, variableType, VariableClassificationType.Reference) { IsOptional = currentParameter.IsOptional };
				var assignment = new VariableAssignmentData(parameter, expressionText);
				// Each row's PropertyChanged handler is registered through AutoCleanupAction, so
				// row edits reach SelectedVariable_PropertyChanged.
				AutoCleanupAction(() => assignment.PropertyChanged += SelectedVariable_PropertyChanged,
				                  () => assignment.PropertyChanged -= SelectedVariable_PropertyChanged);
				variables.Add(assignment);
			}

			return variables;
		}

		/// <summary>
		/// Any change on any row marks the editor dirty and re-evaluates OK, whichever row property
		/// changed.
		/// </summary>
		private void SelectedVariable_PropertyChanged( object sender, PropertyChangedEventArgs e)
		{
			MarkDirty();
			OkButtonCommand.RaiseCanExecuteChanged();
		}

		private void OnPropertyChange(object sender, PropertyChangedEventArgs e)
		{
			// Only these properties count as user edits. ServiceReferenceDefinition is not listed;
			// it reaches this handler only through the ServiceProcessDefinition reset it causes.
			if( e.WasRaisedForProperty(nameof(ServiceProcessDefinition),
			                           nameof(Description),
			                           nameof(RunAsEvent),
			                           nameof(TargetVariable),
			                           nameof(SuppressValidations)))
			{
				OkButtonCommand.RaiseCanExecuteChanged();
				MarkDirty();
			}
		}

		/// <summary>
		/// The existing collection is reused and cleared, or created if absent, before loading.
		/// </summary>
		private void UpdateServiceProcessDefinitionAvailableDefinitions()
		{
			if (ServiceProcesses == null)
			{
				ServiceProcesses = new ObservableCollection<IServiceProcessDefinition>();
			}
			else
			{
				ServiceProcesses.Clear();
			}
			// These are separate checks, so a reference matching more than one interface gathers
			// processes from each matching service. A null reference leaves the list empty.
			if (ServiceReferenceDefinition is IRestServiceReferenceDefinition)
			{
				var restService = ServiceReferenceDefinition as IRestServiceReferenceDefinition;
				ServiceProcesses.AddRange(RestServiceReferenceDefinitionService.Current.RetrieveRestServiceProcesses(OperatingContext, restService));
			}
			if (ServiceReferenceDefinition is ISoapServiceReferenceDefinition)
			{
				var soapService = ServiceReferenceDefinition as ISoapServiceReferenceDefinition;
				ServiceProcesses.AddRange(SoapServiceReferenceDefinitionService.Current.RetrieveSoapServiceProcesses(OperatingContext, soapService));
			}
			if (ServiceReferenceDefinition is IGrpcServiceReferenceDefinition)
			{
				var grpcService = ServiceReferenceDefinition as IGrpcServiceReferenceDefinition;
				ServiceProcesses.AddRange(GrpcServiceReferenceDefinitionService.Current.RetrieveGrpcServiceProcesses(OperatingContext, grpcService));
			}
			// Replaces the collection with a new sorted instance, so the setter's Equals check
			// fails and bindings receive a change notification.
			ServiceProcesses = ServiceProcesses.OrderBy(service => service.Name).ToObservable();
		}

		private void AttachEvents()
		{
			// Paired with DetachEvents through AutoCleanupAction in InitializeNodeEditorViewModel.
			PropertyChanged += OnPropertyChange;
		}

		private void DetachEvents()
		{
			PropertyChanged -= OnPropertyChange;
		}
	}
}
