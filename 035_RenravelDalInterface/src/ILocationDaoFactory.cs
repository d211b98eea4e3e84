namespace Renravel.Dal.Interface
{
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Creates a location data access object for a location; attemptRetry defaults to false.
	/// </summary>
	public interface ILocationDaoFactory
	{
		ILocationDao Create(LocationDco locationDco, bool attemptRetry = false);
	}
}
