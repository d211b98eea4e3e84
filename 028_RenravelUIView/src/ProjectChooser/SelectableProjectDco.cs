/*
 * Wraps a project record with a selection flag that notifies listeners when it changes, so the
 * view model can mark and unmark the chosen project in the list.
 */
using System.ComponentModel;
using System.Windows;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.UI.View.ProjectChooser
{
	public class SelectableProjectDco : DependencyObject, INotifyPropertyChanged
	{
		private bool _isSelected;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				// Setting the current value again raises no notification.
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		public ProjectDco ProjectDco { get; private set; }

		public SelectableProjectDco(ProjectDco projectDco)
		{
			ProjectDco = projectDco;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
