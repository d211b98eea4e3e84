using System;
using System.Collections.Generic; using System.Linq;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.Utility {

    /// <summary>
    /// Provides services for generating file system paths.
    /// </summary>
    public class FileSystemPathService {

        #region Fields

        /// <summary>
        /// Holds the one shared instance. It is created on the first read of Current and kept for
        /// the life of the process. The constructor is private, so Current is the only way to get
        /// an instance.
        /// </summary>
        private static FileSystemPathService _current;

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves the file system path service singleton.
        /// </summary>
        /// <value>
        /// The file system path service singleton.
        /// </value>
        public static FileSystemPathService Current => _current ?? (_current = new FileSystemPathService());

        /// <summary>
        /// A <see cref="IFileSystemPathDao" /> to interact with the database for file system paths.
        /// </summary>
        /// <value>
        /// A <see cref="IFileSystemPathDao" />.
        /// </value>
        private IFileSystemPathDao FileSystemPathDao => ServiceFactory.Current.Create<IFileSystemPathDao>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemPathService"/> class.
        /// </summary>
        private FileSystemPathService() {}

        #endregion

        #region Methods
        #region IconElement

        /// <summary>
        /// Gets the view element icon path.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The path for icon file.</returns>
        public string GetViewElementIconPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            // Every public method follows the same pattern: ask the data layer, log any failure
            // with a short action phrase, then rethrow. Keep new members to this shape so failures
            // are logged the same way everywhere.
            try {
                // The FileSystemPathDao property resolves a new IFileSystemPathDao from
                // ServiceFactory on every read, so each call here does its own resolution. Reading
                // ProjectDco and LibraryDco happens inside the try. If a definition is null, the
                // resulting exception is logged and rethrown like a data layer failure.
                return FileSystemPathDao.GetViewElementIconBasePath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                // The phrase completes a sentence in the log, so it is written as an action in
                // progress, such as "getting ...".
                ExceptionLogger.LogException(ex, "getting view element icon path");
                // A bare throw rethrows the same exception object with its original stack trace.
                // Callers therefore see the data layer's exception type and can handle it as
                // before. Replacing this with "throw ex" would reset the trace, and wrapping it
                // would change the type callers catch.
                throw;
            }
        }

        /// <summary>
        /// Builds an IconElement's icon name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="isHover">if set to <c>true</c> [is hover].</param>
        /// <returns>The file name for icon in the file system.</returns>
        public string BuildViewElementIconName(string groupName, string elementName, bool isHover) {
            try {
                // This only builds a file name from the group name, element name and hover flag,
                // so no project or library is needed. The hover flag lets the data layer give the
                // hover variant of an icon its own name.
                return FileSystemPathDao.BuildViewElementIconName(groupName, elementName, isHover);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "building view element icon name");
                throw;
            }
        }

        #endregion
        #region View

        /// <summary>
        /// Gets the view path.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The view path for the library.</returns>
        public string GetViewPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                // This resolves the view location from the project and library carrier objects
                // that the definitions expose. The same unwrapping is used by every method that
                // takes definitions.
                return FileSystemPathDao.GetViewPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the view path");
                throw;
            }
        }

        /// <summary>
        /// Gets the preview path for the icon.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The path for previewing the icon.</returns>
        public string GetIconPreviewFilePath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                // This returns a file path for an icon preview, not a directory, which sets it
                // apart from the other view members.
                return FileSystemPathDao.GetIconPreviewFilePath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the icon preview file path");
                throw;
            }
        }

        #endregion
        #region External Process

        /// <summary>
        /// Gets the external process path for the library.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The path to reference the external process DLL.</returns>
        public string GetExternalProcessPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                // This is the location of the library's external process DLL as decided by the
                // data layer. The result is passed through unchanged.
                return FileSystemPathDao.GetExternalProcessPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the external process path");
                throw;
            }
        }

        #endregion
        #region External Reference

        /// <summary>
        /// Gets the external reference path for the library.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The path to reference the external reference DLL.</returns>
        public string GetExternalReferencePath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                return FileSystemPathDao.GetExternalReferencePath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the external reference path");
                throw;
            }
        }

        /// <summary>
        /// Gets the external reference resource base path for the library.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The directory path to reference the external reference's resources.</returns>
        public string GetExternalReferenceResourceBasePath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                // This returns a directory for the external reference's resources, as opposed to
                // the DLL path returned by GetExternalReferencePath.
                return FileSystemPathDao.GetExternalReferenceResourceBasePath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the external reference resource base path");
                throw;
            }
        }

        #endregion
        #region Project

        /// <summary>
        /// Gets the configuration file path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The configuration file path.</returns>
        public string GetProjectConfigPath(ProjectDco projectDco) {
            try {
                // The project members take the ProjectDco directly rather than an
                // IProjectDefinition, so callers that hold only the carrier object can use them.
                return FileSystemPathDao.GetProjectConfigPath(projectDco);
            }
            catch (Exception ex) {
                // The ProjectDco itself is the format argument. What appears in the log depends on
                // how that object renders as text.
                ExceptionLogger.LogException(ex, "getting configuration file path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the user configuration file path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The user configuration file path.</returns>
        public string GetProjectUserConfigPath(ProjectDco projectDco) {
            try {
                // This sits beside GetProjectConfigPath and GetProjectMaskConfigPath. All three
                // take the same ProjectDco and differ only in which configuration file they
                // locate.
                return FileSystemPathDao.GetProjectUserConfigPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting user configuration file path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the mask configuration file path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The mask configuration file path.</returns>
        public string GetProjectMaskConfigPath(ProjectDco projectDco) {
            try {
                return FileSystemPathDao.GetProjectMaskConfigPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting mask configuration file path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The path for the project.</returns>
        public string GetProjectPath(ProjectDco projectDco) {
            try {
                return FileSystemPathDao.GetProjectPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the build path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The build path for the project.</returns>
        public string GetProjectBuildPath(ProjectDco projectDco) {
            try {
                return FileSystemPathDao.GetProjectBuildPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting build path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the test path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The test path for the project.</returns>
        public string GetProjectTestPath(ProjectDco projectDco) {
            try {
                return FileSystemPathDao.GetProjectTestPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting test path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the database path for the project's backup database file.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The database path for the project's backup database file.</returns>
        public string GetProjectDatabasePath(ProjectDco projectDco) {
            try {
                // This is the location of the project's backup database file.
                return FileSystemPathDao.GetProjectDatabasePath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting database path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the preview build path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The preview build path for the project.</returns>
        public string GetProjectPreviewBuildPath(ProjectDco projectDco) {
            try {
                // The data layer method is named GetPreviewBuildPath, without "Project". The
                // public name here does not match the data layer name one for one.
                return FileSystemPathDao.GetPreviewBuildPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting preview build path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the path to the root of preview builds for views for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <returns>The preview build view path for the project.</returns>
        public string GetPreviewViewBuildRootPath(ProjectDco projectDco) {
            try {
                // This returns the root under which per-preview build folders live.
                // GetPreviewViewBuildPath returns the folder for one preview under that scheme.
                return FileSystemPathDao.GetPreviewViewBuildRootPath(projectDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the path to the root of preview builds for views for the project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the preview build path for the project.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <param name="previewIdentityToken">The unique identifier for the preview.</param>
        /// <returns>The preview build path for the project.</returns>
        public string GetPreviewViewBuildPath(ProjectDco projectDco, string previewIdentityToken) {
            try {
                // The previewIdentityToken is passed through to tell one preview build from
                // another under the same project.
                return FileSystemPathDao.GetPreviewViewBuildPath(projectDco, previewIdentityToken);
            }
            catch (Exception ex) {
                // The message names only the project, so the token is absent from this log entry.
                ExceptionLogger.LogException(ex, "getting the preview build path for the project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the default debug log path for the project.
        /// </summary>
        /// <param name="baseLogPath">The base log path.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The default debug log path.</returns>
        public string GetDefaultDebugLogPath(string baseLogPath, string projectName, string groupName) {
            try {
                // This takes plain strings, not carrier objects, so it can be used where no
                // ProjectDco is at hand.
                return FileSystemPathDao.GetDefaultDebugLogPath(baseLogPath, projectName, groupName);
            }
            catch (Exception ex) {
                // The format arguments are in message order (project, group, base path), which
                // differs from the parameter order. Keep the two lists matched to the placeholders
                // if either changes.
                ExceptionLogger.LogException(ex, "getting default debug log path project [{0}] in group [{1}] with base log path [{2}]", projectName, groupName, baseLogPath);
                throw;
            }
        }

        #endregion
        #region Library

        /// <summary>
        /// Gets the locale path for the library.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <param name="libraryDco">The library data carrier object.</param>
        /// <returns>The locale path for the library.</returns>
        public string GetLocalePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // This takes carrier objects directly, unlike the library members below, which
                // take definitions.
                return FileSystemPathDao.GetLocalePath(projectDco, libraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the locale path for the project [{0}] and library [{1}]", projectDco, libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the path for the library.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The path for the library.</returns>
        public string GetLibraryPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                // This is the root location of the library. Per-kind locations such as web
                // resources, scripts and styles are returned by their own members below.
                return FileSystemPathDao.GetLibraryPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                // In the message the library comes first and the project second. The arguments are
                // ordered to match the placeholders, not the parameters.
                ExceptionLogger.LogException(ex, "getting path for library [{0}] in project [{1}]", libraryDefinition, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Gets the web resources path of the library for the project.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The web resources path of the library for the project.</returns>
        public string GetWebResourcesPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                return FileSystemPathDao.GetWebResourcesPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting path for the web resources in the library [{0}] in project [{1}]", libraryDefinition, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Gets the scripts path of the library for the project.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The scripts path of the library for the project.</returns>
        public string GetScriptsPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                return FileSystemPathDao.GetScriptsPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting path for the script resources in the library [{0}] in project [{1}]", libraryDefinition, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Gets the styles path of the library for the project.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <returns>The styles path of the library for the project.</returns>
        public string GetStylesPath(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition) {
            try {
                return FileSystemPathDao.GetStylesPath(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting path for the style resources in the library [{0}] in project [{1}]", libraryDefinition, projectDefinition);
                throw;
            }
        }

        #region Build

        /// <summary>
        /// Gets the individual entity build path.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The individual element build path.</returns>
        public string GetIndividualEntityBuildPath(string projectName, string projectBuildPath) {
            try {
                // This takes the project name and an already resolved build path, so callers
                // usually get projectBuildPath from GetProjectBuildPath first.
                return FileSystemPathDao.GetIndividualEntityBuildPath(projectName, projectBuildPath);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting individual entity build path for project [{0}] with project build path [{1}]", projectName, projectBuildPath);
                throw;
            }
        }

        /// <summary>
        /// Gets the combined entity build file path.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The combined entity build path.</returns>
        public string GetCombinedEntityBuildFilePath(string projectName, string projectBuildPath) {
            try {
                // This returns a single file path for the combined entity build, as opposed to the
                // per-entity folder from GetIndividualEntityBuildPath.
                return FileSystemPathDao.GetCombinedEntityBuildFilePath(projectName, projectBuildPath);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting combined entity build path for project [{0}] with project build path [{1}]", projectName, projectBuildPath);
                throw;
            }
        }

        /// <summary>
        /// Gets the data path for the library.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <param name="libraryDco">The library data carrier object.</param>
        /// <returns>The data path for the library.</returns>
        public string GetDataPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // The message puts the library before the project, and the arguments follow that
                // order.
                return FileSystemPathDao.GetDataPath(projectDco, libraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting data path for library [{0}] in project [{1}]", libraryDco, projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the data script path for the library.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <param name="libraryDco">The library data carrier object.</param>
        /// <returns>The data script path for the library.</returns>
        public string GetDataScriptPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                return FileSystemPathDao.GetDataScriptPath(projectDco, libraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting data script path for library [{0}] in project [{1}]", libraryDco, projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the change tracking path for the library.
        /// </summary>
        /// <param name="projectDco">The project data carrier object.</param>
        /// <param name="libraryDco">The library data carrier object.</param>
        /// <returns>The change tracking path for the library.</returns>
        public string GetChangeTrackingPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                return FileSystemPathDao.GetChangeTrackingPath(projectDco, libraryDco);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting data path for library [{0}] in project [{1}]", libraryDco, projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the specified model binary build path for the library.
        /// </summary>
        /// <param name="modelType">The type of model.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="libraryName">The library name.</param>
        /// <returns>The model binary build path.</returns>
        public string GetModelBuildPath(ModelType modelType, string projectBuildPath, string libraryName) {
            try {
                // The model type picks which binary's path is returned. It is logged first so the
                // entry shows which kind of build was being located.
                return FileSystemPathDao.GetModelBuildPath(modelType, projectBuildPath, libraryName);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting [{0}] build path for library [{1}] with project build path [{2}]", modelType, libraryName, projectBuildPath);
                throw;
            }
        }

        /// <summary>
        /// Gets the view display build path of the library.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="libraryName">Name of the library.</param>
        /// <returns>The view display build path of the library.</returns>
        public string GetViewDisplayBuildPath(string projectBuildPath, string libraryName) {
            try {
                // Like the other build members, this is given the project build path instead of
                // resolving it, so it does no project lookup of its own.
                return FileSystemPathDao.GetViewDisplayBuildPath(projectBuildPath, libraryName);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting view display build path for library [{0}] with project build path [{1}]", libraryName, projectBuildPath);
                throw;
            }
        }

        /// <summary>
        /// Gets the last entity's IL build path for the project.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The entity build path for the project.</returns>
        public string GetLastEntityILBuildPath(string projectBuildPath) {
            try {
                // The message carries no arguments, so the build path is absent from this log
                // entry.
                return FileSystemPathDao.GetLastEntityILBuildPath(projectBuildPath);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the last build's entity IL path");
                throw;
            }
        }

        /// <summary>
        /// Gets the last project's DLL build path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The project DLL path.</returns>
        public string GetLastProjectDllBuildPath(string projectBuildPath, string projectName, string groupName) {
            try {
                // The project and group names are passed through to the data layer, but none of
                // the inputs appear in the log message.
                return FileSystemPathDao.GetLastProjectDllBuildPath(projectBuildPath, projectName, groupName);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the last build's project DLL path");
                throw;
            }
        }

        /// <summary>
        /// Gets the last project ZIP file path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The path to the zip file.</returns>
        public string GetLastProjectBuildPath(string projectBuildPath) {
            try {
                // Despite the method name, the XML doc describes the result as the path of the
                // last project ZIP file.
                return FileSystemPathDao.GetLastProjectBuildPath(projectBuildPath);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "getting the last build's path");
                throw;
            }
        }

        #endregion

        #endregion
        #endregion
    }
}
