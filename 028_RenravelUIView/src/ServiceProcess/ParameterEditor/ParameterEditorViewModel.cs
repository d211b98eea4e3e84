/*
 * Abstract base for a dialog view model that edits one process parameter, either a new one or an
 * existing ServiceParameterItem. Assigning ServiceParameterItem copies that item's values into the
 * editable properties through UpdateParameter. On commit, PerformCommitChanges either asks the
 * subclass to create a parameter through AddNewParameter or writes the edited values back through
 * UpdateExistingParameter. ModelDefinition must be set before commit, or the commit does nothing.
 * Several setters re-query OkButtonCommand, so the OK button's enabled state follows
 * CanExecuteOkCommand as the user types.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;
using Prism.Commands;

namespace Renravel.UI.View.ServiceProcess.ParameterEditor
{
	public abstract class ParameterEditorViewModel<TModelDefinition, TProcessParameterCollection, TProcessParameter> : DataEditorViewModel, IParameterEditorViewModel<TModelDefinition, TProcessParameterCollection, TProcessParameter>
		where TModelDefinition : class, IParametersProviderModelDefinition<TProcessParameterCollection, TProcessParameter>
		where TProcessParameterCollection : class, IProcessParameterCollection<TProcessParameter>
		where TProcessParameter : class, IProcessParameter
	{
		private string _contractName;
		private string _name;
		private ParameterTypeItem _parameterTypeItem;
		private ServiceParameterItem<TProcessParameter> _serviceParameterItem;
		private string _selectedInputType;
		private TModelDefinition _modelDefinition;
		private VariableType _variableType;
		private ObservableCollection<ParameterTypeItem> _availableTypes;
		private bool _isList;
		private bool _isRequired;
		private ObservableCollection<string> _availableInputTypes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ParameterEditorViewModel(IParameterEditorView view) : base(view)
		{
			// Only AvailableInputTypes gets an initial empty collection; AvailableTypes stays null
			// until it is assigned.
			AvailableInputTypes = new ObservableCollection<string>();
		}

		/// <summary>
		/// PerformCommitChanges calls this when no existing ServiceParameterItem is being edited;
		/// subclasses decide how a new parameter is built from the edited values.
		/// </summary>
		protected abstract void AddNewParameter();

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CanExecuteOkCommand()
		{
			// Example: Name "id" with a type chosen passes when SupportsInputType is false; if a
			// subclass returns true and VariableType is ServiceInput, SelectedInputType must also
			// be non-empty.
			return Name.IsNotEmpty() && ParameterTypeItem != null && (!SupportsInputType || !IsServiceInput || SelectedInputType.IsNotEmpty());
		}

		public virtual TModelDefinition ModelDefinition
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _modelDefinition; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (Equals(_modelDefinition, value))
					return;
				OnPropertyChanging(nameof(ModelDefinition));
				_modelDefinition = value;
				OnPropertyChanged(nameof(ModelDefinition));
			}
		}

		public VariableType VariableType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _variableType; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (_variableType == value) return;
				// IsServiceInput is computed from VariableType, so it is announced before and
				// after the change together with VariableType.
				OnPropertyChanging(nameof(IsServiceInput));
				OnPropertyChanging(nameof(VariableType));
				_variableType = value;
				OnPropertyChanged(nameof(IsServiceInput));
				OnPropertyChanged(nameof(VariableType));
			}
		}

		public ObservableCollection<ParameterTypeItem> AvailableTypes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _availableTypes; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				OnPropertyChanging(nameof(AvailableTypes));
				if (Equals(AvailableTypes, value))
					return;
				_availableTypes = value;
				OnPropertyChanged(nameof(AvailableTypes));
			}
		}

		public ServiceParameterItem<TProcessParameter> ServiceParameterItem
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _serviceParameterItem; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				OnPropertyChanging(nameof(ServiceParameterItem));
				if (Equals(ServiceParameterItem, value))
					return;
				_serviceParameterItem = value;
				// UpdateParameter pushes the item's values through this class's setters, so their
				// notifications fire before ServiceParameterItem's own PropertyChanged.
				UpdateParameter();
				OnPropertyChanged(nameof(ServiceParameterItem));
			}
		}

		/// <summary>
		/// With the default false, the input-type clause of CanExecuteOkCommand always passes.
		/// </summary>
		public virtual bool SupportsInputType => false;

		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _name; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (string.Equals(_name, value, StringComparison.Ordinal))
					return;
				OnPropertyChanging(nameof(Name));
				_name = value;
				OnPropertyChanged(nameof(Name));
				// Name is part of CanExecuteOkCommand, so the OK command is re-evaluated on every
				// change.
				OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsList
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _isList; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (_isList == value) return;
				OnPropertyChanging(nameof(IsList));
				_isList = value;
				OnPropertyChanged(nameof(IsList));
			}
		}

		public ParameterTypeItem ParameterTypeItem
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _parameterTypeItem; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (Equals(_parameterTypeItem, value)) return;
				OnPropertyChanging(nameof(ParameterTypeItem));
				_parameterTypeItem = value;
				OnPropertyChanged(nameof(ParameterTypeItem));
				OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public string ContractName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _contractName; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (string.Equals(_contractName, value, StringComparison.Ordinal))
					return;
				OnPropertyChanging(nameof(ContractName));
				_contractName = value;
				OnPropertyChanged(nameof(ContractName));
				OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsRequired
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _isRequired; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (_isRequired == value) return;
				OnPropertyChanging(nameof(IsRequired));
				_isRequired = value;
				OnPropertyChanged(nameof(IsRequired));
			}
		}

		/// <summary>
		/// Computed property with no backing field; the VariableType setter raises its
		/// notifications.
		/// </summary>
		public bool IsServiceInput => VariableType == VariableType.ServiceInput;

		public string SelectedInputType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _selectedInputType; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				if (string.Equals(_selectedInputType, value, StringComparison.Ordinal))
					return;
				OnPropertyChanging(nameof(SelectedInputType));
				_selectedInputType = value;
				OnPropertyChanged(nameof(SelectedInputType));
				OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public ObservableCollection<string> AvailableInputTypes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _availableInputTypes; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set {
				OnPropertyChanging(nameof(AvailableInputTypes));
				if (Equals(AvailableInputTypes, value))
					return;
				_availableInputTypes = value;
				OnPropertyChanged(nameof(AvailableInputTypes));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void PerformCommitChanges()
		{
			// Without a model definition the commit returns silently and neither adds nor updates
			// a parameter.
			if (ModelDefinition == null)
				return;

			// A null ServiceParameterItem means the dialog is creating a parameter rather than
			// editing one.
			if (ServiceParameterItem == null)
				AddNewParameter();
			else
				UpdateExistingParameter();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void UpdateExistingParameter()
		{
			ServiceParameterItem.ProcessParameter.Name = Name;
			ServiceParameterItem.IsList = IsList;
			ServiceParameterItem.ParameterTypeItem = ParameterTypeItem;
			// The view model stores the positive flag, while the item stores its inverse:
			// IsRequired true gives IsNullable false.
			ServiceParameterItem.IsNullable = !IsRequired;
			ServiceParameterItem.ProcessParameter.ContractName = ContractName;
			// ContractType takes the type's display name, while DataType is derived from the same
			// type plus the list and nullable flags; for example, IsList true and IsRequired false
			// passes (true, true).
			ServiceParameterItem.ProcessParameter.ContractType = ParameterTypeItem.DisplayName;
			ServiceParameterItem.ProcessParameter.DataType = ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void UpdateParameter()
		{
			// Assigning through the setters rather than the fields raises change notifications and
			// re-evaluates the OK command for Name, ParameterTypeItem and ContractName.
			Name = ServiceParameterItem.ProcessParameter.Name;
			IsList = ServiceParameterItem.IsList;
			ParameterTypeItem = ServiceParameterItem.ParameterTypeItem;
			ContractName = ServiceParameterItem.ProcessParameter.ContractName;
			// Inverse of the IsNullable mapping in UpdateExistingParameter, so an edit that does
			// not touch it keeps the same flag.
			IsRequired = !ServiceParameterItem.IsNullable;
		}
	}
}
