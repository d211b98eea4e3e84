namespace Renravel.Dal.Interface
{
	/// <summary>
	/// Ends a location transaction either by committing it or by rolling it back.
	/// </summary>
	public interface ILocationDaoTransaction
	{
		void Commit();
		void Rollback();
	}
}
