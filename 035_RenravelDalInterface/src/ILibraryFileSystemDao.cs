namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Finds library and implementation-library files for a project as file details, and resolves a
	/// library's path with the same signature IFileSystemPathDao declares.
	/// </summary>
	public interface ILibraryFileSystemDao
	{
		IEnumerable<FileDetailDco> FindImplementationLibraries(ProjectDco projectDco);

		IEnumerable<FileDetailDco> FindLibraries(ProjectDco projectDco);

		string GetLibraryPath(ProjectDco projectDco, LibraryDco libraryDco);
	}
}
