/*
 * Wraps one process definition for display in the service explorer, together with observable lists
 * of input and output parameter items that start empty. Every setter compares the new value to the
 * current one and raises PropertyChanged, named after the calling property, only on a real change.
 * The setters are private, so callers change the parameters by adding to or removing from the
 * collections rather than by replacing them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MiriRa.Process;

namespace Renravel.UI.View.ServiceExplorer
{
	public class GrpcServiceBehaviorViewItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public IProcessDefinition ProcessDefinition
		{
			get => _processDefinition;

			private set
			{
				if (Equals(_processDefinition, value))
				{
					return;
				}
				_processDefinition = value;
				OnPropertyChanged();
			}
		}
		
		public ObservableCollection<ServiceParameterViewItem> InputParameters
		{
			get => _inputParameters;

			private set
			{
				if (Equals(InputParameters, value))
				{
					return;
				}
				_inputParameters = value;
				OnPropertyChanged();
			}
		}
		
		public ObservableCollection<ServiceParameterViewItem> OutputParameters
		{
			get => _outputParameters;

			private set
			{
				if (Equals(OutputParameters, value))
				{
					return;
				}
				_outputParameters = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// These setters also run during construction, but no handler can be attached yet, so the
		/// null-conditional invoke raises nothing.
		/// </summary>
		public GrpcServiceBehaviorViewItem(IProcessDefinition processDefinition)
		{
			ProcessDefinition = processDefinition;

			InputParameters = new ObservableCollection<ServiceParameterViewItem>();
			OutputParameters = new ObservableCollection<ServiceParameterViewItem>();
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private IProcessDefinition _processDefinition;
		private ObservableCollection<ServiceParameterViewItem> _inputParameters;
		private ObservableCollection<ServiceParameterViewItem> _outputParameters;
	}
}
