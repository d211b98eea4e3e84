using System;
using System.ComponentModel;
using System.Dynamic;
using MiriRa;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceProcess
{
	/// <summary>
	/// Row wrapper for one SOAP service parameter; list and nullable flags live here, while the
	/// type item is read from and written to the wrapped parameter.
	/// </summary>
	public class ServiceParameterItem<TProcessParameter> : IEntityDataItem 
		where TProcessParameter : class, IProcessParameter
	{
		#region Implementation of INotifyPropertyChanged

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		public VariableType VariableType
		{
			get { return variableType; }
			set
			{
				if (variableType == value)
				{
					return;
				}
				variableType = value;
				OnPropertyChanged(nameof(VariableType));
			}
		}
		private VariableType variableType;

		/// <summary>
		/// The data item model being edited.
		/// </summary>
		public TProcessParameter ProcessParameter
		{
			get { return processParameter; }
			set
			{
				if (Equals(processParameter, value))
				{
					return;
				}
				processParameter = value;
				// Derived flags read the wrapped parameter, so each must be re-raised when it is
				// replaced.
				OnPropertyChanged(nameof(IsDeletable));
				OnPropertyChanged(nameof(IsEditable));
				OnPropertyChanged(nameof(ParameterTypeItem));
				OnPropertyChanged(nameof(IsExpectedTypeDisplayed));
				OnPropertyChanged(nameof(CanNavigate));
				OnPropertyChanged(nameof(ProcessParameter));
			}
		}
		private TProcessParameter processParameter;

		public bool IsDeletable
		{
			// Parameters the system provides cannot be deleted by the user.
			get { return !ProcessParameter.Classification.HasFlag(VariableClassificationType.IsSystemProvided); }
		}

		public bool IsEditable
		{
			get { return !ProcessParameter.Classification.HasFlag(VariableClassificationType.IsRemotable); }
		}

		public bool IsNullable
		{
			get { return isNullable; }
			set
			{
				if (isNullable == value)
				{
					return;
				}
				isNullable = value;
				OnPropertyChanged(nameof(IsNullable));
			}
		}
		private bool isNullable;

		public string ExpectedTypeName
		{
			get { return expectedTypeName; }
			set
			{
				if (string.Equals(expectedTypeName, value, StringComparison.Ordinal))
				{
					return;
				}
				expectedTypeName = value;
				OnPropertyChanged(nameof(IsExpectedTypeDisplayed));
				OnPropertyChanged(nameof(ExpectedTypeName));
			}
		}
		private string expectedTypeName;

		public bool IsExpectedTypeDisplayed
		{
			get
			{
				var isSimple = false;
				// The expected type name is shown only when no usable data type is known, either a
				// missing or invalid type, or a list whose item type is invalid; an empty name
				// always hides it.
				if (ParameterTypeItem == null || ParameterTypeItem.ParameterDataType == null || ParameterTypeItem.ParameterDataType.IsInstanceOf<InvalidTypeDefinition>())
				{
					isSimple = true;
				}
				else if (ParameterTypeItem.ParameterDataType is ListTypeDefinition list && list.ListItemTypeDefinition.IsInstanceOf<InvalidTypeDefinition>())
				{
					isSimple = true;
				}
				return isSimple && ExpectedTypeName.IsNotEmpty();
			}
		}

		public bool IsList
		{
			get { return isList; }
			set
			{
				if (isList == value)
				{
					return;
				}
				isList = value;
				OnPropertyChanged(nameof(IsList));
			}
		}
		private bool isList;

		public ParameterTypeItem ParameterTypeItem
		{
			// No backing field: the value lives on the wrapped parameter, so ProcessParameter must
			// be set before this is read.
			get { return ProcessParameter.ParameterTypeItem; }
			set
			{
				if (Equals(ParameterTypeItem, value))
				{
					return;
				}

				// The data type is rebuilt from IsList and IsNullable as they are now, so those
				// must be set before this setter runs; a null type item leaves the old data type
				// in place.
				ProcessParameter.ParameterTypeItem = value;
				if (ProcessParameter.ParameterTypeItem != null)
				{
					ProcessParameter.DataType = ProcessParameter.ParameterTypeItem.DetermineSanitizedDataType(IsList, IsNullable);
				}
				OnPropertyChanged(nameof(IsExpectedTypeDisplayed));
				OnPropertyChanged(nameof(CanNavigate));
				OnPropertyChanged(nameof(ParameterTypeItem));
			}
		}

		public bool CanNavigate
		{
			// False when ParameterTypeItem is null.
			get { return ParameterTypeItem != null && ParameterTypeItem.IsParameterDataTypeDefined && !ParameterTypeItem.IsPrimitive; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceParameterItem{TProcessParameter}"/> class.
		/// </summary>
		/// <param name="processParameter">The data item model being edited.</param>
		/// <param name="isNullable">if set to <see langword="true"/> the variable can be null.</param>
		/// <param name="isList">if set to <see langword="true"/> the variable is a list.</param>
		/// <param name="expectedTypeName">Name of the expected type.</param>
		/// <param name="parameterTypeItem">The parameter type item.</param>
		/// <param name="variableType">Type of the variable.</param>
		public ServiceParameterItem(TProcessParameter processParameter, bool isNullable, bool isList, string expectedTypeName,
			ParameterTypeItem parameterTypeItem, VariableType variableType)
		{
			// Order matters: ProcessParameter before ParameterTypeItem, whose getter reads it, and
			// IsNullable and IsList before ParameterTypeItem, whose setter uses them to build the
			// data type.
			ExpectedTypeName = expectedTypeName;
			ProcessParameter = processParameter;
			IsNullable = isNullable;
			IsList = isList;
			ParameterTypeItem = parameterTypeItem;
			VariableType = variableType;
		}

		/// <summary>
		/// Returns a <see cref="string" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="string" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("ExpectedTypeName: {0}, IsList: {1}, IsNullable: {2}", ExpectedTypeName, IsList, IsNullable);
		}

		/// <summary>
		/// Raises the <see cref="E:PropertyChanged" /> event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
