/*
 * A bindable view item for one REST method in the service explorer: HTTP method, URI template,
 * description, the IProcessDefinition behind it, and collections of input and output parameter
 * items. Every setter is private, so these values are fixed by the constructor and only the
 * contents of the two parameter collections can change afterwards. RestServiceCategoryViewItem
 * holds these items in its Methods collection. Each setter compares the old and new values and
 * raises PropertyChanged only on a real change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MiriRa.Process;

namespace Renravel.UI.View.ServiceExplorer
{
	public class RestServiceMethodViewItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for the Method property.
		/// </summary>
		private string _httpMethod;
		private string _uriTemplate;
		private string _description;
		private IProcessDefinition _processDefinition;
		private ObservableCollection<ServiceParameterViewItem> _inputParameters;
		private ObservableCollection<ServiceParameterViewItem> _outputParameters;

		/// <summary>
		/// The constructor assigns through the private setters; no handler can be attached yet, so
		/// those notifications reach nobody. Both parameter collections start empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RestServiceMethodViewItem(string method, string uriTemplate, string description, IProcessDefinition processDefinition)
		{
			Method = method;
			UriTemplate = uriTemplate;
			Description = description;
			ProcessDefinition = processDefinition;
			InputParameters = new ObservableCollection<ServiceParameterViewItem>();
			OutputParameters = new ObservableCollection<ServiceParameterViewItem>();
		}

		public string Method
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _httpMethod; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				// Ordinal and case-sensitive, so "GET" and "get" are treated as different values.
				if (string.Equals(_httpMethod, value, StringComparison.Ordinal))
					return;

				_httpMethod = value;
				OnPropertyChanged(nameof(Method));
			}
		}

		public string UriTemplate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _uriTemplate; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				if (string.Equals(_uriTemplate, value, StringComparison.Ordinal))
					return;

				_uriTemplate = value;
				OnPropertyChanged(nameof(UriTemplate));
			}
		}

		public string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _description; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				if (string.Equals(_description, value, StringComparison.Ordinal))
					return;

				_description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public IProcessDefinition ProcessDefinition
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _processDefinition; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				// The static object.Equals treats two nulls as equal and otherwise defers to the
				// definition's own Equals.
				if (Equals(_processDefinition, value))
					return;

				_processDefinition = value;
				OnPropertyChanged(nameof(ProcessDefinition));
			}
		}

		public ObservableCollection<ServiceParameterViewItem> InputParameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _inputParameters; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				// A reference check, because ObservableCollection does not override Equals.
				if (Equals(InputParameters, value))
					return;

				_inputParameters = value;
				OnPropertyChanged(nameof(InputParameters));
			}
		}

		public ObservableCollection<ServiceParameterViewItem> OutputParameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _outputParameters; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				if (Equals(OutputParameters, value))
					return;

				_outputParameters = value;
				OnPropertyChanged(nameof(OutputParameters));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the null-conditional call does nothing.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
