using System.Collections.Generic;

using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Validation;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for a service that gives access to the current project context.
	/// </summary>
	public interface IProjectDefinitionService
	{
		#region Public Methods

		/// <summary>
		/// Checks in the specified editable components.
		/// </summary>
		/// <param name="editableComponents">The editable components.</param>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="comment">The comment.</param>
		void CheckIn(IList<IEditableComponent> editableComponents, IProjectDefinition projectDefinition, string comment);

		/// <summary>
		/// Checks in the specified files.
		/// </summary>
		/// <param name="filePaths">The file paths.</param>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="comment">The comment.</param>
		void CheckIn(IList<string> filePaths, IProjectDefinition projectDefinition, string comment);

		/// <summary>
		/// Creates a new library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		void CreateLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Enables version control tracking for the specified project definition.
		/// </summary>
		/// <param name="projectDefinition">The project to which the editable component belongs.</param>
		/// <remarks>
		/// This will create a zero-content placeholder file into the version control system that is not affecting the mechanism
		/// that act on latest and uses it to re-enable due to it affecting method calls.
		/// </remarks>
		void EnsureVersionControlConfigured(IProjectDefinition projectDefinition);

		/// <summary>
		/// Gets the components with pending changes.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>
		/// A <see cref="IEnumerable{T}"/> representing the components that have pending changes.
		/// </returns>
		IEnumerable<EditedComponent> GetComponentsWithPendingChanges(IProjectDefinition projectDefinition);

		/// <summary>
		/// Gets the latest version for the specified project definition.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The editable component to sync to head version.</param>
		void GetLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Loads a project.
		/// </summary>
		/// <param name="projectDefinition">The project definition to load.</param>
		/// <param name="operatingContext">The operating context.</param>
		void LoadProjectDefinition(IProjectDefinition projectDefinition, IOperatingContext operatingContext);

		/// <summary>
		/// Loads a project.
		/// </summary>
		/// <param name="locationDco">The location data carrier object.</param>
		/// <param name="projectDco">The data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>A <see cref="IProjectDefinition"/>.</returns>
		IProjectDefinition LoadProjectDefinition(LocationDco locationDco, ProjectDco projectDco, IOperatingContext operatingContext);

		/// <summary>
		/// Loads a project.
		/// </summary>
		/// <param name="locationDco">The location data carrier object.</param>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="isImplicit">A value indicating whether to place the loaded project under root.</param>
		/// <returns>A <see cref="IProjectDefinition"/>.</returns>
		IProjectDefinition LoadProjectDefinition(LocationDco locationDco, ProjectDco projectDco, IOperatingContext operatingContext, bool isImplicit);

		/// <summary>
		/// Loads all projects within a location.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{ProjectDco}"/> representing the loaded projects.</returns>
		IEnumerable<ProjectDco> LoadProjects();

		/// <summary>
		/// Reloads a project.
		/// </summary>
		/// <param name="projectDefinition">The project definition to reload.</param>
		void ReloadProject(IProjectDefinition projectDefinition);

		/// <summary>
		/// Reloads a project.
		/// </summary>
		/// <param name="projectDefinition">The project definition to reload.</param>
		/// <param name="libraryDcos">The library data carrier objects with which to reload the project.</param>
		void ReloadProject(IProjectDefinition projectDefinition, IEnumerable<LibraryDco> libraryDcos);

		/// <summary>
		/// Retrieves the last loaded project.
		/// </summary>
		/// <returns>A <see cref="ProjectDco"/></returns>
		ProjectDco RetrieveLastLoadedProjectDco();

		/// <summary>
		/// Saves the path of the last loaded project.
		/// </summary>
		/// <param name="projectDefinition">The last loaded project definition.</param>
		void SaveLastLoadedProjectPath(IProjectDefinition projectDefinition);

		/// <summary>
		/// Synchronizes the specified project definition.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>
		/// A <see cref="SynchronizedFileCollection"/> representing the collection of synchronized files.
		/// </returns>
		SynchronizedFileCollection Synchronize(IProjectDefinition projectDefinition);

		/// <summary>
		/// Undoes the specified project definition.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The editable components to undo.</param>
		void Undo(IProjectDefinition projectDefinition, IList<IEditableComponent> editableComponent);

		/// <summary>
		/// Reverts the specified project definition.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="filePaths">The file paths.</param>
		void Undo(IProjectDefinition projectDefinition, IList<string> filePaths);

		/// <summary>
		/// Validates the editable components.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>A <see cref="IEnumerable{T}"/> representing the validation results.</returns>
		IEnumerable<ValidationResult> Validate(IOperatingContext operatingContext);

		#endregion Public Methods
	}
}
