namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IExternalProcessUsage"/>.
	/// </summary>
	public interface IExternalProcessUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="ExternalProcessUsage"/>.
		/// </summary>
		/// <param name="externalProcessUsage">The external process usage to visit.</param>
		void Visit(ExternalProcessUsage externalProcessUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionExternalProcessUsage"/>.
		/// </summary>
		/// <param name="expressionExternalProcessUsage">The expression external process usage to visit.</param>
		void Visit(ExpressionExternalProcessUsage expressionExternalProcessUsage);

		#endregion Public Methods
	}
}
