namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using System.IO;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Adds two things to component-definition loading: saving an icon's content from a stream to a
	/// persistence path, and listing the category icons of one library in a project.
	/// </summary>
	public interface ICategoryIconDao : IEditableComponentDao
	{
		void Save(PersistencePathDetailsDco persistencePathDetails, Stream contentStream);
		IList<CategoryIconDco> RetrieveCategoryIcons(ProjectDco project, LibraryDco library);
	}
}
