using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.View;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract representing the structure of a project with all it's environments.
	/// </summary>
	public interface IProjectDefinition : IIdentifierProvider, INotifyPropertyChanged
	{
		#region Public Properties

		/// <summary>
		/// Gets the attached libraries.
		/// </summary>
		IEnumerable<ILibraryDefinition> AttachedLibraries { get; set; }

		/// <summary>
		/// Gets the authorization library identification marker.
		/// </summary>
		ILibraryDefinition AuthorizationLibrary { get; }

		/// <summary>
		/// Gets the build context for the current project.
		/// </summary>
		IBuildContext BuildContext { get; }

		/// <summary>
		/// Gets the operating context for the current project.
		/// </summary>
		IOperatingContext Context { get; }

		/// <summary>
		/// Gets the core library identification marker.
		/// </summary>
		ILibraryDefinition CoreLibrary { get; }

		/// <summary>
		/// Gets the environment names defined for this project.
		/// </summary>
		IEnumerable<DeploymentEnvironment> DeploymentEnvironments { get; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets the display settings.
		/// </summary>
		IProjectDisplaySettings DisplaySettings { get; }

		/// <summary>
		/// Gets the version of Renravel in which the project has been saved.
		/// </summary>
		string RenravelVersion { get; }

		/// <summary>
		/// Gets the group that the project belongs to.
		/// </summary>
		string Group { get; }

		/// <summary>
		/// Gets the identity token setting.
		/// </summary>
		IdentityTokenSetting IdentityTokenSetting { get; }

		/// <summary>
		/// Gets or sets the implementation library.
		/// </summary>
		ILibraryDefinition ImplementationLibrary { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether a database has been enabled.
		/// </summary>
		bool IsDatabaseEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether view element level security is enabled for this project.
		/// </summary>
		bool IsViewElementLevelSecurityEnabled { get; set; }

		/// <summary>
		/// Gets or sets a Unix support timestamp in UTC of the last build. When 0, no build was performed yet.
		/// </summary>
		long LastBuildTimestamp { get; set; }

		/// <summary>
		/// Gets or sets a Unix support timestamp in UTC of the last unit test compile. When 0, no compilation was performed yet.
		/// </summary>
		long LastUnitTestCompileTimestamp { get; set; }

		/// <summary>
		/// Gets the libraries (all, including indirect referenced noted in DCO).
		/// </summary>
		IEnumerable<ILibraryDefinition> Libraries { get; }

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		LocationDco LocationDco { get; set; }

		/// <summary>
		/// Gets the project name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the build context for running preview builds.
		/// </summary>
		IBuildContext PreviewCoreBuildContext { get; }

		/// <summary>
		/// Gets or sets the data carrier object.
		/// </summary>
		ProjectDco ProjectDco { get; set; }

		/// <summary>
		/// Gets or sets the project encryption key.
		/// </summary>
		string ProjectEncryptionKey { get; set; }

		/// <summary>
		/// Gets the content of the project license.
		/// </summary>
		string ProjectLicenseContent { get; }

		/// <summary>
		/// Gets the content of the project license timestamp.
		/// </summary>
		long ProjectLicenseContentTimestamp { get; }

		/// <summary>
		/// Gets the type of the project.
		/// </summary>
		ProjectType ProjectType { get; }

		/// <summary>
		/// Gets or sets the referenced libraries.
		/// </summary>
		IEnumerable<ILibraryDefinition> ReferencedLibraries { get; set; }

		/// <summary>
		/// Gets the service endpoint namespace.
		/// </summary>
		string ServiceEndpointNamespace { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this project supports external services.
		/// </summary>
		bool SupportsExternalServices { get; set; }

		/// <summary>
		/// Gets the build context for running tests.
		/// </summary>
		IBuildContext TestBuildContext { get; }

		/// <summary>
		/// Gets a value indicating whether the project uses authorization.
		/// </summary>
		bool UsesAuthorization { get; }

		/// <summary>
		/// Gets a value indicating whether the project uses batch processing.
		/// </summary>
		bool UsesBatchProcessing { get; }

		/// <summary>
		/// Gets the validation context for the current project.
		/// </summary>
		IValidationContext ValidationContext { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Calculates the build path for the current project.
		/// </summary>
		/// <returns>The build path for the current project.</returns>
		string GetBuildPath();

		/// <summary>
		/// Gets the public namespaces provided by the base editions of the current project.
		/// </summary>
		/// <returns>The public namespaces provided by the base editions of the current project.</returns>
		/// <remarks>
		/// This method provides a list of published namespaces that are statically linked namespaces provided by Renravel.
		/// </remarks>
		Collection<string> GetRenravelProvidedQualifiedNames();

		/// <summary>
		/// Gets the public namespaces provided by the base editions of the current project.
		/// </summary>
		/// <param name="context">The Operating Context of the running process.</param>
		/// <returns>The public namespaces provided by the base editions of the current project.</returns>
		/// <remarks>
		/// This method provides a list of published namespaces that are statically linked namespaces provided by Renravel.
		/// </remarks>
		Collection<string> GetRenravelProvidedQualifiedNames(IOperatingContext context);

		/// <summary>
		/// Calculates the local configuration path for the current project.
		/// </summary>
		/// <returns>The local configuration path for the current project.</returns>
		string GetLocalConfigPath();

		/// <summary>
		/// Calculates the local mask configuration path for the current project.
		/// </summary>
		/// <returns>The local mask configuration path for the current project.</returns>
		string GetLocalMaskConfigPath();

		/// <summary>
		/// Calculates the local path for the current project.
		/// </summary>
		/// <returns>The local path for the current project.</returns>
		string GetLocalPath();

		/// <summary>
		/// Calculates the local configuration path for the current project and current user.
		/// </summary>
		/// <returns>The local configuration path for the current project.</returns>
		string GetLocalUserConfigPath();

		/// <summary>
		/// Calculates the build path for running preview builds.
		/// </summary>
		/// <returns>The build path for running preview builds.</returns>
		string GetPreviewBuildPath();

		/// <summary>
		/// Gets the preview build path for a specific view.
		/// </summary>
		/// <param name="previewIdentityToken">The identity token of the view element.</param>
		/// <returns>The preview build path for a specific view.</returns>
		string GetPreviewViewBuildPath(string previewIdentityToken);

		/// <summary>
		/// Calculates the build path for the current project tests.
		/// </summary>
		/// <returns>The build path for the current project tests.</returns>
		string GetTestPath();

		/// <summary>
		/// Calculates the database location for the current project.
		/// </summary>
		/// <returns>The database location for the current project.</returns>
		string GetDatabasePath();

		/// <summary>
		/// Retrieves an operating context for compilation of a <see cref="IViewElementContainerDefinition"/>.
		/// </summary>
		/// <param name="previewDefinition">The <see cref="IViewElementContainerDefinition"/> to preview</param>
		/// <returns>A <see cref="IBuildContext"/> containing the result of the operation.</returns>
		IBuildContext RetrievePreviewBuildContext(IViewElementContainerDefinition previewDefinition);

		#endregion Public Methods
	}
}
