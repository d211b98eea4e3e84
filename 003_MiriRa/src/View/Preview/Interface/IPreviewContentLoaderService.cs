using MiriRa.Project;

namespace MiriRa.View.Preview.Interface
{
	/// <summary>
	/// Defines the behavior for a service that will load the Previewable content of a container and its elemnets
	/// displayed in a container
	/// </summary>
	public interface IPreviewContentLoaderService
	{
		/// <summary>
		/// Retrieve the Preview Content for the container and its containing elements.
		/// </summary>
		/// <param name="viewElementContainerDefinition">The container we want to retrieve the content for</param>
		/// <param name="projectDefinition">The current project that contains the container, to retrieve the content
		/// from</param>
		/// <param name="previewIdentityToken">Identifies the current preview time being opened</param>
		/// <returns>Preview content containing all scripts and ccs for the container and its elements.</returns>
		PreviewContent RetrievePreviewContent(
			IViewElementContainerDefinition viewElementContainerDefinition,
			IProjectDefinition projectDefinition,
			string previewIdentityToken);

		/// <summary>
		/// Cleans up the content written from the project document to the disk
		/// </summary>
		/// <param name="viewElementContainerDefinition">The container we want to retrieve the content for</param>
		/// <param name="projectDefinition">The current project that contains the container, to retrieve the content
		/// from</param>
		/// <param name="previewIdentityToken">Identifies the current preview time being opened</param>
		void CleanupPreviewContent(
			IViewElementContainerDefinition viewElementContainerDefinition,
			IProjectDefinition projectDefinition,
			string previewIdentityToken);
	}
}
