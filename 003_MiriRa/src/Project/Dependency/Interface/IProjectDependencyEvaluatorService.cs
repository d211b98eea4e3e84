namespace MiriRa.Project.Dependency.Interface
{
	/// <summary>
	/// Defines the contract for a service for evaluating project dependency version verification.
	/// </summary>
	public interface IProjectDependencyEvaluatorService
	{
		#region Public Methods

		/// <summary>
		/// Determines the product identifier that identifies the project as a unique entity.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>The product identifier.</returns>
		string DetermineProductIdentifier(IProjectDefinition projectDefinition);

		/// <summary>
		/// Determines the project license status through the project license.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>A <see cref="ProjectDependencyResult"/> representing the results of the operation.</returns>
		ProjectDependencyResult DetermineProjectLicense(IProjectDefinition projectDefinition);

		/// <summary>
		/// Determines the project license remaining days through the project license and the supplied content.
		/// </summary>
		/// <param name="projectDefinition">The project definition to use.</param>
		/// <param name="projectLicenseContent">The project license content.</param>
		/// <returns>The remaining days.</returns>
		int DetermineProjectLicenseRemainingDays(IProjectDefinition projectDefinition, string projectLicenseContent);

		#endregion Public Methods
	}
}
