namespace Renravel.Dal {
    #region Usings

    using System;
    using System.IO;
    using System.Linq;

    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    #endregion

    /// <summary>
    /// Provides access to file system paths based on conventions.
    /// </summary>
    public class FileSystemPathDao : IFileSystemPathDao {

        #region Private Fields

        /// <summary>
        /// Read on every call rather than cached, so any change to build path, extensions or folder
        /// names in the settings shows up in the next path built.
        /// </summary>
        private readonly ISettings settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemPathDao"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public FileSystemPathDao(ISettings settings) {
            // The argument is stored without a check. A null here only surfaces later, when a
            // method reads a setting.
            this.settings = settings;
        }

        #endregion

        #region IFileSystemPathDao Members

        /// <summary>
        /// Gets the individual entity build path.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>Path to the individual entity.</returns>
        public string GetIndividualEntityBuildPath(string projectName, string projectBuildPath) {
            // Every public method follows the same pattern. It logs the failure with context, then
            // rethrows with a bare throw, which keeps the original stack trace. Because these
            // methods call each other, one failure can be logged once per layer. A missing library
            // name, for example, is logged by GetViewPath, then by GetLibraryPath, then by the
            // public caller.
            try {
                string modelPath = this.GetModelPath(projectName, projectBuildPath);
                // The result sits inside the entity model folder. For project "Orders" under build
                // path "C:\B", this gives "C:\B\Orders.Entity\Model\Temp".
                return Path.Combine(modelPath, "Temp");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting individual entity build path for project [{0}]",
                    projectName);
                throw;
            }
        }

        /// <summary>
        /// Gets the combined entity build file path.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>Path to the combined entity.</returns>
        public string GetCombinedEntityBuildFilePath(string projectName, string projectBuildPath) {
            try {
                string modelPath = this.GetModelPath(projectName, projectBuildPath);
                // The file name is "Entity." plus the configured IL output extension. With an
                // extension of "il", this gives "C:\B\Orders.Entity\Model\Entity.il".
                // GetLastEntityILBuildPath searches for this same extension, so both must read the
                // same setting.
                return Path.Combine(modelPath, "Entity." + this.settings.GetBuildOutputFileExtension(ModelType.Entity));
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting combined entity build file path for project [{0}]", 
                    projectName);
                throw;
            }
        }

        /// <summary>
        /// Gets the project config base path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetProjectConfigBasePath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting project configuration file base path for project [{0}]", 
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets project config file path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetProjectConfigPath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config", "Project.config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting project configuration file path for project [{0}]", 
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the batch change config path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The path to the batch changes.
        /// </returns>
        public string GetBatchChangeConfigPath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config", "BatchChange.config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting batch change configuration file path for project [{0}]",
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the synchronization log path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The synchronization log path.
        /// </returns>
        public string GetSynchronizationLogPath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config", "Synchronization.log");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting synchronization log file path for project [{0}]",
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the library config path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetLibraryConfigPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // Both branches resolve the folder through GetLibraryPath, which makes the same
                // type check again. Only the config file name depends on the type here:
                // "Implementation.config" or "Library.config".
                if (libraryDco.LibraryType == LibraryType.Implementation) {
                    string libraryPath = this.GetLibraryPath(projectDco, libraryDco);
                    return Path.Combine(libraryPath, "Config", "Implementation.config");
                }

                string viewLibraryPath = this.GetLibraryPath(projectDco, libraryDco);
                return Path.Combine(viewLibraryPath, "Config", "Library.config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting library configuration file path for library [{0}]", 
                    libraryDco);
                throw;
            }
        }


        /// <summary>
        /// Gets the library config base path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetLibraryConfigBasePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // This method does not branch on library type. Implementation and view libraries
                // both get a "Config" folder under their own library path.
                string viewLibraryPath = this.GetLibraryPath(projectDco, libraryDco);
                return Path.Combine(viewLibraryPath, "Config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting library configuration file path for library [{0}]",
                    libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project user config path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetProjectUserConfigPath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config", "User.config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting user configuration file path for project [{0}]", 
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project mask config path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetProjectMaskConfigPath(ProjectDco projectDco) {
            try {
                var projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Config", "Masks.config");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting mask configuration file path for project [{0}]", 
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the library path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path; or <c>null</c>.</returns>
        public string GetLibraryPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // Implementation libraries live under "<project>\Implementation" and do not use
                // the library name. Implementation libraries of one project therefore share one
                // folder and are told apart only by their localization code. View libraries get
                // "<project>\Library\<Name>".
                if (libraryDco.LibraryType == LibraryType.Implementation) {
                    return this.GetImplementationLibraryPath(projectDco, libraryDco);
                }

                return this.GetViewLibraryPath(projectDco, libraryDco);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the library base path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetLibraryBasePath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                return Path.Combine(projectPath, "Library");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting library base path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the locale path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetLocalePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // Locales sit under the library's View folder, not beside Config. For view library
                // "Core" this gives "<project>\Library\Core\View\Locales".
                string viewRootPath = this.GetViewPath(projectDco, libraryDco);
                return Path.Combine(viewRootPath, "Locales");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting locale path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the icon preview file path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetIconPreviewFilePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string viewRootPath = this.GetViewPath(projectDco, libraryDco);
                // This is a fixed file inside the view styles, at
                // "<view>\Styles\fonts\Icons.html". It is not derived from any setting.
                return Path.Combine(viewRootPath, "Styles", "fonts", "Icons.html");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting icon preview path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The path.</returns>
        public string GetProjectPath(ProjectDco projectDco) {
            try {
                // The group is optional here. When it is null or empty, the project folder sits
                // directly under LocalProjectPath. The build, test, database and preview paths
                // below reject an empty group instead, so those trees always have a group level.
                string groupName = projectDco.Group;
                string localProjectPath = projectDco.LocationDco.LocalProjectPath;
                string projectName = projectDco.Name;

                // Worked example: LocalProjectPath "C:\Proj", group "Sales", name "Orders" gives
                // "C:\Proj\Sales\Orders". With no group, the result is "C:\Proj\Orders". A null
                // name or null LocationDco throws, and the exception is logged with the project.
                return groupName.IsNotEmpty()
                           ? Path.Combine(localProjectPath, groupName, projectName)
                           : Path.Combine(localProjectPath, projectName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project build path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The project build path.
        /// </returns>
        public string GetProjectBuildPath(ProjectDco projectDco) {
            try {
                // These guards run before Path.Combine. An empty group or name therefore fails
                // with a clear message instead of silently producing a path that is one level
                // short.
                Guard.NullArgument(projectDco);
                Guard.Empty(projectDco.Group, "project group name cannot be empty");
                Guard.Empty(projectDco.Name, "project name cannot be empty");

                // The output trees share one root from the settings and differ only in the second
                // segment: Build, Test, Database and Preview. For BuildPath "D:\Out", group
                // "Sales" and name "Orders", this gives "D:\Out\Build\Sales\Orders".
                return Path.Combine(this.settings.BuildPath, "Build", projectDco.Group, projectDco.Name);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting build path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project test path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>The project test path.</returns>
        public string GetProjectTestPath(ProjectDco projectDco) {
            try {
                Guard.NullArgument(projectDco);
                // The same group and name rules as the build path apply, so that test output
                // mirrors the build layout under "Test".
                Guard.Empty(projectDco.Name, "projectName");
                Guard.Empty(projectDco.Group, "groupName");

                return Path.Combine(this.settings.BuildPath, "Test", projectDco.Group, projectDco.Name);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting test path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the project database path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The project database path.
        /// </returns>
        public string GetProjectDatabasePath(ProjectDco projectDco) {
            try {
                Guard.NullArgument(projectDco);
                // Database output follows the same "<BuildPath>\Database\<group>\<name>" layout
                // and the same non-empty rules.
                Guard.Empty(projectDco.Name, "projectName");
                Guard.Empty(projectDco.Group, "groupName");

                return Path.Combine(this.settings.BuildPath, "Database", projectDco.Group, projectDco.Name);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting database path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the preview build path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The preview build path.
        /// </returns>
        public string GetPreviewBuildPath(ProjectDco projectDco) {
            try {
                Guard.NullArgument(projectDco);
                // Preview output uses "<BuildPath>\Preview\<group>\<name>". The View subfolders
                // below build on this.
                Guard.Empty(projectDco.Name, "projectName");
                Guard.Empty(projectDco.Group, "groupName");

                return Path.Combine(this.settings.BuildPath, "Preview", projectDco.Group, projectDco.Name);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting preview build path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the view root path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <returns>
        /// The view root path.
        /// </returns>
        public string GetPreviewViewBuildRootPath(ProjectDco projectDco) {
            try {
                Guard.NullArgument(projectDco);

                // The guard repeats the null check so that this method fails with its own log
                // context. Group and name are still validated inside GetPreviewBuildPath.
                return Path.Combine(this.GetPreviewBuildPath(projectDco), "View");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting preview root path for views for the project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the preview view build path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        /// <returns>The path.</returns>
        public string GetPreviewViewBuildPath(ProjectDco projectDco, string previewIdentityToken) {
            try {
                // The token is used as one folder name under the preview View root and is not
                // validated here. A null token makes Path.Combine throw. A token that contains
                // separators adds extra folder levels.
                return Path.Combine(this.GetPreviewViewBuildRootPath(projectDco), previewIdentityToken);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting preview view build path for the project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the default debug log path.
        /// </summary>
        /// <param name="baseLogPath">The base log path.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The log file path.</returns>
        public string GetDefaultDebugLogPath(string baseLogPath, string projectName, string groupName) {
            try {
                Guard.EmptyArgument(baseLogPath, "baseLogPath");
                Guard.EmptyArgument(projectName, "projectName");
                Guard.EmptyArgument(groupName, "groupName");
                // The log file is named after the project and grouped by folder. Base "C:\Logs",
                // group "Sales" and project "Orders" give "C:\Logs\Sales\Orders.xml".
                return Path.Combine(baseLogPath, groupName, projectName + ".xml");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting default debug log path for project [{0}]", projectName);
                throw;
            }
        }

        /// <summary>
        /// Gets the view display build path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="libraryName">Name of the library.</param>
        /// <returns>The path.</returns>
        public string GetViewDisplayBuildPath(string projectBuildPath, string libraryName) {
            try {
                // The call delegates to the shared switch below, so the view display folder is
                // defined in one place.
                return GetModelBuildPath(ModelType.View, projectBuildPath, libraryName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "building view display build path");
                throw;
            }
        }

        /// <summary>
        /// Gets the view path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetViewPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string viewLibraryPath = this.GetLibraryPath(projectDco, libraryDco);
                // Every view asset path (Locales, Styles, Scripts, icon preview) hangs off this
                // folder. Changing "View" here moves all of them.
                return Path.Combine(viewLibraryPath, "View");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting view path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the web resources path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetWebResourcesPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string viewLibraryPath = this.GetLibraryPath(projectDco, libraryDco);
                // The result is a fixed four-level subfolder under the library path itself, not
                // under View: "<library>\Resources\Web\Content\thirdParty".
                return Path.Combine(viewLibraryPath, "Resources", "Web", "Content", "thirdParty");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting web resources path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the styles path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetStylesPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string viewPath = this.GetViewPath(projectDco, libraryDco);
                // Styles sit under View, unlike the web resources above, which sit directly under
                // the library path.
                return Path.Combine(viewPath, "Styles");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting web resources path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the scripts path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetScriptsPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string viewPath = this.GetViewPath(projectDco, libraryDco);
                // Scripts sit under View. This is separate from the data scripts, which sit under
                // "<library>\Data\Script".
                return Path.Combine(viewPath, "Scripts");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting web resources scripts path for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Builds the view element icon name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="isHover">if set to <c>true</c> [is hover].</param>
        /// <returns>The name.</returns>
        public string BuildViewElementIconName(string groupName, string elementName, bool isHover) {
            try {
                // The name is assembled from optional parts, and each part adds its own dash.
                // Group "Forms", element "Button" and hover give "Forms-Button-Hover.png". Without
                // hover the result is "Forms-Button.png".
                var iconName = new System.Text.StringBuilder();

                // When a group is present, its dash is added even if the element is empty, giving
                // for example "Forms-.png". When both are empty and hover is false, the result is
                // just ".png".
                if (!String.IsNullOrEmpty(groupName)) {
                    iconName.Append(groupName + "-"); // add the group name and append a dash
                }

                if (!String.IsNullOrEmpty(elementName)) {
                    iconName.Append(elementName); // add the element name, no dash needed
                }

                if (isHover) {
                    // The hover suffix is added regardless of the earlier parts. Hover alone
                    // yields "-Hover.png".
                    iconName.Append("-Hover"); // add Hover part with a dash
                }
                iconName.Append(".png");

                return Convert.ToString(iconName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "building view element icon name");
                throw;
            }
        }

        /// <summary>
        /// Gets the data path.
        /// </summary>
        /// <param name="projectDco">
        /// The project dco.
        /// </param>
        /// <param name="libraryDco">
        /// The library dco.
        /// </param>
        /// <returns>
        /// The path.
        /// </returns>
        public string GetDataPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                var viewLibraryPath = this.GetLibraryPath(projectDco, libraryDco);
                // Data lives directly under the library path, so implementation and view libraries
                // each get their own "Data" folder.
                return Path.Combine(viewLibraryPath, "Data");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting data path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the data script path.
        /// </summary>
        /// <param name="projectDco">
        /// The project dco.
        /// </param>
        /// <param name="libraryDco">
        /// The library dco.
        /// </param>
        /// <returns>
        /// The data script path.
        /// </returns>
        public string GetDataScriptPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                var dataPath = this.GetDataPath(projectDco, libraryDco);
                return Path.Combine(dataPath, "Script");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting script data path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the theme resource base path.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetThemeResourceBasePath(ProjectDco project, LibraryDco libraryDco) {
            try {
                string libraryPath = this.GetLibraryPath(project, libraryDco);
                // The folder name comes from settings and is combined beneath the library path. If
                // that setting held a rooted path, Path.Combine would discard the library path and
                // return the setting alone.
                return Path.Combine(libraryPath, this.settings.ThemeResourceBasePath);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting the theme resource base path for project [{0}] and library [{1}", 
                    project, 
                    libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the theme resource path.
        /// </summary>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="library">
        /// The library.
        /// </param>
        /// <param name="themeName">
        /// Name of the theme.
        /// </param>
        /// <param name="fileType">
        /// Type of the file.
        /// </param>
        /// <returns>
        /// The path
        /// </returns>
        public string GetThemeResourcePath(ProjectDco project, LibraryDco library, string themeName, string fileType) {
            // Unlike its neighbours, this method has no try/catch. Failures propagate unlogged
            // here, although GetThemeResourceBasePath still logs its own. A null theme name or
            // file type throws from Path.Combine.
            return Path.Combine(this.GetThemeResourceBasePath(project, library), themeName, fileType);
        }

        /// <summary>
        /// Gets the path to the specified build model.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <param name="modelId">The model identifier.</param>
        /// <param name="modelType">The model extension.</param>
        /// <returns>The model path.</returns>
        public string GetFileSystemPath(ProjectDco projectDco, LibraryDco libraryDco, Identifier modelId, ModelType modelType) {
            try {
                // The extension and the storage folder both come from settings per model type. A
                // model type with no entry fails here, and the failure is logged with the type and
                // ID.
                string modelFileSystemExtension = this.settings.GetFileExtensionForModel(modelType);
                string modelPath = this.GetModelPath(projectDco, libraryDco, modelType);
                
                // The file name is the identifier's string form plus the extension. If the
                // identifier converts to "abc" and the extension is "xml", the file is
                // "<library>\<storage folder>\abc.xml".
                string fileName = modelId + "." + modelFileSystemExtension;
                return Path.Combine(modelPath, fileName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception, 
                    "getting model path for [{0}] with ID [{1}] in library [{2}]", 
                    modelType, 
                    modelId, 
                    libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the file system path.
        /// </summary>
        /// <param name="projectDco">
        /// The project Dco.
        /// </param>
        /// <param name="libraryDco">
        /// The library Dco.
        /// </param>
        /// <param name="modelId">
        /// The model identifier.
        /// </param>
        /// <param name="themeResourceDco">
        /// The theme resource Dco.
        /// </param>
        /// <returns>
        /// A path
        /// </returns>
        public string GetFileSystemPath(
            ProjectDco projectDco,
            LibraryDco libraryDco,
            Identifier modelId,
            ThemeResourceDco themeResourceDco) {
            try {
                string themeResourceBasePath = this.GetThemeResourceBasePath(projectDco, libraryDco);
                // Theme resources add a fixed "resources" level under the theme. Theme "Dark" with
                // resource "logo" and extension "png" gives "<theme
                // base>\Dark\resources\logo.png".
                return
                    Path.Combine(
                        themeResourceBasePath, 
                        themeResourceDco.ThemeName, 
                        "resources", 
                        themeResourceDco.Name + "." + themeResourceDco.Extension);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting path for theme resource [{0}]", themeResourceDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the service address base path.
        /// </summary>
        /// <param name="projectDco">The project dco.</param>
        /// <param name="libraryDco">The library dco.</param>
        /// <returns>The path.</returns>
        public string GetServiceAddressBasePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                var librarypath = this.GetLibraryPath(projectDco, libraryDco);
                // Service address files live under "<library>\Service\Resource". This is separate
                // from the build output's Service folder.
                return Path.Combine(librarypath, "Service", "Resource");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting service address file path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);
                throw;
            }           
        }

        /// <summary>
        /// Gets the service address path.
        /// </summary>
        /// <param name="projectDco">The project dco.</param>
        /// <param name="libraryDco">The library dco.</param>
        /// <param name="modelId">The model identifier.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="name">The name.</param>
        /// <returns>The path.</returns>
        public string GetServiceAddressPath(ProjectDco projectDco, LibraryDco libraryDco, Identifier modelId, string fileExtension, string name) {
            try {
                var basePath = this.GetServiceAddressBasePath(projectDco, libraryDco);
                // The name comes first, then the ID, joined by an underscore. Name "Orders", an ID
                // string of "42" and extension "json" give "Orders_42.json".
                return Path.Combine(basePath, name + "_" + modelId + "." + fileExtension);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting service address file path for library [{0}] in project [{1}] with id [{2}]",
                    libraryDco,
                    projectDco,
                    modelId);
                throw;
            }           
        }

        /// <summary>
        /// Gets the implementation library base path.
        /// </summary>
        /// <param name="projectDco">
        /// The project dco.
        /// </param>
        /// <returns>
        /// The implementation library path.
        /// </returns>
        public string GetImplementationLibraryBasePath(ProjectDco projectDco) {
            try {
                string projectPath = this.GetProjectPath(projectDco);
                // This is the shared root for every implementation library of the project, as
                // described above GetLibraryPath.
                return Path.Combine(projectPath, "Implementation");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting the implementation path for project [{0}]", projectDco);
                throw;
            }
        }
        /// <summary>
        /// Gets the model build path.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="libraryName">Name of the library.</param>
        /// <returns>The model build path.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The model type has no build path.</exception>
        public string GetModelBuildPath(ModelType modelType, string projectBuildPath, string libraryName) {
            try {
                // Several model types share one output folder. Service, ServiceAddress and
                // ServiceSettings all go to "Service", and ViewElement and ViewRoot both go to
                // "View\Element". Files from those types must therefore not collide by name.
                switch (modelType) {
                    case ModelType.Process:
                        return Path.Combine(projectBuildPath, libraryName, "Process");
                    case ModelType.Service:
                    case ModelType.ServiceAddress:
                    case ModelType.ServiceSettings: 
                        return Path.Combine(projectBuildPath, libraryName, "Service");
                    case ModelType.ViewElement:
                    case ModelType.ViewRoot:
                        return Path.Combine(projectBuildPath, libraryName, "View", "Element");
                    case ModelType.View:
                        return Path.Combine(projectBuildPath, libraryName, "View");
                    case ModelType.Locale:
                        // Locale output is placed by reusing the ViewDisplay path, so it always
                        // stays under the View folder even if that folder changes:
                        // "<build>\<library>\View\Locale".
                        string viewBuildPath = this.GetModelBuildPath(ModelType.View, projectBuildPath, libraryName);
                        return Path.Combine(viewBuildPath, "Locale");
                    case ModelType.UdpMenuTransfer:
                        return Path.Combine(projectBuildPath, libraryName, "External");
                    case ModelType.HttpServiceTransfer:
                        return Path.Combine(projectBuildPath, libraryName, "DataTransfer");
                    default:
                        // Any model type not listed, including IL and ChangeTracking, has no build
                        // folder. The exception is raised inside the try, so it is logged before
                        // it reaches the caller.
                        throw new ArgumentOutOfRangeException("modelType");
                }
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting [{0}] build path for library [{1}]", modelType, libraryName);
                throw;
            }
        }

        /// <summary>
        /// Gets the last entity IL build path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The path.</returns>
        public string GetLastEntityILBuildPath(string projectBuildPath) {
            try {
                // A null result means no last build folder is known. The method then returns null
                // without touching the disk.
                var lastProjectBuildPath = this.GetLastProjectBuildPath(projectBuildPath);

                if (lastProjectBuildPath.IsNotEmpty()) {
                    // The search is recursive and uses the configured IL extension as a wildcard.
                    // If the folder is missing, Directory.GetFiles throws
                    // DirectoryNotFoundException, which is logged and rethrown.
                    string[] files = Directory.GetFiles(
                        lastProjectBuildPath,
                        "*." + this.settings.GetBuildOutputFileExtension(ModelType.Entity),
                        SearchOption.AllDirectories);

                    if (files.IsNotEmpty()) {
                        // Directory.GetFiles makes no ordering promise. When several IL files
                        // exist, which one is returned is not fixed, and only the first is
                        // returned.
                        return files[0];
                    }
                }

                // Null here means either no last build folder is recorded or no matching file was
                // found.
                return null;
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting the last build's entity IL path");
                throw;
            }
        }

        /// <summary>
        /// Gets the last project DLL build path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The path.</returns>
        public string GetLastProjectDllBuildPath(string projectBuildPath, string projectName, string groupName) {
            try {
                var lastProjectBuildPath = this.GetLastProjectBuildPath(projectBuildPath);

                if (lastProjectBuildPath.IsNotEmpty()) {
                    // The file name is group, dot, project, then "-Project.dll". Group "Sales" and
                    // project "Orders" give "Sales.Orders-Project.dll". The name is passed as a
                    // search pattern, so any "*" or "?" characters in it act as wildcards.
                    string expectedFileName = groupName + "." + projectName + "-Project.dll"; 
                    var files = Directory.GetFiles(lastProjectBuildPath, expectedFileName, SearchOption.AllDirectories);

                    if (files.IsNotEmpty()) {
                        // The search is recursive, and the first match wins, in an order that is
                        // not fixed.
                        return files[0];
                    }
                }

                return null;
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting the last build's project DLL path for project [{0}] in group [{1}]", projectName, groupName);
                throw;
            }
        }

        /// <summary>
        /// Gets the last project build path.
        /// </summary>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>The path.</returns>
        public string GetLastProjectBuildPath(string projectBuildPath) {
            // The last build folder is a single folder name from the user settings. It is read
            // fresh on each call, so the answer changes as soon as that setting changes.
            string lastProjectBuildFolder = this.settings.UserSettings.LastProjectBuildFolder;

            // Either value being null or empty yields null rather than a partial path. Build path
            // "C:\B\Sales\Orders" with folder "2" gives "C:\B\Sales\Orders\2". This method has no
            // try/catch, so failures propagate unlogged.
            if (projectBuildPath.IsNotEmpty() && lastProjectBuildFolder.IsNotEmpty()) {
                return Path.Combine(projectBuildPath, lastProjectBuildFolder);
            }

            return null;
        }

        /// <summary>
        /// Gets the change tracking path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetChangeTrackingPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                // The change tracking location is a storage folder name from settings, placed
                // directly under the library path.
                string changeTrackingFile = this.settings.GetStorageFolderNameForModel(ModelType.ChangeTracking);
                string viewPath = this.GetLibraryPath(projectDco, libraryDco);
                return Path.Combine(viewPath, changeTrackingFile);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting change tracking path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);

                throw;
            }
        }

        /// <summary>
        /// Gets the external process path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetExternalProcessPath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string implementationPath = this.GetLibraryPath(projectDco, libraryDco);
                // External processes sit under "<library>\External". References and their
                // resources nest beneath this folder, so renaming it moves all three.
                return Path.Combine(implementationPath, "External");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting external process path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);

                throw;
            }
        }

        /// <summary>
        /// Gets the external reference path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetExternalReferencePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string externalProcessPath = this.GetExternalProcessPath(projectDco, libraryDco);
                return Path.Combine(externalProcessPath, "References");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting external reference path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);

                throw;
            }
        }

        /// <summary>
        /// Gets the external reference resource path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetExternalReferenceResourceBasePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                string externalProcessPath = this.GetExternalReferencePath(projectDco, libraryDco);
                // This gives "<library>\External\References\Resources".
                return Path.Combine(externalProcessPath, "Resources");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting external reference resource path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);

                throw;
            }
        }

        /// <summary>
        /// Gets the external reference resource path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>The path.</returns>
        public string GetExternalReferenceResourcePath(ProjectDco projectDco, LibraryDco libraryDco, string resourceName) {
            try {
                string resourceRootPath = this.GetExternalReferenceResourceBasePath(projectDco, libraryDco);
                // The resource name is appended without checks. A null name throws, and the
                // failure is logged with the library and project.
                return Path.Combine(resourceRootPath, resourceName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(
                    exception,
                    "getting external reference resource path for library [{0}] in project [{1}]",
                    libraryDco,
                    projectDco);

                throw;
            }
        }

        /// <summary>
        /// Gets the view element icon path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        public string GetViewElementIconBasePath(ProjectDco projectDco, LibraryDco libraryDco) {
            try {
                var viewPath = this.GetLibraryPath(projectDco, libraryDco);

                // Icons sit under "<library>\View\Element\Icons". This path is built directly from
                // the library path rather than through GetViewPath.
                return Path.Combine(viewPath, "View", "Element", "Icons");
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting view path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the view element icon path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <param name="categoryName">Name of the group.</param>
        /// <param name="isHover">if set to <c>true</c> [is hover].</param>
        /// <returns>The path.</returns>
        public string GetViewElementCategoryIconPath(
            ProjectDco projectDco,
            LibraryDco libraryDco,
            string categoryName,
            bool isHover) {
            try {
                var basePath = this.GetViewElementIconBasePath(projectDco, libraryDco);

                // Category icon names have no group prefix. Category "Inputs" with hover gives
                // "Inputs-Hover.png".
                var fileName = this.GetElementCategoryIconFileName(categoryName, isHover);

                return Path.Combine(basePath, fileName);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting view path for project [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Gets the element category icon file name.
        /// </summary>
        /// <param name="categoryName">Name of the group.</param>
        /// <param name="isHover">if set to <c>true</c> [is hover].</param>
        /// <returns>The file name.</returns>
        private string GetElementCategoryIconFileName(string categoryName, bool isHover) {
            var iconName = new System.Text.StringBuilder();

            // Unlike BuildViewElementIconName, no dash follows the category. An empty category
            // without hover gives just ".png".
            if (!String.IsNullOrEmpty(categoryName)) {
                iconName.Append(categoryName);
            }

            if (isHover) {
                iconName.Append("-Hover");
            }

            iconName.Append(".png");

            return Convert.ToString(iconName);
        }

        /// <summary>
        /// Gets the model path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <param name="modelType">Type of the model.</param>
        /// <returns>Model path.</returns>
        private string GetModelPath(ProjectDco projectDco, LibraryDco libraryDco, ModelType modelType) {
            // The settings are read before the library path is built, so an unknown model type
            // fails before any path work is done.
            string modelStorageFolder = this.settings.GetStorageFolderNameForModel(modelType);
            string libraryPath = this.GetLibraryPath(projectDco, libraryDco);

            return Path.Combine(libraryPath, modelStorageFolder);
        }

        /// <summary>
        /// Gets the model path.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectBuildPath">The project build path.</param>
        /// <returns>Model path.</returns>
        private string GetModelPath(string projectName, string projectBuildPath) {
           // The project name gets an ".Entity" suffix. Project "Orders" under "C:\B" gives
           // "C:\B\Orders.Entity\Model".
           return Path.Combine(projectBuildPath, projectName + ".Entity", "Model");
        }

        /// <summary>
        /// Gets the implementation library path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        private string GetImplementationLibraryPath(ProjectDco projectDco, LibraryDco libraryDco) {
            // The library name is not used. Only the localization code separates implementation
            // libraries.
            string implementationLibraryBasePath = this.GetImplementationLibraryBasePath(projectDco);
            
            // create path like c:\ProjectFldr\Project.Model\Localization\en-US\...
            if (libraryDco.LocalizationCountryCode.IsNotEmpty()) {
                // A localized implementation library gives
                // "<project>\Implementation\Localization\en-US". The unlocalized one is the
                // Implementation folder itself, so localized content nests inside the unlocalized
                // folder.
                return Path.Combine(
                    implementationLibraryBasePath,
                    "Localization",
                    libraryDco.LocalizationCountryCode);
            }

            return implementationLibraryBasePath;
        }

        /// <summary>
        /// Gets the view library path.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <returns>The path.</returns>
        private string GetViewLibraryPath(ProjectDco projectDco, LibraryDco libraryDco) {
            var viewLibraryBasePath = this.GetLibraryBasePath(projectDco);

            // create path like c:\ProjectFldr\SomeLib\Localization\en-US\...
            if (libraryDco.LocalizationCountryCode.IsNotEmpty()) {
                // A localized view library gives "<project>\Library\<Name>\Localization\<code>",
                // which nests inside the unlocalized library's own folder.
                return Path.Combine(viewLibraryBasePath, libraryDco.Name, "Localization", libraryDco.LocalizationCountryCode);
            }

            // A null library name makes Path.Combine throw. The exception is then logged by each
            // calling layer.
            return Path.Combine(viewLibraryBasePath, libraryDco.Name);
        }
        #endregion
    }

}
