namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IProcessUsage"/>.
	/// </summary>
	public interface IProcessUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="ProcessUsage"/>.
		/// </summary>
		/// <param name="processUsage">The process usage to visit.</param>
		void Visit(ProcessUsage processUsage);

		#endregion Public Methods
	}
}
