/*
 * Describes one service parameter for display: its name, its nullability and its type definition,
 * plus a list flag and a display name derived from that type.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace Renravel.UI.View.ServiceExplorer
{
	public class ServiceParameterViewItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public string ParameterName
		{
			get => _parameterName;

			set
			{
				if (string.Equals(_parameterName, value, StringComparison.Ordinal))
				{
					return;
				}
				_parameterName = value;
				OnPropertyChanged();
			}
		}

		public bool IsNullable
		{
			get => _isNullable;

			set
			{
				if (_isNullable == value)
				{
					return;
				}
				_isNullable = value;
				OnPropertyChanged();
			}
		}

		public bool IsList => TypeDefinitionExtensions.IsList(ParameterType);

		/// <summary>
		/// This reads the inner type's display name, so ParameterType must be set and must have an
		/// inner type definition before the property is read.
		/// </summary>
		public string DisplayName => ParameterType.InnerTypeDefinition.DisplayName;

		/// <summary>
		/// IsNullable is not set here and stays false until it is assigned.
		/// </summary>
		public ServiceParameterViewItem(string parameterName, ITypeDefinition parameterType)
		{
			ParameterName = parameterName;
			ParameterType = parameterType;
		}
		
		public ITypeDefinition ParameterType
		{
			get => _parameterType;

			set
			{
				if (Equals(_parameterType, value))
				{
					return;
				}
				_parameterType = value;
				// IsList and DisplayName are computed from ParameterType, so they are announced
				// alongside it whenever the type changes.
				OnPropertyChanged(nameof(IsList));
				OnPropertyChanged(nameof(DisplayName));
				OnPropertyChanged();
			}
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private string _parameterName;
		private bool _isNullable;
		private ITypeDefinition _parameterType;
	}
}
