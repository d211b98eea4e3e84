namespace MiriRa.BoundedContext
{
	/// <summary>
	/// An operating context a build runs in: the project's build, test build or a preview build.
	/// </summary>
	public interface IBuildContext : IOperatingContext
	{
	}
}
