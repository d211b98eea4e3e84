namespace MiriRa.BoundedContext
{
	/// <summary>
	/// An operating context the project's validation runs in.
	/// </summary>
	public interface IValidationContext : IOperatingContext
	{
	}
}
