/*
 * Supplies application-wide settings: fixed names and file extensions for model types, plus values
 * read at construction from a mapped configuration file, the process's own app settings, or
 * built-in defaults, in that order. The constructor first resolves the workspace directory and the
 * configuration file path, then Initialize fills the settable properties through GetSetting.
 * GetSetting asks GetFileSetting, which uses the lazily opened ApplicationConfiguration, and falls
 * back to ConfigurationManager.AppSettings. SaveLastLoadedProjectPath writes back into that same
 * cached configuration and reopens it first if the file changed on disk since it was last opened
 * or saved. The ModelType methods map a model type to its source extension, build output extension
 * or storage folder, and throw ArgumentOutOfRangeException for types they do not list.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;

namespace MiriRa.Configuration
{
    /// <summary>
    /// Represents behavior for a global application settings.
    /// </summary>
    [Singleton]
    public class Settings : Renravel.Common.Configuration.ISettings, INotifyPropertyChanged
    {
        #region Data Members

        /// <summary>
        /// The keys for known entities.
        /// </summary>
        private static readonly string DefaultAppId
            = "39a0771f-2999-489d-a3d0-993b536f9bb7";

        /// <summary>
        /// Static caches for the lookup identifiers, shared by every instance and filled from
        /// SystemIdentifiers on first read of the matching property; afterwards the cached value is
        /// returned without asking SystemIdentifiers again.
        /// </summary>
        private static Identifier userLookupId = null;
        private static Identifier yesNoQuestionLookupId = null;

        /// <summary>
        /// File system service injected through the constructor; ApplicationConfiguration uses it
        /// to check that the configuration file exists before opening it.
        /// </summary>
        private readonly IFileSystemAccessService fileManager;
        /// <summary>
        /// Resolved path of the mapped configuration file, fixed once the constructor assigns it;
        /// an empty value keeps ApplicationConfiguration null, so only
        /// ConfigurationManager.AppSettings and the defaults are used.
        /// </summary>
        private readonly string settingsFilePath;
        /// <summary>
        /// Backing list for AvailableViewDisplaySizes; it stays unset until the property is first
        /// read.
        /// </summary>
        private IList<string> displaySizes;
        /// <summary>
        /// DateTime.Now ticks from when the configuration file was last opened or saved here;
        /// SaveLastLoadedProjectPath compares the file's last write time against it to notice
        /// outside edits.
        /// </summary>
        private long configLastAccessed = 0L;
        /// <summary>
        /// Cached mapped configuration; setting it back to null makes the ApplicationConfiguration
        /// getter reopen the file on its next use.
        /// </summary>
        private System.Configuration.Configuration applicationConfiguration = null;
        /// <summary>
        /// Cache for UserSettings, filled from UserSettings.Current on first access and reused
        /// afterwards.
        /// </summary>
        private IUserSettings userSettings;

        #endregion

        #region Events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current instance of the settings.
        /// </summary>
        public static ISettings Current => ServiceFactory.Current.GetSingleton<ISettings>();

        /// <inheritdoc />
        public string DefaultKey => DefaultAppId;

        /// <inheritdoc />
        public Identifier YesNoQuestionIdentifier => yesNoQuestionLookupId ?? (yesNoQuestionLookupId = SystemIdentifiers.YesNoQuestionId);

        /// <inheritdoc />
        public Identifier UserIdentifier => userLookupId ?? (userLookupId = SystemIdentifiers.UserId);

        /// <inheritdoc />
        public string EntityModelFileExtension => "emx";

        /// <inheritdoc />
        public IEnumerable<string> AvailableViewDisplaySizes
        {
            get
            {
                // Fills the list only when it is unset or empty, so every later read returns the
                // same list instance with these four size names.
                if (displaySizes.IsNullOrEmpty())
                {
                    displaySizes = new List<string>
                        {
                            "FullScreen",
                            "Large",
                            "Medium",
                            "Small"
                        };
                }

                return displaySizes;
            }
        }

        /// <inheritdoc />
        public string CoreSystemDllName => "VelroLor.System.dll";

        /// <inheritdoc />
        public string CoreDllDirectoryName => "CoreDlls";

        /// <inheritdoc />
        public string CoreLibraryName => "VelroLor.Core";

        /// <inheritdoc />
        public string CoreWebDllDirectoryName => "CoreWebDlls";

        /// <inheritdoc />
        public string DebuggingInstrumentationDllName => "Renravel.DebuggingServer.dll";

        /// <inheritdoc />
        public string RenravelLicenseName => "Renravel.license";

        public string DebuggingInstrumentationDllLicenseName => "Renravel.DebuggingServer.dll.license";

        /// <inheritdoc />
        public string DeploymentArtifactRootDirectoryName => "DeployTargets";

        /// <inheritdoc />
        public string AzureCreateAppServiceScriptName => "Create-AzureAppService.ps1";

        /// <inheritdoc />
        public string AzureDeploymentArtifactDirectoryName => "Azure";

        /// <inheritdoc />
        public string AzureGetSubscriptionsScriptName => "Get-AzSubscriptions.ps1";

        /// <inheritdoc />
        public string ChangeHistoryFileExtension => "chx";

        /// <inheritdoc />
        public string ProjectLicenseFileExtension => "lic";

        /// <inheritdoc />
        public string ProjectLicenseFileName => string.Format("aldenor.{0}", ProjectLicenseFileExtension);

        /// <inheritdoc />
        public string AuthorizationLibraryName => "VelroLor.Authorization";

        /// <inheritdoc />
        public string BatchProcessingLibraryName => "VelroLor.Batch";

        /// <inheritdoc />
        public string DeletedModelFileExtension => "deleted";

        /// <inheritdoc />
        public string CommonThemeName => "common";

        /// <inheritdoc />
        public string ViewContentFileExtension => "html";

        /// <inheritdoc />
        public string LastModifiedProject { get; set; }

        /// <inheritdoc />
        public string LicenseServerBaseAddress { get; private set; }

        /// <inheritdoc />
        public string GoatSodaSearchUrl { get; private set; }

        /// <inheritdoc />
        public string GoogleTranslateApiKey { get; private set; }

        /// <inheritdoc />
        public bool ArchiveExceptions { get; set; }

        /// <inheritdoc />
        public IEnumerable<LocationSettings> ProjectLocations { get; private set; }

        /// <inheritdoc />
        public IUserSettings UserSettings => userSettings ?? (userSettings = MiriRa.Configuration.UserSettings.Current);

        /// <inheritdoc />
        public string PreviewScriptName => "RenravelPreview";

        /// <inheritdoc />
        public string ProcessModelFileExtension => "pmx";

        /// <inheritdoc />
        public string GrpcServiceReferenceModelFileExtension => "gsrx";

        /// <inheritdoc />
        public string SoapServiceReferenceModelFileExtension => "ssrx";

        /// <inheritdoc />
        public string RestServiceReferenceModelFileExtension => "rsrx";

        /// <inheritdoc />
        public string RestServiceProcessModelFileExtension => "rsp";

        /// <inheritdoc />
        public string SoapServiceProcessModelFileExtension => "smx";

        /// <inheritdoc />
        public string GrpcServiceProcessModelFileExtension => "gmx";

        /// <inheritdoc />
        public string ViewDisplayOutputFileExtension => "dil";

        /// <inheritdoc />
        public string ViewElementFileExtension => "vex";

        /// <inheritdoc />
        public string ViewModelFileExtension => "vmx";

        /// <inheritdoc />
        public string ViewElementPackModelFileExtension => "epx";

        /// <inheritdoc />
        public string TfsWorkspaceName { get; private set; }

        /// <inheritdoc />
        public string MvcVersion { get; private set; }

        /// <inheritdoc />
        public string NuGetResourcesDirectoryName => "NuGetResources";

        /// <inheritdoc />
        public string BuildPath { get; private set; }

        /// <inheritdoc />
        public string ExceptionLogPath { get; private set; }

        /// <inheritdoc />
        public OperatingMode OperatingMode { get; set; }

        /// <inheritdoc />
        public LocationSettings LibraryRepositoryLocation { get; set; }

        /// <inheritdoc />
        public string LocaleProviderEntityName { get; private set; }

        /// <inheritdoc />
        public string LocaleProviderEntityPropertyName { get; private set; }

        /// <inheritdoc />
        public string SpinnerProviderEntityName { get; private set; }

        /// <inheritdoc />
        public string SpinnerProviderEntityPropertyName { get; private set; }

        /// <inheritdoc />
        public string ThemeProviderEntityName { get; private set; }

        /// <inheritdoc />
        public string ThemeProviderEntityPropertyName { get; private set; }

        /// <inheritdoc />
        public string LocaleFileExtension => "lex";

        /// <inheritdoc />
        public string LocaleOutputFileExtension => "lil";

        /// <inheritdoc />
        public string ExternalProcessOutputFileExtension => "epil";

        /// <inheritdoc />
        public string ExternalReferenceBinaryOutputDirectoryName => "External";

        /// <inheritdoc />
        public string LocaleOutputFileName { get; private set; }

        /// <inheritdoc />
        public string MinifiedResourceSuffix { get; private set; }

        /// <inheritdoc />
        public string ThemeResourceBasePath { get; private set; }

        /// <inheritdoc />
        public string DefaultViewContentBasePath { get; private set; }

        /// <inheritdoc />
        public string DefaultViewLocale { get; private set; }

        /// <inheritdoc />
        public string DefaultPrintTheme { get; private set; }

        /// <inheritdoc />
        public string DefaultViewSize { get; private set; }

        /// <inheritdoc />
        public string DefaultViewTheme { get; private set; }

        /// <inheritdoc />
        public string DefaultViewSpinner { get; private set; }

        /// <inheritdoc />
        public string DefaultModalSize { get; private set; }

        /// <inheritdoc />
        public string DefaultCurrencyCode => "USD";

        /// <inheritdoc />
        public string DefaultCurrencyDecimalCount => "2";

        /// <inheritdoc />
        public string DefaultCurrencySymbol => "$";

        /// <inheritdoc />
        public string DefaultMaxJsonLength => "2097152";

        /// <inheritdoc />
        public string DefaultSessionTimeout => "20";

        /// <inheritdoc />
        public DateTime DefaultSystemDate => DateTime.Today;

        /// <inheritdoc />
        public bool PerformanceOverlayEnabled { get; private set; }

        /// <inheritdoc />
        public string WebLogFolder { get; private set; }

        /// <inheritdoc />
        public string DataTransferFileExtension => "dtx";

        /// <inheritdoc />
        public string QueryServiceFileExtension => "qmx";

        /// <inheritdoc />
        public string ExternalReferenceMetadataExtension => "rmx";

        /// <inheritdoc />
        public string ExternalProcessModelFileExtension => "rpx";

        /// <inheritdoc />
        public string RenravelProductName => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;

        /// <inheritdoc />
        public string RenravelVersion => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

        /// <inheritdoc />
        public string ViewElementCompatibilityFileExtension => "vcx";

        /// <summary>
        /// Gets the configuration for the global application configuration file.
        /// </summary>
        /// <remarks>
        /// Get the application configuration lazily to conserve resources.
        /// </remarks>
        private System.Configuration.Configuration ApplicationConfiguration
        {
            get
            {
                // All three conditions must hold before the file is opened; while the file is
                // missing, each access repeats the existence check and returns null, so the file
                // is picked up once it appears.
                if (applicationConfiguration == null && settingsFilePath.IsNotEmpty() && fileManager.FileExists(settingsFilePath))
                {
                    var settingsFileMap = new ExeConfigurationFileMap { ExeConfigFilename = settingsFilePath };
                    // ConfigurationUserLevel.None opens the mapped file as a machine-level exe
                    // configuration, so it is the file that Save later writes to.
                    applicationConfiguration = ConfigurationManager.OpenMappedExeConfiguration(settingsFileMap, ConfigurationUserLevel.None);
                    // Records when the file was opened; SaveLastLoadedProjectPath treats a later
                    // write time on the file as an outside change.
                    configLastAccessed = DateTime.Now.Ticks;
                }

                return applicationConfiguration;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Settings" /> class.
        /// </summary>
        /// <param name="fileSystemAccess">FileSystemAccess service to use during initialization.</param>
        public Settings(IFileSystemAccessService fileSystemAccess)
        {
            // Must be assigned before the first GetSetting call, because that call reaches
            // ApplicationConfiguration, which uses fileManager.
            fileManager = fileSystemAccess;

            // settingsFilePath is not yet assigned here, so this lookup cannot read from the file
            // it will later point to. Example: with the system directory on C:, the default
            // workspace is C:\ALDENOR\Content.
            var workspace = GetSetting("workspaceDirectory",
                    Path.Combine(Path.GetPathRoot(System.Environment.SystemDirectory), "ALDENOR", "Content")).ResolvePath();

            // Exposes the resolved workspace as a process-level environment variable, so the value
            // is visible to the rest of this process and to child processes started after this
            // point.
            Environment.SetEnvironmentVariable("VelroLorWorkspace", workspace, EnvironmentVariableTarget.Process);

            // Defaults to Config\VelroLor.config inside the workspace; for the example above that
            // is C:\ALDENOR\Content\Config\VelroLor.config.
            settingsFilePath = GetSetting("configPath",
                Path.Combine(workspace, "Config", "VelroLor.config")).ResolvePath();

            var tempDir = Path.GetTempPath();
            // The exception log sits in the current user's temp folder and is not configurable
            // through GetSetting.
            ExceptionLogPath = Path.Combine(tempDir, "VelroLorException.log");
            // Runs last, because every setting it reads depends on settingsFilePath and
            // fileManager being set.
            Initialize();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public string GetProcessBuildOutputFileExtension(ModelType ownerModelType)
        {
            try
            {
                // Only the three view-related owner types get the view-specific process output
                // extension; every other owner type uses the plain process output extension.
                switch (ownerModelType)
                {
                    case ModelType.ViewElement:
                    case ModelType.View:
                    case ModelType.ViewElementPack:
                        {
                            return "vpil";
                        }
                    default:
                        {
                            // Delegates to GetBuildOutputFileExtension with ModelType.Process, so
                            // this branch returns "pil" whatever owner type was passed.
                            return GetBuildOutputFileExtension(ModelType.Process);
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the process build output file extension for [{0}]", ownerModelType);
                throw;
            }
        }

        /// <inheritdoc />
        public string GetBuildOutputFileExtension(ModelType modelType)
        {
            try
            {
                // Some types share an output extension (Entity and QueryService both give "eil"),
                // and ChangeLog returns the same "chx" extension as its source file.
                switch (modelType)
                {
                    case ModelType.Process:
                        return "pil";
                    case ModelType.Entity:
                    case ModelType.QueryService:
                        return "eil";
                    case ModelType.SoapServiceProcess:
                    case ModelType.RestServiceProcess:
                    case ModelType.GrpcServiceProcess:
                        return "spil";
                    case ModelType.ViewElement:
                    case ModelType.ViewElementPack:
                        return "veil";
                    case ModelType.View:
                        return "vil";
                    case ModelType.DataTransfer:
                        return "dtil";
                    case ModelType.Locale:
                        return LocaleOutputFileExtension;
                    case ModelType.ChangeLog:
                        return ChangeHistoryFileExtension;
                    case ModelType.ExternalProcess:
                        return ExternalProcessOutputFileExtension;
                }

                // Reached for types without a case, such as SoapServiceReference,
                // ViewElementCompatibility or ExternalReference; the catch below logs it and then
                // rethrows.
                throw new ArgumentOutOfRangeException(nameof(modelType));
            }
            catch (Exception ex)
            {
                // The exception is logged with the model type and then rethrown unchanged, so
                // callers still receive the original exception.
                ExceptionLogger.LogException(ex, "getting the build output file extension for [{0}]", modelType);
                throw;
            }
        }

        /// <inheritdoc />
        public string GetFileExtensionForModel(ModelType modelType)
        {
            try
            {
                // Each case returns the matching extension property, so changing one of those
                // properties also changes what this method returns; unlisted types throw and are
                // logged before being rethrown.
                return modelType switch
                {
                    ModelType.Process => ProcessModelFileExtension,
                    ModelType.Entity => EntityModelFileExtension,
                    ModelType.SoapServiceProcess => SoapServiceProcessModelFileExtension,
                    ModelType.SoapServiceReference => SoapServiceReferenceModelFileExtension,
                    ModelType.RestServiceReference => RestServiceReferenceModelFileExtension,
                    ModelType.GrpcServiceReference => GrpcServiceReferenceModelFileExtension,
                    ModelType.RestServiceProcess => RestServiceProcessModelFileExtension,
                    ModelType.GrpcServiceProcess => GrpcServiceProcessModelFileExtension,
                    ModelType.View => ViewModelFileExtension,
                    ModelType.ViewElement => ViewElementFileExtension,
                    ModelType.ViewElementPack => ViewElementPackModelFileExtension,
                    ModelType.Locale => LocaleFileExtension,
                    ModelType.ChangeLog => ChangeHistoryFileExtension,
                    ModelType.QueryService => QueryServiceFileExtension,
                    ModelType.DataTransfer => DataTransferFileExtension,
                    ModelType.ViewElementCompatibility => ViewElementCompatibilityFileExtension,
                    ModelType.ExternalProcess => ExternalProcessModelFileExtension,
                    ModelType.ExternalReference => ExternalReferenceMetadataExtension,
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting file extension for model type [{0}]", modelType);
                throw;
            }
        }

        /// <inheritdoc />
        public string GetStorageFolderNameForModel(ModelType modelType)
        {
            try
            {
                // Folder names are relative and nested ones use backslashes. All six service
                // process and service reference types share the "Service" folder, and ViewElement
                // and ViewElementPack share "View\Element".
                return modelType switch
                {
                    ModelType.Process => "Process",
                    ModelType.Entity => "Model",
                    ModelType.DataTransfer => "DataTransfer",
                    ModelType.SoapServiceProcess
                    or ModelType.GrpcServiceProcess
                    or ModelType.RestServiceProcess
                    or ModelType.SoapServiceReference
                    or ModelType.RestServiceReference
                    or ModelType.GrpcServiceReference => "Service",
                    ModelType.View => "View",
                    ModelType.ViewElement or ModelType.ViewElementPack => @"View\Element",
                    ModelType.ViewElementCompatibility => @"View\Compatibility",
                    ModelType.Locale => @"View\Locales",
                    ModelType.ChangeLog => @"Data\ChangeTracking",
                    ModelType.QueryService => "Query",
                    ModelType.ExternalProcess => "External",
                    ModelType.ExternalReference => @"External\References",
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the folder name for the model type [{0}]", modelType);
                throw;
            }
        }

        /// <inheritdoc />
        public void ResetUserSettings()
        {
            try
            {
                // Reloads through UserSettings.Current directly, not through the cached
                // userSettings field.
                MiriRa.Configuration.UserSettings.Current.Reload();
            }
            catch (Exception ex)
            {

                ExceptionLogger.LogException(ex, "resetting user settings");
                throw;
            }
        }

        /// <inheritdoc />
        public void SaveLastLoadedProjectPath(string projectPath, string groupName, string projectName)
        {
            try
            {
                // Only the group and project names are guarded; projectPath goes straight into
                // Path.Combine.
                Guard.EmptyArgument(groupName, nameof(groupName));
                Guard.EmptyArgument(projectName, nameof(projectName));

                // Example: projectPath "D:\Work", group "Sales", project "Orders" gives
                // "D:\Work\Sales\Orders", which is compared with LastModifiedProject and stored as
                // the value.
                var versionInfoPath = Path.Combine(projectPath, groupName, projectName);

                //No reason to save this if the path hasn't change, and we are using file based configurations.
                if (versionInfoPath != LastModifiedProject && ApplicationConfiguration is not null)
                {
                    //Check to see if the config file has been modified since we last loaded it.
                    if (File.GetLastWriteTime(ApplicationConfiguration.FilePath).Ticks > configLastAccessed)
                    {
                        // Drops the cached configuration so the getter below reopens the file and
                        // the save does not overwrite the outside edit with stale contents.
                        // Example: opened at tick 100, file rewritten at tick 150, so 150 > 100
                        // and the cache is dropped.
                        applicationConfiguration = null;
                    }

                    // Reads the property again so a dropped cache is reopened; it can come back
                    // null if the file was deleted in the meantime, and then nothing is saved.
                    if (ApplicationConfiguration is not null)
                    {
                        var section = ApplicationConfiguration.AppSettings;

                        // Adds the key when it is absent and otherwise updates it in place.
                        if (section.Settings["lastModifiedProject"] == null)
                        {
                            section.Settings.Add(new KeyValueConfigurationElement("lastModifiedProject", versionInfoPath));
                        }
                        else
                        {
                            section.Settings["lastModifiedProject"].Value = versionInfoPath;
                        }

                        // Writes the modified appSettings back to the mapped configuration file.
                        ApplicationConfiguration.Save();

                        // Taken after the save, so this process's own write does not count as an
                        // outside change on the next call.
                        configLastAccessed = DateTime.Now.Ticks;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving last modified project path");
                throw;
            }
        }

        /// <summary>
        /// Configures project locations resolved from configuration.
        /// </summary>
        private void ConfigureProjectLocations()
        {
            if (ApplicationConfiguration is not null)
            {
                // The cast needs the "projectLocations" section to be declared as a
                // LocationConfigurationSection in the file; if the section is absent,
                // ProjectLocations keeps its previous value.
                var section = (LocationConfigurationSection)ApplicationConfiguration.GetSection("projectLocations");
                if (section != null)
                {
                    var configurationElement = section.LocationConfigurationElementCollection.LocationConfigurationElements;
                    // Select is deferred, so ProjectLocations is a query: each enumeration runs
                    // ToLocationSettings again on the configuration elements.
                    ProjectLocations = configurationElement.Select(element => element.ToLocationSettings());
                }
            }
        }

        /// <summary>
        /// Configures library repository location resolved from configuration.
        /// </summary>
        private void ConfigureLibraryRepositoryLocation()
        {
            if (ApplicationConfiguration is not null)
            {
                var section = (LocationConfigurationSection)ApplicationConfiguration.GetSection("libraryRepositories");
                if (section != null)
                {
                    var configurationElement = section.LocationConfigurationElementCollection.LocationConfigurationElements;
                    // Single needs exactly one configured repository element; zero or several
                    // throw, and since Initialize has no catch, the exception ends construction.
                    LibraryRepositoryLocation = configurationElement.Select(element => element.ToLocationSettings()).Single();
                }
            }
        }

        /// <summary>
        /// Perform last steps for initialization.
        /// </summary>
        private void Initialize()
        {
            // The default workspace name includes the machine name, so machines without this
            // setting each get their own name.
            TfsWorkspaceName = GetSetting("tfsWorkspaceName", $"RenravelManagedWorkspace_{Environment.MachineName}");

            // Example: with the system directory on C:, the build path defaults to "C:\Temp\ALDENOR".
            var tempDir = Path.Combine(Path.GetPathRoot(System.Environment.SystemDirectory), "Temp", "ALDENOR");

            // The configured buildPath wins; otherwise the default temp folder from the example
            // above is used.
            BuildPath = GetSetting("buildPath", tempDir);

            // A null default means LastModifiedProject stays unset when no value is configured.
            var lastModifiedProject = GetSetting("lastModifiedProject", null);
            if (lastModifiedProject.IsNotEmpty())
            {
                // The stored value is a project folder; the property holds the path to that
                // project's Config\Project.config inside it.
                LastModifiedProject = Path.Combine(lastModifiedProject, "Config", "Project.config");
            }

            const string TrueAsString = "True";
            const string FalseAsString = "False";

            // Boolean settings are stored as text and parsed only when they read exactly "True" or
            // "False".
            var archiveExceptions = GetSetting("archiveExceptions", FalseAsString);

            // Any other text leaves ArchiveExceptions unchanged; for example "true" in lowercase
            // or "1" keeps it false.
            if (archiveExceptions == TrueAsString || archiveExceptions == FalseAsString)
            {
                ArchiveExceptions = Convert.ToBoolean(archiveExceptions);
            }

            ThemeResourceBasePath = GetSetting("themeResourceBasePath", Path.Combine("View", "Styles", "skins"));
            LocaleOutputFileName = GetSetting("localeOutputFileName", "locale");
            LocaleProviderEntityName = GetSetting("localeProviderEntityName", "Language");
            LocaleProviderEntityPropertyName = GetSetting("localeProviderEntityPropertyName", "Code");
            ThemeProviderEntityName = GetSetting("themeProviderEntityName", "Theme");
            ThemeProviderEntityPropertyName = GetSetting("themeProviderEntityPropertyName", "Description");
            SpinnerProviderEntityName = GetSetting("spinnerProviderEntityName", "Spinner");
            SpinnerProviderEntityPropertyName = GetSetting("spinnerProviderEntityPropertyName", "Description");
            MinifiedResourceSuffix = GetSetting("minifiedResourceSuffix", ".min");
            DefaultViewContentBasePath = GetSetting("defaultViewContentBasePath", "/Content/");
            DefaultViewLocale = GetSetting("defaultViewLocale", "en-US");
            DefaultPrintTheme = GetSetting("defaultPrintTheme", "franklin");
            DefaultViewTheme = GetSetting("defaultViewTheme", "washington");
            DefaultViewSpinner = GetSetting("defaultViewSpinner", "FadingCircle");
            DefaultViewSize = GetSetting("defaultViewSize", "FullScreen");
            DefaultModalSize = GetSetting("defaultModalSize", "Auto");

            // The default text here is "True", so the overlay is on when nothing is configured.
            var performanceOverlayEnabled = GetSetting("performanceOverlayEnabled", TrueAsString);

            // A value that is neither exact spelling skips the assignment, so the property keeps
            // its initial false even though the default text is "True"; for example "yes" turns
            // the overlay off.
            if (performanceOverlayEnabled == TrueAsString || performanceOverlayEnabled == FalseAsString)
            {
                PerformanceOverlayEnabled = Convert.ToBoolean(performanceOverlayEnabled);
            }

            MvcVersion = GetSetting("mvcVersion", "5.2.7.0");
            WebLogFolder = GetSetting("webLogFolder", "logs");
            LicenseServerBaseAddress = GetSetting("licenseServerBaseAddress", "http://licensing.example/");
            GoatSodaSearchUrl = GetSetting("goatSodaSearchUrl", "https://questions.example/Content/Question/Search.html?SearchPhrase=");
            // With an empty default, the key stays empty unless it is configured.
            GoogleTranslateApiKey = GetSetting("googleTranslateApiKey", string.Empty);
            // Both location readers run last and read sections from the mapped file, not from
            // ConfigurationManager.AppSettings.
            ConfigureProjectLocations();
            ConfigureLibraryRepositoryLocation();

        }

        /// <summary>
        /// Gets the specified settings.
        /// </summary>
        /// <param name="key">Identifier for the setting.</param>
        /// <param name="defaultValue">The value to use if the setting does not exist.</param>
        /// <returns>The value for the setting.</returns>
        private string GetSetting(string key, string defaultValue)
        {
            // The null-coalescing operator only falls back on null: if the file has the key with
            // an empty value, that empty value is kept and ConfigurationManager.AppSettings is not
            // consulted.
            var value = GetFileSetting(key) ?? ConfigurationManager.AppSettings[key];

            // An empty result, whether from the file, the process configuration or a missing key,
            // is replaced by the default; for example an empty "buildPath" in the file gives the
            // default temp folder.
            return value.IsNotEmpty() ? value : defaultValue;
        }

        /// <summary>
        /// Gets the specified settings.
        /// </summary>
        /// <param name="key">Identifier for the setting.</param>
        /// <returns>The value for the setting.</returns>
        private string GetFileSetting(string key)
        {
            // A missing file or a missing key both return null, which lets GetSetting go on to the
            // process's own app settings.
            if (ApplicationConfiguration is not null && ApplicationConfiguration.AppSettings.Settings[key] != null)
            {
                return ApplicationConfiguration.AppSettings.Settings[key].Value;
            }

            return null;
        }
        #endregion

    }
}
