namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IUsageVisitor"/> that visits <see cref="IExternalReferenceUsage"/>.
	/// </summary>
	public interface IExternalReferenceUsageVisitor : IUsageVisitor
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified <see cref="ExternalReferenceUsage"/>.
		/// </summary>
		/// <param name="externalReferenceUsage">The external reference usage to visit.</param>
		void Visit(ExternalReferenceUsage externalReferenceUsage);

		#endregion Public Methods
	}
}
