namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IParameterUsage"/>.
	/// </summary>
	public interface IParameterUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="VariableAssignmentItemUsage"/>.
		/// </summary>
		/// <param name="variableAssignmentItemUsage">The variable assignment item usage to visit.</param>
		void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionParameterUsage"/>.
		/// </summary>
		/// <param name="expressionParameterUsage">The expression parameter usage to visit.</param>
		void Visit(ExpressionParameterUsage expressionParameterUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionServiceParameterUsage"/>.
		/// </summary>
		/// <param name="expressionServiceParameterUsage">The expression service parameter usage to visit.</param>
		void Visit(ExpressionServiceParameterUsage expressionServiceParameterUsage);

		/// <summary>
		/// Visits the specified <see cref="ProcessParameterUsage"/>.
		/// </summary>
		/// <param name="processParameterUsage">The process parameter usage to visit.</param>
		void Visit(ProcessParameterUsage processParameterUsage);

		/// <summary>
		/// Visits the specified <see cref="ServiceProcessParameterUsage"/>.
		/// </summary>
		/// <param name="serviceProcessParameterUsage">The service process parameter usage to visit.</param>
		void Visit(ServiceProcessParameterUsage serviceProcessParameterUsage);

		/// <summary>
		/// Visits the specified <see cref="ExpressionExternalProcessParameterUsage"/>.
		/// </summary>
		/// <param name="expressionServiceParameterUsage">The expression service parameter usage to visit.</param>
		void Visit(ExpressionExternalProcessParameterUsage expressionServiceParameterUsage);

		/// <summary>
		/// Visits the specified <see cref="ExternalProcessParameterUsage"/>.
		/// </summary>
		/// <param name="expressionServiceParameterUsage">The expression service parameter usage to visit.</param>
		void Visit(ExternalProcessParameterUsage expressionServiceParameterUsage);

		#endregion Public Methods
	}
}
