namespace MiriRa.Refactoring
{
	/// <summary>
	/// Marks a visitor of found usages; each usage kind casts it to the visitor interface it accepts.
	/// </summary>
	public interface IUsageVisitor
	{
	}
}
