/*
 * Loads every project from the definition service when constructed and groups them by location,
 * for a dialog where the user picks one project. Locations are ordered by name, and projects
 * within a location by group and then name. One selection is tracked across all groups: setting
 * CurrentProject clears the old wrapper's IsSelected flag, sets the new one's, and refreshes the
 * OK command, which is enabled only when a project is chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;

namespace Renravel.UI.View.ProjectChooser
{
	public class OpenProjectViewModel : DataEditorViewModel, IOpenProjectViewModel
	{
		private readonly IProjectDefinitionService _projectDefinitionService;

		///<inheritdoc />
		public OpenProjectViewModel(IOpenProjectView view, IProjectDefinitionService projectDefinitionService) : base(view)
		{
			_projectDefinitionService = projectDefinitionService;

			var projects = LoadProjects();

			// Grouping relies on LocationDco equality, since Distinct and the Equals filter must
			// agree; for example, three projects at two locations yield two entries.
			Locations = projects.Select(x => x.LocationDco).Distinct().Convert(location =>
				{
					return new LocationProjects(location, projects.Where(x => Equals(x.LocationDco, location))
						.OrderBy(x => x.Group)
						.ThenBy(x => x.Name)
						.ToList());
				}).OrderBy(x => x.Location.Name)

				.ToObservable();
		}

		///<inheritdoc />
		protected override void PerformCommitChanges()
		{
		}

		///<inheritdoc />
		protected override bool CanExecuteOkCommand()
		{
			return CurrentProject != null;
		}

		private ObservableCollection<ProjectDco> LoadProjects()
		{
			return new ObservableCollection<ProjectDco>(
				_projectDefinitionService.LoadProjects().OrderBy(x => x.Name));
		}

		#region Fields

		private SelectableProjectDco _selectedProject;
		private ObservableCollection<LocationProjects> _locations;

		#endregion

		#region Properties


		public SelectableProjectDco CurrentProject
		{
			get => _selectedProject;
			set
			{
				// Assigning the same wrapper again returns early, so no notifications are raised.
				if (_selectedProject == value)
				{
					return;
				}

				OnPropertyChanging(nameof(SelectedProject));
				OnPropertyChanging(nameof(CurrentProject));

				// The field is cleared and announced before the old flag is reset, so bindings
				// briefly see no selection.
				_selectedProject = null;
				OnPropertyChanged(nameof(CurrentProject));

				// The previous choice is found by scanning the IsSelected flags rather than the
				// field, and only the first marked wrapper is cleared.
				var oldSelectedProject = Locations.SelectMany(location => location.Projects)
					.Where(projectDco => projectDco.IsSelected).FirstOrDefault();

				if (oldSelectedProject != null)
				{
					oldSelectedProject.IsSelected = false;
				}

				OnPropertyChanging(nameof(SelectedProject));
				OnPropertyChanging(nameof(CurrentProject));

				_selectedProject = value;

				if (_selectedProject != null)
				{
					_selectedProject.IsSelected = true;
				}

				// The OK command's availability depends on CurrentProject, so it is re-queried
				// after the field changes.
				OkButtonCommand.RaiseCanExecuteChanged();


				OnPropertyChanged(nameof(CurrentProject));
			}
		}

		/// <summary>
		/// Yields null when no project is chosen.
		/// </summary>
		public ProjectDco SelectedProject => CurrentProject.IfNotNull(selectableProjectDco => selectableProjectDco.ProjectDco, null);

		public ObservableCollection<LocationProjects> Locations
		{
			get => _locations;
			set
			{
				OnPropertyChanging(nameof(Locations));

				if (Equals(Locations, value))
				{
					return;
				}

				_locations = value;

				OnPropertyChanged(nameof(Locations));
			}
		}

		#endregion
	}
}
