/*
 * Pairs one location with its projects, wrapping each project in a selectable item held in an
 * observable collection, so a view can list the projects and show which one is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.UI.View.ProjectChooser
{
	public class LocationProjects : INotifyPropertyChanged
	{
		public LocationProjects(LocationDco location, IEnumerable<ProjectDco> projects)
		{
			Location = location;
			Projects = projects.Convert(projectDco => new SelectableProjectDco(projectDco)).ToObservable();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public LocationDco Location { get; private set; }
		public ObservableCollection<SelectableProjectDco> Projects { get; private set; }
	}
}
