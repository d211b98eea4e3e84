using System.Collections.Generic;

using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for the location service.
	/// </summary>
	public interface IProjectLocationService
	{
		#region Public Methods

		/// <summary>
		/// Adds an editable component to a project.
		/// </summary>
		/// <param name="projectDefinition">The project to which the editable component belongs to.</param>
		/// <param name="editableComponent">The editable component to add.</param>
		void Add(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Determines whether the files in a project are unlocked and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="excludedFiles">A collection of files to exclude from version control connection resolution.</param>
		/// <param name="userList">A <see cref="string"/> representing the users that are blocking from checkout with commas.</param>
		/// <returns>A value indicating whether all file items are available for checkout.</returns>
		bool AreAllItemsAvailableForCheckOut(IProjectDefinition projectDefinition, IEnumerable<string> excludedFiles, out string userList);

		/// <summary>
		/// Determines whether the files in a project are unlocked and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>A value indicating whether all file items are available for checkout.</returns>
		bool AreAllItemsAvailableForCheckOut(IProjectDefinition projectDefinition);

		/// <summary>
		/// Begins a project location transaction.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		void BeginTransaction(IProjectDefinition projectDefinition);

		/// <summary>
		/// Checks in the specified persistable component.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The persistable component.</param>
		void CheckIn(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Checks in the specified persistable components.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="persistableComponents">The persistable components.</param>
		/// <param name="comment">The descriptive comment.</param>
		void CheckIn(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents, string comment);

		/// <summary>
		/// Checks in the specified file paths.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="filePaths">The file paths.</param>
		/// <param name="comment">The descriptive comment.</param>
		void CheckIn(IProjectDefinition projectDefinition, IEnumerable<string> filePaths, string comment);

		/// <summary>
		/// Checks out the specified persistable.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The persistable.</param>
		void CheckOut(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Commits a started project location transaction.
		/// </summary>
		void CommitTransaction();

		/// <summary>
		/// Creates a new library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		void CreateLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Creates a new project to the location.
		/// </summary>
		/// <param name="locationDco">The location data carrier object.</param>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="implementationLibrary">The project implementation library.</param>
		/// <param name="referenceLibraries">The project reference libraries.</param>
		void CreateProject(LocationDco locationDco, IProjectDefinition projectDefinition, LibraryDco implementationLibrary, List<LibraryDco> referenceLibraries);

		/// <summary>
		/// Creates a new project to the location.
		/// </summary>
		/// <param name="locationDco">The location data carrier object.</param>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="referenceLibraries">The project library references.</param>
		void CreateProject(LocationDco locationDco, IProjectDefinition projectDefinition, List<LibraryDco> referenceLibraries);

		/// <summary>
		/// Deletes a component.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The editable component to delete.</param>
		void Delete(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Deletes a library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object to delete.</param>
		/// <param name="operatingContext">The operating context.</param>
		void DeleteLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco, IOperatingContext operatingContext);

		/// <summary>
		/// Discards a started project location transaction.
		/// </summary>
		void DiscardTransaction();

		/// <summary>
		/// Determines whether a project loaded has the same minor version as Renravel.
		/// </summary>
		/// <param name="projectVersion">The version definition from a project dco.</param>
		/// <returns>A value indicating whether the version definition is the same as Renravel's.</returns>
		bool DoesProjectMinorVersionMatchRenravelVersion(string projectVersion);

		/// <summary>
		/// Determines whether Renravel minor versions match in both instances.
		/// </summary>
		/// <param name="renravelVersion1">The first renravel version to compare.</param>
		/// <param name="renravelVersion2">The second renravel version to compare.</param>
		/// <returns>A value indicating whether the version definition is the same as Renravel's.</returns>
		bool DoRenravelMinorVersionsMatch(string renravelVersion1, string renravelVersion2);

		/// <summary>
		/// Determines whether Renravel versions match in both instances.
		/// </summary>
		/// <param name="renravelVersion1">The first renravel version to compare.</param>
		/// <param name="renravelVersion2">The second renravel version to compare.</param>
		/// <returns>A value indicating whether the version definition is the same as Renravel's.</returns>
		bool DoRenravelVersionsMatch(string renravelVersion1, string renravelVersion2);

		/// <summary>
		/// Creates a zero-content file as a placeholder to allow the version control tracking to be enabled on a project.
		/// </summary>
		/// <remarks>The placeholder file aims to bypass behavior that act on latest due to it affecting method calls that would enable tracking.</remarks>
		/// <param name="projectDefinition">The project to which the editable component belongs.</param>
		void EnsureVersionControlConfigured(IProjectDefinition projectDefinition);

		/// <summary>
		/// Gets the components with pending changes.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		/// <returns>
		/// A <see cref="IEnumerable{T}"/> representing the components that have pending changes.
		/// </returns>
		IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(IProjectDefinition projectDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Gets the latest version for the specified editable component.
		/// </summary>
		/// <param name="projectDefinition">The project to which the editable component belongs.</param>
		/// <param name="editableComponent">The editable component.</param>
		void GetLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Gets the latest version for the specified file.
		/// </summary>
		/// <param name="projectDefinition">The project to which the file belongs.</param>
		/// <param name="filePath">The path of the file.</param>
		void GetLatestVersion(IProjectDefinition projectDefinition, string filePath);

		/// <summary>
		/// Calculates the number of files with pending changes for a specified project.
		/// </summary>
		/// <param name="projectDefinition">The project to which the pending changes are related.</param>
		/// <param name="useCache">Whether to use the cached version control connection resolution result or to perform a new resolution.</param>
		/// <returns>An <see cref="int"/> representing the number of pending changes</returns>
		int GetPendingChangeCount(IProjectDefinition projectDefinition, bool useCache);

		/// <summary>
		/// Evaluates whether the project and renravel settings are set in the project index file allowing to operate with version control system.
		/// </summary>
		/// <param name="projectDefinition">The project to resolve connection for.</param>
		/// <returns>A <see cref="LocationAvailability"/> representing the connection resolution result</returns>
		LocationAvailability GetVersionControlConnectionStatus(IProjectDefinition projectDefinition);

		/// <summary>
		/// Gets the version control statuses for the specified editable components in a project.
		/// </summary>
		/// <param name="projectDefinition">The project.</param>
		/// <param name="persistableComponents">The editable components.</param>
		/// <returns>
		/// A <see cref="Dictionary{TKey,TValue}"/> containing a mapping of editable components and their associated status.
		/// </returns>
		Dictionary<IEditableComponent, VersionControlStatus> GetVersionControlStatuses(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents);

		/// <summary>
		/// Retrieves the version control status info for a persistable component.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The editable component.</param>
		/// <returns>A <see cref="VersionControlStatusInfo"/> representing the version control status info.</returns>
		[CanBeNull]
		VersionControlStatusInfo GetVersionControlStatusInfo(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Retrieves the version control status infos for the specified editable components in a project.
		/// </summary>
		/// <param name="projectDefinition">The project.</param>
		/// <param name="persistableComponents">The editable components.</param>
		/// <returns>
		/// A <see cref="Dictionary{TKey,TValue}"/> containing a mapping of editable components and their associated status infos.
		/// </returns>
		Dictionary<IEditableComponent, VersionControlStatusInfo> GetVersionControlStatusInfo(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents);

		/// <summary>
		/// Imports a library from remote repository.
		/// </summary>
		/// <param name="projectDefinition">The project to import the library into.</param>
		/// <param name="libraryDco">The library data carrier object to import.</param>
		void ImportLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Evaluates whether an editable component is the latest version and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project to which the file belongs to.</param>
		/// <param name="editableComponent">The editable component.</param>
		/// <returns>A value indicating whether the resource is the latest version an available for check out.</returns>
		bool IsLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent);

		/// <summary>
		/// Evaluates whether a file is the latest version and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project to which the file belongs to.</param>
		/// <param name="filePath">The file path.</param>
		/// <returns>A value indicating whether the resource is the latest version an available for check out.</returns>
		bool IsLatestVersion(IProjectDefinition projectDefinition, string filePath);

		/// <summary>
		/// Evaluates whether every resource for a given project is the latest version and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project for which to verify.</param>
		/// <returns>The result of the evaluation.</returns>
		bool IsLatestVersion(IProjectDefinition projectDefinition);

		/// <summary>
		/// Evaluates whether every resource for a given project is the latest version and available for check out.
		/// </summary>
		/// <param name="projectDefinition">The project.</param>
		/// <param name="libraryDefinition">The library for which to verify the library.</param>
		/// <returns>The result of the evaluation.</returns>
		bool IsLatestVersion(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition);

		/// <summary>
		/// Loads all project locations.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{LocationDco}"/> representing the loaded project locations.</returns>
		IEnumerable<LocationDco> LoadProjectLocations();

		/// <summary>
		/// Loads all projects within a location.
		/// </summary>
		/// <param name="locationDco">The location data carrier object.</param>
		/// <returns>A <see cref="IEnumerable{ProjectDco}"/> representing the loaded projects.</returns>
		IEnumerable<ProjectDco> LoadProjects(LocationDco locationDco);

		/// <summary>
		/// Moves an editable component to another library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="editableComponent">The editable component to move to another library.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		void Move(IProjectDefinition projectDefinition, IEditableComponent editableComponent, LibraryDco libraryDco);

		/// <summary>
		/// Renames an editable component.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="oldPersistencePathDetailsDco">The persistency path.</param>
		/// <param name="newPersistencePathDetailsDco">The new persistency path.</param>
		void Rename(IProjectDefinition projectDefinition, PersistencePathDetailsDco oldPersistencePathDetailsDco, PersistencePathDetailsDco newPersistencePathDetailsDco);

		/// <summary>
		/// Prepares a project to be loaded.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		void PrepareProjectLoad(ProjectDco projectDco);

		/// <summary>
		/// Determines whether a project exists on disk.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns>A value indicating whether the project exists on disk.</returns>
		bool ProjectExists(IProjectDefinition project);

		/// <summary>
		/// Rolls back a started project location transaction.
		/// </summary>
		void RollbackTransaction();

		/// <summary>
		/// Synchronizes a library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		void SynchronizeLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Synchronizes a project.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		SynchronizationResultDco SynchronizeProject(IProjectDefinition projectDefinition);

		/// <summary>
		/// Gracefully attempts to roll back a started project location transaction.
		/// </summary>
		void TryRollbackTransaction();

		/// <summary>
		/// Attempts to save a project's deployment environments.
		/// </summary>
		/// <param name="projectDefinition">The project whose environments to save.</param>
		/// <param name="deploymentEnvironments">The new list of deployment environments.</param>
		/// <returns>A value indicating whether the update was successful.</returns>
		bool TryUpdateProjectDeploymentEnvironments(IProjectDefinition projectDefinition, IEnumerable<DeploymentEnvironment> deploymentEnvironments);

		/// <summary>
		/// Updates a project.
		/// </summary>
		/// <param name="projectDefinition">The project to update.</param>
		/// <param name="modifiedProjectDco">The data carrier object.</param>
		bool TryUpdateProjectSettings(IProjectDefinition projectDefinition, ProjectDco modifiedProjectDco);

		/// <summary>
		/// Reverts the specified editable components.
		/// </summary>
		/// <param name="projectDefinition">The project to which the editable components belong to.</param>
		/// <param name="persistableComponents">The persistable components.</param>
		void Undo(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents);

		/// <summary>
		/// Reverts the files.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="filePaths">The files to revert.</param>
		void Undo(IProjectDefinition projectDefinition, IEnumerable<string> filePaths);

		/// <summary>
		/// Updates a library configuration.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDefinition">The library definition.</param>
		void UpdateLibraryConfiguration(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition);

		/// <summary>
		/// Updates a project configuration.
		/// </summary>
		/// <param name="projectDefinition">The project definition to update.</param>
		void UpdateProjectConfiguration(IProjectDefinition projectDefinition);

		#endregion Public Methods
	}
}
