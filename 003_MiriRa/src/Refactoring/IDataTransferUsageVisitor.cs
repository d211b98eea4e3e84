namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IDataTransferUsage"/>.
	/// </summary>
	public interface IDataTransferUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="DataTransferUsage"/>.
		/// </summary>
		/// <param name="dataTransferUsage">The data transfer usage to visit.</param>
		void Visit(DataTransferUsage dataTransferUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionDataTransferUsage"/>.
		/// </summary>
		/// <param name="dataTransferUsage">The data transfer usage to visit.</param>
		void Visit(ExpressionDataTransferUsage dataTransferUsage);

		/// <summary>
		/// Visits the specified <see cref="VariableAssignmentItemUsage"/>.
		/// </summary>
		/// <param name="variableAssignmentItemUsage">The variable assignment item usage to visit.</param>
		void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage);

		#endregion Public Methods
	}
}
