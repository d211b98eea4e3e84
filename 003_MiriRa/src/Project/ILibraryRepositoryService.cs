using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for providing access to the applications library repository.
	/// </summary>
	public interface ILibraryRepositoryService
	{
		#region Public Methods

		/// <summary>
		/// Imports a library from remote repository into projects root.
		/// </summary>
		/// <param name="libraryToImport">The library data carrier object to import.</param>
		/// <param name="destinationProject">The project to import the library into.</param>
		void ImportLibrary(LibraryDco libraryToImport, IProjectDefinition destinationProject);

		/// <summary>
		/// Publishes a library from projects root to the remote repository.
		/// </summary>
		/// <param name="projectDefinition">The project definition the publish library belongs to.</param>
		/// <param name="libraryToPublish">The library definition to publish.</param>
		void PublishLibrary(IProjectDefinition projectDefinition, ILibraryDefinition libraryToPublish);

		/// <summary>
		/// Retrieves all libraries from remote repository.
		/// </summary>
		/// <returns>A <see cref="IEnumerable{T}"/> containing <see cref="LibraryDco"/> objects.</returns>
		IEnumerable<LibraryDco> RetrieveAvailableLibraries();

		/// <summary>
		/// Synchronizes a remote library into projects root.
		/// </summary>
		/// <param name="libraryToSynchronize">The library to synchronize.</param>
		/// <param name="destinationProject">The destination project.</param>
		void SynchronizeRemoteLibrary(LibraryDco libraryToSynchronize, IProjectDefinition destinationProject);

		/// <summary>
		/// Locates a library that contains the model with the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier of the model.</param>
		/// <returns>The library that contains the model with the specified identifier. Otherwise, <c>null</c>.</returns>
		LibraryDco LocateLibraryContainingModelWithId(Identifier identifier);

		#endregion Public Methods
	}
}
