namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
    using System.Xml.Linq;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    /// <summary>
    /// Retrieves a project's libraries and a library's models, and converts a single library to and
    /// from an XDocument.
    /// </summary>
    public interface ILibraryDao
	{
		IEnumerable<LibraryDco> RetrieveLibraryData(ProjectDco projectDco);

		LibraryDco DeserializeLibraryData(XDocument serializedLibraryDco);

		XDocument SerializeLibraryData(LibraryDco libraryDco);

        IEnumerable<EditableComponentDco> RetrieveModels(ProjectDco projectDco, LibraryDco libraryDco);
    }
}
