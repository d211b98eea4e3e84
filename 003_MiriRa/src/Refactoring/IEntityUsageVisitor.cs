namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IEntityUsage"/>.
	/// </summary>
	public interface IEntityUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="EntityUsage"/>.
		/// </summary>
		/// <param name="entityUsage">The entity usage to visit.</param>
		void Visit(EntityUsage entityUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionEntityUsage"/>.
		/// </summary>
		/// <param name="expressionEntityUsage">The expression entity usage to visit.</param>
		void Visit(ExpressionEntityUsage expressionEntityUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionEnumUsage"/>.
		/// </summary>
		/// <param name="expressionEnumUsage">The expression enum usage to visit.</param>
		void Visit(ExpressionEnumUsage expressionEnumUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionMemberUsage"/>.
		/// </summary>
		/// <param name="expressionMemberUsage">The expression member usage to visit.</param>
		void Visit(ExpressionMemberUsage expressionMemberUsage);

		/// <summary>
		/// Visits the specified <see cref="VariableAssignmentItemUsage"/>.
		/// </summary>
		/// <param name="variableAssignmentItemUsage">The variable assignment item usage to visit.</param>
		void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage);

		#endregion Public Methods
	}
}
