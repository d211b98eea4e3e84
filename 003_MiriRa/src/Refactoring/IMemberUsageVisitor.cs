namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IMemberUsage"/>.
	/// </summary>
	public interface IMemberUsageVisitor : IUsageVisitor
	{
		#region Public Methods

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

		/// <summary>
		/// Visits the specified <see cref="EntityMemberUsage"/>.
		/// </summary>
		/// <param name="entityMemberUsage">The entity member usage to visit.</param>
		void Visit(EntityMemberUsage entityMemberUsage);

		/// <summary>
		/// Visits the specified <see cref="ViewMemberUsage"/>.
		/// </summary>
		/// <param name="viewMemberUsage">The view member usage to visit.</param>
		void Visit(ViewMemberUsage viewMemberUsage);

		/// <summary>
		/// Visits the specified <see cref="DataTransferMemberUsage"/>.
		/// </summary>
		/// <param name="dataTransferMemberUsage">The data transfer member usage to visit.</param>
		void Visit(DataTransferMemberUsage dataTransferMemberUsage);

		#endregion Public Methods
	}
}
