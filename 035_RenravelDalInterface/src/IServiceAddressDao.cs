namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Adds retrieval of the service addresses in one library of a project to component-definition
	/// loading.
	/// </summary>
	public interface IServiceAddressDao : IEditableComponentDao
	{
		IList<ServiceAddressDco> RetrieveServiceAddresses(ProjectDco project, LibraryDco library);
	}
}
