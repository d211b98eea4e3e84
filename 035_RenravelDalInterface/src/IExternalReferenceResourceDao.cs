/*
 * Adds retrieval of the external reference resources stored in one library of a project to
 * component-definition loading.
 */
namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	public interface IExternalReferenceResourceDao : IEditableComponentDao
	{
		IList<ExternalReferenceResourceDco> RetrieveExternalReferenceResources(ProjectDco project, LibraryDco library);
	}
}
