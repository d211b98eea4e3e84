namespace MiriRa.BoundedContext
{
	/// <summary>
	/// An operating context of a view preview build.
	/// </summary>
	public interface IPreviewContext : IOperatingContext
	{
	}
}
