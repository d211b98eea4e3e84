using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for a service that facilitates a library definition.
	/// </summary>
	public interface ILibraryDefinitionService
	{
		#region Public Methods

		/// <summary>
		/// Checks in a library.
		/// </summary>
		/// <param name="editableComponent">The library component.</param>
		/// <param name="projectDefinition">The project definition belonging to the library.</param>
		void CheckIn(IEditableComponent editableComponent, IProjectDefinition projectDefinition);

		/// <summary>
		/// Checks out a library.
		/// </summary>
		/// <param name="editableComponent">The library component.</param>
		/// <param name="projectDefinition">The project definition belonging to the library.</param>
		void CheckOut(IEditableComponent editableComponent, IProjectDefinition projectDefinition);

		/// <summary>
		/// Checks whether a library contains test case definitions.
		/// </summary>
		bool ContainsTestCaseDefinitions(ILibraryDefinition libraryDefinition);

		/// <summary>
		/// Deletes the file of an editable component.
		/// </summary>
		/// <param name="editableComponent">The editable component to delete.</param>
		/// <param name="projectDefinition">The project definition to which the editable component belongs to.</param>
		/// <param name="operatingContext">The operating context.</param>
		void Delete(IEditableComponent editableComponent, IProjectDefinition projectDefinition, IOperatingContext operatingContext);

		/// <summary>
		/// Updates the dependencies between libraries.
		/// </summary>
		/// <param name="libraryDefinition">The library definition.</param>
		/// <param name="dependentUponLibraryIds">The library identifiers.</param>
		void UpdateDependencies(ILibraryDefinition libraryDefinition, IEnumerable<Identifier> dependentUponLibraryIds);

		/// <summary>
		/// Enables the version control tracking for the specified editable component.
		/// </summary>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="projectDefinition">The project definition belonging to the library.</param>
		void EnableVersionControlTracking(IEditableComponent editableComponent, IProjectDefinition projectDefinition);

		/// <summary>
		/// Retrieves a library for its identification marker.
		/// </summary>
		/// <param name="libraryId">The library identifier.</param>
		/// <returns>A <see cref="ILibraryDefinition"/> if there is a matching library, otherwiser <c>null</c>.</returns>
		ILibraryDefinition FindById(Identifier libraryId);

		/// <summary>
		/// Retrieves a library for its name.
		/// </summary>
		/// <param name="libraryName">The library name.</param>
		/// <returns>A <see cref="ILibraryDefinition"/> if there is a matching library, otherwiser <c>null</c>.</returns>
		ILibraryDefinition FindByName(string libraryName);

		/// <summary>
		/// Loads libraries.
		/// </summary>
		/// <param name="projectDco">The data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>A <see cref="IEnumerable{ILibraryDefinition}"/> representing the loaded libraries.</returns>
		IEnumerable<ILibraryDefinition> LoadLibraries(ProjectDco projectDco, IOperatingContext operatingContext);

		/// <summary>
		/// Loads libraries.
		/// </summary>
		/// <param name="projectDco">The data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="libraryDcos">The library data carrier objects.</param>
		/// <returns>A <see cref="IEnumerable{ILibraryDefinition}"/> representing the loaded libraries.</returns>
		IEnumerable<ILibraryDefinition> LoadLibraries(ProjectDco projectDco, IOperatingContext operatingContext, IEnumerable<LibraryDco> libraryDcos);

		/// <summary>
		/// Moves an entity definition to another library.
		/// </summary>
		/// <param name="entityDefinition">The entity definition to move.</param>
		/// <param name="libraryDefinition">The destination library for the entity.</param>
		/// <param name="operatingContext">The current operating context.</param>
		/// <param name="projectDefinition">The project of the entity.</param>
		void MoveEntity(IEntityDefinition entityDefinition, ILibraryDefinition libraryDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition);

		/// <summary>
		/// Renames an editable component.
		/// </summary>
		/// <param name="projectDefinition">The project definition belonging to the editable component.</param>
		/// <param name="editableComponent">The editable component to rename.</param>
		/// <param name="newPersistencePathDetailsDco">The persistency path.</param>
		void Rename(IProjectDefinition projectDefinition, IEditableComponent editableComponent, PersistencePathDetailsDco newPersistencePathDetailsDco);

		/// <summary>
		/// Instantiates a library and registers it against identification marker.
		/// </summary>
		/// <param name="libraryDco">The library data carrier object.</param>
		/// <returns>A <see cref="ILibraryDefinition"/> implementation.</returns>
		ILibraryDefinition RegisterLibrary(LibraryDco libraryDco);

		/// <summary>
		/// Removes all library definitions that have been previously registered.
		/// </summary>
		void RemoveAllLibraryDefinitions();

		/// <summary>
		/// Retrieves all libraries (reference and implementation) already loaded for the current solution/project.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{T}"/> representing all loaded libraries on disk.</returns>
		IEnumerable<ILibraryDefinition> RetrieveLibraries();

		/// <summary>
		/// Returns the defined times a given library definition references other libraries ordered by ascending dependencies.
		/// </summary>
		/// <returns>An ordered list of library definitions by ascending dependency.</returns>
		IEnumerable<ILibraryDefinition> RetrieveOrderedDependencies(ILibraryDefinition libraryDefinition);

		/// <summary>
		/// Returns all defined library definitions ordered by ascending deendencies.
		/// </summary>
		/// <returns>An ordered list of library definitions by ascending dependency.</returns>
		IEnumerable<ILibraryDefinition> RetrieveOrderedLibraries();

		/// <summary>
		/// Retrieves the test case definitions of a library.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{IEntityDefinition}"/> containing the test case definitions.</returns>
		IEnumerable<IEntityDefinition> RetrieveTestCaseDefinitions(ILibraryDefinition libraryDefinition);

		/// <summary>
		/// Saves a model.
		/// </summary>
		/// <param name="editableComponent">The editable component to save.</param>
		/// <param name="operatingContext">The current operating context.</param>
		/// <param name="projectDefinition">The project definition to which the editable component belongs to.</param>
		void SaveModel(IEditableComponent editableComponent, IOperatingContext operatingContext, IProjectDefinition projectDefinition);

		/// <summary>
		/// Synchronizes a library.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="libraryDco">The library data carrier object.</param>
		/// <param name="operatingContext">The operating context to use for synchronization.</param>
		void SynchronizeLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco, IOperatingContext operatingContext);

		#endregion Public Methods
	}
}
