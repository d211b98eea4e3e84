/*
 * Works out where a view's built preview content lives and deletes that preview build afterwards.
 * Both methods start from the project's preview build path for the given identity token.
 * RetrievePreviewContent only composes a file path and sets the modal flag; it does not read the
 * file. Current resolves the shared singleton through ServiceFactory.
 */
using System;
using System.IO;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.View.Preview.Interface;

namespace MiriRa.View.Preview
{
    [Singleton]
    public class PreviewContentLoaderService : IPreviewContentLoaderService
    {
        public static IPreviewContentLoaderService Current => ServiceFactory.Current.GetSingleton<IPreviewContentLoaderService>();

        public PreviewContent RetrievePreviewContent(IViewElementContainerDefinition viewElementContainerDefinition,
            IProjectDefinition projectDefinition, string previewIdentityToken)
        {
            try
            {
                // Example: name Home, group Admin and extension json give
                // <build>/wwwroot/Content/Admin/Home.json. With an empty group the result is
                // <build>/wwwroot/Content/Home.json.
                var path = Path.Combine(projectDefinition.GetPreviewViewBuildPath(previewIdentityToken), "wwwroot", "Content");
                if (viewElementContainerDefinition.GroupName.IsNotEmpty())
                {
                    path = Path.Combine(path, viewElementContainerDefinition.GroupName);
                }

                path = Path.Combine(path, viewElementContainerDefinition.Name + "." + Settings.Current.ViewContentFileExtension);

                // Content stays empty; callers get only the path.
                var previewContent = new PreviewContent(string.Empty, path);

                // Only view definitions set DisplayModal; other containers keep false.
                if(viewElementContainerDefinition is IViewDefinition viewDefinition)
                {
                    previewContent.DisplayModal = viewDefinition.ViewDefinitionProperties.IsModal;
                }
                
                return previewContent;
            }
            catch(System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading the preview content");
                throw;
            }
        }

        public void CleanupPreviewContent(IViewElementContainerDefinition viewElementContainerDefinition,
            IProjectDefinition projectDefinition, string previewIdentityToken)
        {
            try
            {         
                // The whole preview build for this token is deleted. The container argument is
                // used only in the error message.
                var versionPath = projectDefinition.GetPreviewViewBuildPath(previewIdentityToken);
                if(FileSystemAccessService.Current.DirectoryExists(versionPath))
                {
                    // Contents are purged before RemoveDirectory, so removal runs on an emptied
                    // directory. A missing directory is skipped without error.
                    FileSystemAccessService.Current.PurgeDirectoryContents(versionPath, true, false);
                    FileSystemAccessService.Current.RemoveDirectory(versionPath);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "performing cleanup of preview content for [{0}]", viewElementContainerDefinition);
                throw;
            }
        }
    }
}
