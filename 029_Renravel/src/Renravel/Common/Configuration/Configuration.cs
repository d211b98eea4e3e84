namespace Renravel.Common.Configuration
{

    [System.Flags]
    public enum AppSettingMethodType
    {
        /// <summary>
        /// Description supplies the display text for each value.
        /// </summary>
        [System.ComponentModel.Description("Text")]
        Text = 1,
        [System.ComponentModel.Description("Integer")]
        Integer = 2,
        [System.ComponentModel.Description("Decimal")]
        Decimal = 3,
        [System.ComponentModel.Description("Date")]
        Date = 4

    }

    /// <summary>
    /// Separates models from resource definitions, matching ModelType and ModelResourceType.
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// The model component
        /// </summary>
        Model,

        /// <summary>
        /// The resource definition component
        /// </summary>
        Resource,
        BusinessModel,
        CategoryIcon,
        ComplexType,
        Content,
        Data,
        ElementPack,
        ExternalProcess,
        File,
        Generic,
        InterfaceDefinition,
        LogicalComponent,
        MessageDataTransferModel,
        None,
        Process,
        Service,
        Theme,
        Undefined,
        View,
        ViewDefinition,
    }

    public enum DatabaseAuthenticationType
    {
        [Renravel.Common.Attribute.FriendlyName("Windows Authentication")]
        Windows,

        [Renravel.Common.Attribute.FriendlyName("SQL Server Authentication")]
        SqlServer,
    }

    /// <summary>
    /// The "On-premise" display name belongs to the Remote member, so displayed text and member
    /// name differ here.
    /// </summary>
    public enum DeploymentType
    {
        [Renravel.Common.Attribute.FriendlyName("Local")]
        Local,

        [Renravel.Common.Attribute.FriendlyName("Amazon AWS")]
        AmazonAws,

        [Renravel.Common.Attribute.FriendlyName("IBM Bluemix")]
        IbmBlueMix,

        [Renravel.Common.Attribute.FriendlyName("On-premise")]
        Remote,

        [Renravel.Common.Attribute.FriendlyName("Microsoft Azure")]
        MicrosoftAzure,
        PreProduction,
        Production,
        Test,
    }

    public enum DiagnosticMode
    {
        None,

        Trace,

        Debug
    }

    public interface IMaskProvider
    {
        System.Collections.Generic.IEnumerable<MaskTemplate> MaskTemplates { get; }

        System.Collections.Generic.IEnumerable<string> MaskCategories { get; }
    }


    /// <summary>
    /// Property changes are raised through INotifyPropertyChanged, so bound views can observe the
    /// setters on ArchiveExceptions, LastModifiedProject and OperatingMode.
    /// </summary>
    public interface ISettings : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether [archive exceptions].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [archive exceptions]; otherwise, <c>false</c>.
        /// </value>
        bool ArchiveExceptions { get; set; }

        /// <summary>
        /// Gets the name of the authorization library.
        /// </summary>
        string AuthorizationLibraryName { get; }

        /// <summary>
        /// Gets the available view display sizes.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> AvailableViewDisplaySizes { get; }

        string AzureCreateAppServiceScriptName { get; }

        string AzureDeploymentArtifactDirectoryName { get; }

        string AzureGetSubscriptionsScriptName { get; }

        /// <summary>
        /// Gets the name of the batch processing library.
        /// </summary>
        string BatchProcessingLibraryName { get; }

        /// <summary>
        /// Gets the build path.
        /// </summary>
        string BuildPath { get; }

        string ChangeHistoryFileExtension { get; }

        string CommonThemeName { get; }

        string CoreDllDirectoryName { get; }

        string CoreLibraryName { get; }

        string CoreSystemDllName { get; }

        string CoreWebDllDirectoryName { get; }

        string DataTransferFileExtension { get; }

        string DebuggingInstrumentationDllLicenseName { get; }

        string DebuggingInstrumentationDllName { get; }

        string DefaultCurrencyCode { get; }

        /// <summary>
        /// These defaults are exposed as strings even where the content looks numeric, so callers
        /// parse them themselves.
        /// </summary>
        string DefaultCurrencyDecimalCount { get; }

        string DefaultCurrencySymbol { get; }

        string DefaultKey { get; }

        string DefaultMaxJsonLength { get; }

        string DefaultModalSize { get; }

        string DefaultPrintTheme { get; }

        string DefaultSessionTimeout { get; }

        /// <summary>
        /// Unlike the other defaults, this one is typed as a DateTime rather than a string.
        /// </summary>
        System.DateTime DefaultSystemDate { get; }

        bool PerformanceOverlayEnabled { get; }
        string DefaultViewContentBasePath { get; }

        string DefaultViewLocale { get; }

        string DefaultViewSize { get; }

        string DefaultViewSpinner { get; }

        string DefaultViewTheme { get; }

        string DeletedModelFileExtension { get; }

        string DeploymentArtifactRootDirectoryName { get; }

        string EntityModelFileExtension { get; }

        string ExceptionLogPath { get; }

        string ExternalProcessModelFileExtension { get; }

        string ExternalReferenceBinaryOutputDirectoryName { get; }

        string ExternalReferenceMetadataExtension { get; }

        string ExternalProcessOutputFileExtension { get; }

        string RenravelLicenseName { get; }

        string RenravelProductName { get; }

        string RenravelVersion { get; }

        string LastModifiedProject { get; set; }

        LocationSettings LibraryRepositoryLocation { get; }

        string LicenseServerBaseAddress { get; }

        string GoatSodaSearchUrl { get; }

        string GoogleTranslateApiKey { get; }

        string LocaleFileExtension { get; }

        string LocaleOutputFileExtension { get; }

        string LocaleOutputFileName { get; }

        string LocaleProviderEntityName { get; }

        string LocaleProviderEntityPropertyName { get; }

        string MinifiedResourceSuffix { get; }

        string MvcVersion { get; }

        string NuGetResourcesDirectoryName { get; }

        OperatingMode OperatingMode { get; set; }

        string PreviewScriptName { get; }

        string ProcessModelFileExtension { get; }

        string ProjectLicenseFileExtension { get; }

        string ProjectLicenseFileName { get; }

        /// <summary>
        /// LocationSettings is used both for the single library repository location and for this
        /// list of project locations.
        /// </summary>
        System.Collections.Generic.IEnumerable<LocationSettings> ProjectLocations { get; }

        string QueryServiceFileExtension { get; }

        string RestServiceProcessModelFileExtension { get; }

        string RestServiceReferenceModelFileExtension { get; }

        string SoapServiceReferenceModelFileExtension { get; }
        string SoapServiceProcessModelFileExtension { get; }
        string GrpcServiceReferenceModelFileExtension { get; }
        string GrpcServiceProcessModelFileExtension { get; }
        string SpinnerProviderEntityName { get; }

        string SpinnerProviderEntityPropertyName { get; }

        string TfsWorkspaceName { get; }

        string ThemeProviderEntityName { get; }

        string ThemeProviderEntityPropertyName { get; }

        string ThemeResourceBasePath { get; }

        Renravel.Common.Identifiers.Identifier UserIdentifier { get; }

        /// <summary>
        /// Gets the user settings.
        /// </summary>
        IUserSettings UserSettings { get; }

        string ViewContentFileExtension { get; }

        string ViewDisplayOutputFileExtension { get; }

        string ViewElementCompatibilityFileExtension { get; }

        /// <summary>
        /// Gets the view element file extension.
        /// </summary>
        string ViewElementFileExtension { get; }

        string ViewElementPackModelFileExtension { get; }

        string ViewModelFileExtension { get; }

        string WebLogFolder { get; }

        Renravel.Common.Identifiers.Identifier YesNoQuestionIdentifier { get; }

        /// <summary>
        /// Gets the build output file extension.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <returns></returns>
        string GetBuildOutputFileExtension(ModelType modelType);

        /// <summary>
        /// Gets the name of the file extension for model.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <returns></returns>
        string GetFileExtensionForModel(ModelType modelType);

        /// <summary>
        /// Takes the owning model type, unlike GetBuildOutputFileExtension, which takes the model's
        /// own type.
        /// </summary>
        string GetProcessBuildOutputFileExtension(ModelType ownerModelType);

        string GetStorageFolderNameForModel(ModelType modelType);

        void ResetUserSettings();

        /// <summary>
        /// Saves the last loaded project path.
        /// </summary>
        /// <param name="projectPath">The project path.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="projectName">Name of the project.</param>
        void SaveLastLoadedProjectPath(string projectPath, string groupName, string projectName);
    }


    /// <summary>
    /// Most values are read through getters and changed through separate Set methods, so many
    /// properties here have no setter.
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// Gets the current build mode.
        /// </summary>
        ProjectBuildMode BuildMode { get; }

        /// <summary>
        /// Gets a value indicating whether to copy the previous build.
        /// </summary>
        bool CopyPreviousBuild { get; }

        bool IsLoaded { get; }

        string DebuggingHost { get; }

        int DebuggingPort { get; }

        bool IsDebuggerEnabled { get; set; }

        /// <summary>
        /// Gets the last build mode.
        /// </summary>
        ProjectBuildMode LastBuildMode { get; }

        Renravel.Common.Identifiers.Identifier LastGeneratedDatabaseEnvironmentId { get; }
        bool LastProjectBuildDatabaseEnabled { get; }

        string LastProjectBuildFolder { get; }

        string LastProjectBuildRenravelVersion { get; }

        /// <summary>
        /// Gets the last project build timestamp.
        /// </summary>
        /// <value>
        /// The last project build timestamp.
        /// </value>
        long LastProjectBuildTimestamp { get; }

        string TracingLogFilePath { get; }

        /// <summary>
        /// Adds the warning to the list of warnings to ignore at project build.
        /// </summary>
        /// <param name="warningIdentifier">Warning identifier.</param>
        void AddIgnoredWarning(string warningIdentifier);

        /// <summary>
        /// Begins a batch update, to be paired with EndBatchUpdate.
        /// </summary>
        void BeginBatchUpdate();

        void DisableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Renravel.Common.Identifiers.Identifier processId);

        void DisableDiagnosticsForProcesses(DiagnosticMode diagnosticMode);

        void EnableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Renravel.Common.Identifiers.Identifier processId);

        void EndBatchUpdate();

        /// <summary>
        /// Gets the build completed status.
        /// </summary>
        /// <returns></returns>
        string GetBuildCompletedStatus();

        /// <summary>
        /// Gets all warnings which will be ignored at project build.
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.IEnumerable<string> GetIgnoredWarningIdentifiers();

        /// <summary>
        /// One overload takes a list of library ids. The params overloads accept any number of
        /// model types, including none.
        /// </summary>
        long GetLatestModelUpdateTimestamp(ModelType modelType, System.Collections.Generic.IList<Renravel.Common.Identifiers.Identifier> libraryIds);

        long GetLatestModelUpdateTimestamp(params ModelType[] modelTypes);

        /// <summary>
        /// A single library id combined with params model types.
        /// </summary>
        long GetLatestModelUpdateTimestamp(Renravel.Common.Identifiers.Identifier libraryId, params ModelType[] modelTypes);
        /// <summary>
        /// Returns the last model update time stamp.
        /// </summary>
        long GetModelLastUpdateTimestamp(ModelType modelType, Renravel.Common.Identifiers.Identifier libraryId);

        long GetModelLastUpdateTimestamp(ModelType modelType);

        /// <summary>
        /// Gets a value indicating whether [build completed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [build completed]; otherwise, <c>false</c>.
        /// </value>
        bool GetPreviewBuildCompletedStatus();

        /// <summary>
        /// Retrieves the preview generation timestamp.
        /// </summary>
        /// <returns>The preview generation timestamp</returns>
        long GetPreviewBuildTimestamp();

        long GetPreviewCoreBuildTimestamp();

        System.Collections.Generic.IEnumerable<Renravel.Common.Identifiers.Identifier> GetProcessIdsWithDiagnosticsEnabled(DiagnosticMode diagnosticMode);

        bool IsDiagnosticModeEnabledForProcess(DiagnosticMode diagnosticMode, Renravel.Common.Identifiers.Identifier processId);

        /// <summary>
        /// Gets a value indicating whether to hide project warnings
        /// </summary>
        /// <returns>If true warnings will not be displayed in the project output messages window</returns>
        bool IsIgnoredWarningsHidden();
        void PrepareTraceLogFile();

        void Reload();

        /// <summary>
        /// Removes all warnings from being ignored at project build.
        /// </summary>
        void RemoveAllIgnoredWarnings();
        /// <summary>
        /// Removes the warning from the list of warnings to ignore at project build.
        /// </summary>
        /// <param name="warningIdentifier">Warning identifier.</param>
        void RemoveIgnoredWarning(string warningIdentifier);

        /// <summary>
        /// Gets the auto refresh view preview.
        /// </summary>
        /// <returns>True or false</returns>
        bool GetAutoRefreshViewPreview();

        /// <summary>
        /// Gets the latest performance overlay enabled setting.
        /// </summary>
        /// <returns>True or false</returns>
        bool GetPerformanceOverlayEnabled();

        Renravel.Common.Identifiers.Identifier RetrieveDefaultDeploymentEnvironmentIdentifier();

        System.Collections.Generic.IEnumerable<DeploymentEnvironment> RetrieveDeploymentEnvironments();

        /// <summary>
        /// Sets the auto refresh view preview.
        /// </summary>
        /// <param name="autoRefreshViewPreview">if set to <c>true</c> [auto refresh view preview].</param>
        void SetAutoRefreshViewPreviewSetting(bool autoRefreshViewPreview);

        /// <summary>
        /// Sets the performance overlay preview.
        /// </summary>
        /// <param name="performanceOverlayEnabled">if set to <c>true</c> [performance overlay preview].</param>
        void SetPerformanceOverlayEnabledSetting(bool performanceOverlayEnabled);

        void SetBuildCompletedStatus(bool isComplete);

        void SetBuildMode(ProjectBuildMode value);

        void SetCopyPreviousBuild(bool value);

        void SetDefaultDeploymentEnvironment(DeploymentEnvironment defaultDeploymentEnvironment);

        void SetIgnoredWarningsHidden(bool hide);

        void SetLastBuildFolder(string lastBuildFolderName);

        void SetLastBuildMode(ProjectBuildMode value);

        void SetLastGeneratedDatabaseEnvironmentId(Renravel.Common.Identifiers.Identifier environmentId);

        void SetLastProjectBuildDatabaseEnabled(bool lastProjectBuildDatabaseEnabled);

        void SetLastProjectBuildRenravelVersion(string lastBuildRenravelVersion);

        void SetLastProjectBuildTimestamp(long lastBuildTimestamp);

        /// <summary>
        /// Sets the last update timestamp.
        /// </summary>
        /// <param name="lastUpdateTimestamp">The last update timestamp.</param>
        void SetModelLastUpdateTimestamp(ModelType modelType, long lastUpdateTimestamp, Renravel.Common.Identifiers.Identifier libraryId);

        void SetPreviewBuildCompletedStatus(bool isComplete);

        /// <summary>
        /// Takes no timestamp argument, unlike SetLastProjectBuildTimestamp.
        /// </summary>
        void SetPreviewBuildTimestamp();

        void SetPreviewCoreBuildTimestamp();

        void UpdateDeploymentEnvironments(System.Collections.Generic.IEnumerable<DeploymentEnvironment> deploymentEnvironments);
    }

    public enum LocationAvailability
    {
        Online,
        Offline,
        Local,
        FetchInProgress,
        OfflineAndOnline,
        SotreOk,
        Unchecked,
        Upgradeable,
        VersionControlMissing,
    }

    public enum LocationType
    {
        TeamFoundationServer,
        LocalFileSystem,
        Memory,
        Offline,
        SandboxFolder,
    }

    public enum OperatingMode
    {
        Normal,
        Developer
    }

    public enum ProjectBuildMode
    {
        Release,
        Debug,
        Incremental,
    }

    public static class UIConstantsHelper
    {
        public static class Dialogs
        {
            public static class Animations
            {
                /// <summary>
                /// IN_LENGTH and OUT_LENGTH are equal, so dialogs take the same time to appear and
                /// to disappear.
                /// </summary>
                public const int IN_LENGTH = 300;
                public const int OUT_LENGTH = 300;
                /// <summary>
                /// Blur runs up to MAX_BLUR, and clarity starts from MIN_CLARITY at 0.
                /// </summary>
                public const int MAX_BLUR = 10;
                public const int MIN_CLARITY = 0;
            }
        }
    }
}
