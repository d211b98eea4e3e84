namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IEnumUsage"/>.
	/// </summary>
	public interface IEnumUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="VariableAssignmentItemUsage"/>.
		/// </summary>
		/// <param name="variableAssignmentItemUsage">The variable assignment item usage to visit.</param>
		void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionEnumUsage"/>.
		/// </summary>
		/// <param name="expressionEnumUsage">The expression enum usage to visit.</param>
		void Visit(ExpressionEnumUsage expressionEnumUsage);

		#endregion Public Methods
	}
}
