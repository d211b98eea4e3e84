namespace Renravel.Dal.Interface
{
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Maps projects and libraries to file-system locations for configuration, models, resources,
	/// scripts, styles, icons, logs and build output. Most members take a ProjectDco, often
	/// narrowed by a LibraryDco. The build-output members instead take the project's build path and
	/// names as plain strings, and one member returns a file name rather than a path.
	/// </summary>
	public interface IFileSystemPathDao
	{
		/// <summary>
		/// Takes the project name and build path as strings rather than a ProjectDco, like the
		/// other build-output members below.
		/// </summary>
		string GetCombinedEntityBuildFilePath(string projectName, string projectBuildPath);
		string GetBatchChangeConfigPath(ProjectDco projectDco);
		string GetChangeTrackingPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetLibraryBasePath(ProjectDco projectDco);
		string GetDataPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetDataScriptPath(ProjectDco projectDco, LibraryDco libraryDco);
		/// <summary>
		/// Works from a base log path plus project and group names, with no ProjectDco.
		/// </summary>
		string GetDefaultDebugLogPath(string baseLogPath, string projectName, string groupName);
		string GetExternalProcessPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetExternalReferencePath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetExternalReferenceResourceBasePath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetExternalReferenceResourcePath(ProjectDco projectDco, LibraryDco libraryDco, string resourceName);
		/// <summary>
		/// Locates a model by its identifier and model type within a library; the overload below
		/// takes a theme resource in place of the model type.
		/// </summary>
		string GetFileSystemPath(ProjectDco projectDco, LibraryDco libraryDco, Identifier modelId, ModelType modelType);
		string GetFileSystemPath(ProjectDco projectDco, LibraryDco libraryDco, Identifier modelId, ThemeResourceDco themeResourceDco);
		string GetIconPreviewFilePath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetIndividualEntityBuildPath(string projectName, string projectBuildPath);
		string GetLastEntityILBuildPath(string projectBuildPath);
		string GetLastProjectBuildPath(string projectBuildPath);
		/// <summary>
		/// Needs the group name as well as the project name, unlike the other build-path members
		/// that take only the build path.
		/// </summary>
		string GetLastProjectDllBuildPath(string projectBuildPath, string projectName, string groupName);
		string GetImplementationLibraryBasePath(ProjectDco projectDco);
		string GetLibraryConfigBasePath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetLibraryConfigPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetLibraryPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetLocalePath(ProjectDco projectDco, LibraryDco libraryDco);
		/// <summary>
		/// Places the build output for one model type from the project's build path string and the
		/// library's name, not from DCOs.
		/// </summary>
		string GetModelBuildPath(ModelType modelType, string projectBuildPath, string libraryName);
		string GetPreviewBuildPath(ProjectDco projectDco);
		/// <summary>
		/// Adds a preview identity token to the inputs that GetPreviewViewBuildRootPath takes.
		/// </summary>
		string GetPreviewViewBuildPath(ProjectDco projectDco, string previewIdentityToken);
		string GetPreviewViewBuildRootPath(ProjectDco projectDco);
		string GetProjectBuildPath(ProjectDco projectDco);
		string GetProjectConfigBasePath(ProjectDco projectDco);
		string GetProjectConfigPath(ProjectDco projectDco);
        string GetProjectMaskConfigPath(ProjectDco projectDco);
        string GetProjectPath(ProjectDco projectDco);
		string GetProjectTestPath(ProjectDco projectDco);
        string GetProjectDatabasePath(ProjectDco projectDco);
        string GetProjectUserConfigPath(ProjectDco projectDco);
		string GetScriptsPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetServiceAddressBasePath(ProjectDco projectDco, LibraryDco libraryDco);
		/// <summary>
		/// Needs a model identifier, a file extension and a name beyond the project and library,
		/// unlike GetServiceAddressBasePath.
		/// </summary>
		string GetServiceAddressPath(ProjectDco projectDco, LibraryDco libraryDco, Identifier modelId, string fileExtension, string name);
		string GetStylesPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetSynchronizationLogPath(ProjectDco projectDco);
		/// <summary>
		/// Returns an icon name, not a path, built from group and element names, with isHover
		/// choosing between two variants; GetViewElementCategoryIconPath takes the same flag.
		/// </summary>
		string BuildViewElementIconName(string groupName, string elementName, bool isHover);
		string GetThemeResourceBasePath(ProjectDco project, LibraryDco libraryDco);
		/// <summary>
		/// Narrows a theme resource location by theme name and file type, the same parameters
		/// IThemeResourceDao.RetrieveThemeResources takes.
		/// </summary>
		string GetThemeResourcePath(ProjectDco project, LibraryDco library, string themeName, string fileType);
		string GetViewDisplayBuildPath(string projectBuildPath, string libraryName);
		string GetViewElementCategoryIconPath(ProjectDco projectDco, LibraryDco libraryDco, string categoryName, bool isHover);
		string GetViewElementIconBasePath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetViewPath(ProjectDco projectDco, LibraryDco libraryDco);
		string GetWebResourcesPath(ProjectDco projectDco, LibraryDco libraryDco);
	}
}
