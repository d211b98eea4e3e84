namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IQueryServiceUsage"/>.
	/// </summary>
	public interface IQueryServiceUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="ExpressionQueryServiceUsage"/>.
		/// </summary>
		/// <param name="expressionQueryServiceUsage">The expression query service usage to visit.</param>
		void Visit(ExpressionQueryServiceUsage expressionQueryServiceUsage);

		/// <summary>
		/// Visits the specified <see cref="QueryServiceUsage"/>.
		/// </summary>
		/// <param name="queryServiceUsage">The query service usage to visit.</param>
		void Visit(QueryServiceUsage queryServiceUsage);

		#endregion Public Methods
	}
}
