/*
 * Saves theme resources from a stream and queries them by theme name and file type, on top of the
 * component-definition loading it inherits.
 */
namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using System.IO;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	public interface IThemeResourceDao : IEditableComponentDao
	{
		void Save(PersistencePathDetailsDco persistencePathDetails, Stream contentStream);
		IList<ThemeResourceDco> RetrieveThemeResources(ProjectDco project, LibraryDco library, string themeName, string fileType);
		/// <summary>
		/// Gathers theme names across several libraries in one call, where the other queries work
		/// on a single library.
		/// </summary>
		IList<string> RetrieveThemeNames(ProjectDco project, IEnumerable<LibraryDco> libraries);
		/// <summary>
		/// Builds a resource record from a theme name and a resource file name, with no stream or
		/// content.
		/// </summary>
		ThemeResourceDco CreateResourceDcoFromFileName(ProjectDco project, LibraryDco library, string themeName, string resourceFileName);
	}
}
