namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;

	/// <summary>
	/// Finds project files and returns them as file details; it takes no arguments.
	/// </summary>
	public interface IProjectFileSystemDao
	{
		IEnumerable<FileDetailDco> FindProjects();
	}
}
