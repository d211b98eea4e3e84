using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using MiriRa.Project;

namespace MiriRa.Configuration
{
    /// <summary>
    /// Public wrapper class which provides type-safety when serializing/deserializing config values.
    /// Use this class to retrieve config values required by the UI.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        #region Fields

        /// <summary>
        /// Created on first access of Current and kept for the life of the process. All state,
        /// including the batch flag, is shared by every caller.
        /// </summary>
        private static UserSettings currentInstance;
        private readonly DiagnosticsSettings m_DiagnosticsSettings;
        private readonly object m_UserConfigFileLocker = new object();
        private bool m_IsBatchUpdate;
        private IDeploymentEnvironmentDao m_DeploymentEnvironmentDao;
        private XDocument m_Document;
        private bool m_IsLoaded;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="UserSettings"/> class from being created.
        /// </summary>
        private UserSettings()
        {
            // Diagnostics read and write inside the Build element through these callbacks. Their
            // saves go through Save, so the batch flag applies to them too.
            m_DiagnosticsSettings = new DiagnosticsSettings(GetElementToSaveDiagnosticsTo, SaveDocumentFromOnDiagnosticSettingsChanged);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the current singleton instance of this class.
        /// </summary>
        /// <value>The current singleton instance of this class.</value>
        public static IUserSettings Current => currentInstance ?? (currentInstance = new UserSettings());

        /// <summary>
        /// Gets a value indicating whether previous Build folder should be copied.
        /// </summary>
        public bool CopyPreviousBuild => bool.TryParse(BuildElement.OptionalAttribute("CopyPreviousBuild"), out var value) ? value : true;

        /// <summary>
        /// Gets a value indicating whether the config file has been loaded.
        /// </summary>
        /// <value><c>true</c> if the config file has been loaded; else, <c>false</c>.</value>
        public bool IsLoaded
        {
            get => m_IsLoaded;
            private set => m_IsLoaded = value;
        }

        /// <summary>
        /// Gets a value indicating the mode in which the Build process to be used when building applicable artifacts.
        /// </summary>
        public ProjectBuildMode BuildMode => Enum.TryParse(BuildElement.OptionalAttribute("BuildMode"), out ProjectBuildMode result) ? result : ProjectBuildMode.Incremental;

        /// <summary>
        /// Gets the configured debugging port.
        /// </summary>
        /// <value>The configured debugging port.</value>
        public int DebuggingPort => m_DiagnosticsSettings.DebuggingPort;

        /// <summary>
        /// Gets the configured debugging host.
        /// </summary>
        /// <value>The configured debugging host.</value>
        public string DebuggingHost => m_DiagnosticsSettings.DebuggingHost;

        /// <summary>
        /// Gets or sets a value indicating whether the debugger is currently enabled.
        /// </summary>
        /// <value><c>true</c> if the debugger is currently enabled; else, <c>false</c>.</value>
        public bool IsDebuggerEnabled
        {
            get => m_DiagnosticsSettings.DebuggingEnabled;

            set => m_DiagnosticsSettings.DebuggingEnabled = value;
        }

        /// <summary>
        /// Gets a value indicating the last mode in which the process was last built.
        /// </summary>
        public ProjectBuildMode LastBuildMode => Enum.TryParse(BuildElement.OptionalAttribute("LastBuildMode"), out ProjectBuildMode result) ? result : ProjectBuildMode.Incremental;

        /// <summary>
        /// The configured path for storing trace logs.
        /// </summary>
        public string TracingLogFilePath => m_DiagnosticsSettings.TracingLogFilePath;

        /// <summary>
        /// Gets a last build folder name.
        /// </summary>
        public string LastProjectBuildFolder => BuildElement.OptionalAttribute("LastBuildFolder");

        /// <summary>
        /// Gets a last update of process.
        /// </summary>
        public long LastProjectBuildTimestamp
        {
            get
            {
                string lastBuildTimestamp = BuildElement.OptionalAttribute("LastUpdate");

                // A missing or empty attribute yields DateTime.MinValue.Ticks, which is 0. Text
                // that is not a whole number makes long.Parse throw.
                return lastBuildTimestamp.IsNotEmpty() ? long.Parse(lastBuildTimestamp) : DateTime.MinValue.Ticks;
            }
        }

        /// <summary>
        /// Gets a last build Renravel version.
        /// </summary>
        public string LastProjectBuildRenravelVersion => BuildElement.OptionalAttribute("RenravelVersion");

        /// <summary>
        /// Gets a last build Database enabled.
        /// </summary>
        public bool LastProjectBuildDatabaseEnabled => BuildElement.OptionalAttribute<bool>("DatabaseEnabled");

        /// <summary>
        /// Gets the identifier of the last-generated database environment.
        /// </summary>
        public Identifier LastGeneratedDatabaseEnvironmentId
        {
            get
            {
                string databaseEnvironmentId = User.OptionalElement<string>("LastGeneratedDatabaseEnvironmentId");

                // Returns null when the element is missing or empty.
                return databaseEnvironmentId.IsNotEmpty() ? Identifier.Parse(databaseEnvironmentId) : null;
            }
        }

        /// <summary>
        /// Gets an instance of the deployment environment DAO that can be used by this class.
        /// </summary>
        /// <value>An instance of the deployment environment DAO that can be used by this class.</value>
        private IDeploymentEnvironmentDao DeploymentEnvironmentDao => m_DeploymentEnvironmentDao ?? (m_DeploymentEnvironmentDao = ServiceFactory.Current.Create<IDeploymentEnvironmentDao>());

        /// <summary>
        /// Gets document containing the configuration data.
        /// </summary>
        /// <value>A document containing the configuration data.</value>
        private XDocument Document
        {
            get
            {
                if (m_Document == null)
                {
                    // The first access loads the file, and it may also write defaults back to
                    // disk.
                    m_Document = LoadDocument();
                }

                return m_Document;
            }
        }

        /// <summary>
        /// Gets build element containing the user config Build settings.
        /// </summary>
        /// <value>A build element containing the user config build settings.</value>
        private XElement BuildElement => User.FindOrCreateElement("Build");

        /// <summary>
        /// Gets preview element containing the user config preview settings.
        /// </summary>
        /// <value>A preview element containing the user config preview settings.</value>
        private XElement PreviewElement => User.FindOrCreateElement("Preview");

        /// <summary>
        /// Gets user element containing the user config settings.
        /// </summary>
        /// <value>A user element containing the user config settings.</value>
        private XElement User => Document.FindOrCreateElement("User");

        /// <summary>
        /// The Libraries element sits under User/Activity. EnsureValidDocumentData creates it on
        /// load, so it normally already exists.
        /// </summary>
        private XElement LibrariesElement => User.FindOrCreateElement("Activity").FindOrCreateElement("Libraries");

        /// <summary>
        /// Gets the element containing the models that can currently be ignored.
        /// </summary>
        /// <value>The element containing the models that can currently be ignored.</value>
        private XElement IgnoredWarningsElement => User.FindOrCreateElement("IgnoredWarnings");

        /// <summary>
        /// Gets the AutoRefreshViewPreview setting element.
        /// </summary>
        /// <value>The AutoRefreshViewPreview setting element.</value>
        private XElement AutoRefreshViewPreviewSettingsElement => User.FindOrCreateElement("AutoRefreshViewPreview");

        private XElement PerformanceOverlayEnabledElement => User.FindOrCreateElement("PerformanceOverlayEnabled");

        #endregion Properties

        #region  Methods

        /// <summary>
        /// Gets the previously set AutoRefreshViewPreview settings setting, if present.
        /// </summary>
        /// <returns>True if auto refresh view preview enabled: else false.</returns>
        public bool GetAutoRefreshViewPreview()
        {
            try
            {
                // The default is true when the element or attribute is missing.
                return AutoRefreshViewPreviewSettingsElement.OptionalAttribute("Value", defaultValue: true);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "error deserializing auto refresh view preview setting");
                throw;
            }
        }

        public bool GetPerformanceOverlayEnabled()
        {
            try
            {
                // The default is true when the element or attribute is missing.
                return PerformanceOverlayEnabledElement.OptionalAttribute("Value", defaultValue: true);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "error deserializing performance overlay enabled setting");
                throw;
            }
        }

        /// <summary>
        /// Sets the AutoRefreshViewPreview setting to the provided value.
        /// </summary>
        /// <param name="autoRefreshViewPreview">The AutoRefreshViewPreview setting to be saved.</param>
        public void SetAutoRefreshViewPreviewSetting(bool autoRefreshViewPreview)
        {
            try
            {
                AutoRefreshViewPreviewSettingsElement.SetAttributeValue("Value", autoRefreshViewPreview);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting auto refresh view preview setting to [{0}]", autoRefreshViewPreview);
                throw;
            }
        }

        public void SetPerformanceOverlayEnabledSetting(bool performanceOverlayEnabled)
        {
            try
            {
                PerformanceOverlayEnabledElement.SetAttributeValue("Value", performanceOverlayEnabled);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting auto refresh view preview setting to [{0}]", performanceOverlayEnabled);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the identifier of the environment that has been marked as the default environment.
        /// </summary>
        /// <returns>The identifier of the environment that has been marked as the default environment.</returns>
        public Identifier RetrieveDefaultDeploymentEnvironmentIdentifier()
        {
            try
            {
                // retrieve the default deployment environment
                XElement defaultEnvironment = User.Element("DefaultDeploymentEnvironment");

                // Returns null only when the element is absent. An element that is present is
                // expected to carry an Id.
                return defaultEnvironment != null ? Identifier.Parse(defaultEnvironment.RequiredAttribute("Id")) : null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "error deserializing default deployment environment");
                throw;
            }
        }

        /// <summary>
        /// Serializes an identifier of an environment to mark it as the default environment.
        /// </summary>
        /// <param name="defaultDeploymentEnvironment">
        /// The environments to be serialized; or null to remove the default environment setting.
        /// </param>
        public void SetDefaultDeploymentEnvironment(DeploymentEnvironment defaultDeploymentEnvironment)
        {
            try
            {
                // retrieve the current default deployment environment, if present
                XElement defaultEnvironmentElement = User.Element("DefaultDeploymentEnvironment");

                // if an environment was provided, store it, else if a current default deployment environment was present, remove it
                if (defaultDeploymentEnvironment != null)
                {
                    // The old element is removed before the new one is added, so User holds at
                    // most one DefaultDeploymentEnvironment.
                    if (defaultEnvironmentElement != null)
                    {
                        // since there was already an element present for the default deployment environment, remove it
                        defaultEnvironmentElement.Remove();
                    }

                    // add the new default deployment environment element
                    defaultEnvironmentElement = new XElement("DefaultDeploymentEnvironment", new XAttribute("Id", defaultDeploymentEnvironment.Id.Value));
                    // The new element is appended at the end of User, so its position among the
                    // siblings can change on each update.
                    User.Add(defaultEnvironmentElement);
                }
                else if (defaultEnvironmentElement != null)
                {
                    defaultEnvironmentElement.Remove();
                }

                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting default environment to [{0}]", defaultDeploymentEnvironment);
                throw;
            }
        }

        /// <summary>
        ///     Returns a collection of the identifiers of the installed and custom-created deployment environments.
        /// </summary>
        /// <returns>The identifiers of the installed and custom-created deployment environments.</returns>
        public IEnumerable<DeploymentEnvironment> RetrieveDeploymentEnvironments()
        {
            try
            {
                // Environments read from this file are marked as not shared, which separates them
                // from shared ones.
                return DeploymentEnvironmentDao.DeserializeEnvironments(User, environment => environment.IsShared = false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "error deserializing deployment environments");
                throw;
            }
        }

        /// <summary>
        ///     Updates the collection of user environments which are available to be used when running the process.
        /// </summary>
        /// <param name="deploymentEnvironments">
        /// The user environments which are available to be used when running the process.
        /// </param>
        public void UpdateDeploymentEnvironments(IEnumerable<DeploymentEnvironment> deploymentEnvironments)
        {
            try
            {
                // The DAO writes the environments into the User element. Save then persists the
                // whole document.
                DeploymentEnvironmentDao.SerializeEnvironments(deploymentEnvironments, User);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "error serializing deployment environments");
                throw;
            }
        }

        /// <summary>
        /// Updates the build mode to the provided value.
        /// </summary>
        /// <param name="value">A new build mode to be saved.</param>
        public void SetBuildMode(ProjectBuildMode value)
        {
            try
            {
                BuildElement.SetAttributeValue("BuildMode", value);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting build mode to [{0}]", value);
                throw;
            }
        }

        /// <summary>
        /// Updates the copy previous build to the provided value.
        /// </summary>
        /// <param name="value">A new copy previous build state to be saved.</param>
        public void SetCopyPreviousBuild(bool value)
        {
            try
            {
                BuildElement.SetAttributeValue("CopyPreviousBuild", value);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting copy previous build to [{0}]", value);
                throw;
            }
        }

        /// <summary>
        /// Updates the last build mode to the provided value.
        /// </summary>
        /// <param name="value">A new build mode to be saved.</param>
        public void SetLastBuildMode(ProjectBuildMode value)
        {
            try
            {
                BuildElement.SetAttributeValue("LastBuildMode", value);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last build mode to [{0}]", value);
                throw;
            }
        }

        public void SetLastBuildFolder(string lastBuildFolderName)
        {
            try
            {
                BuildElement.SetAttributeValue("LastBuildFolder", lastBuildFolderName);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last build folder to [{0}]", lastBuildFolderName);
                throw;
            }
        }

        /// <summary>
        /// Updates the last build timestamp to the provided value.
        /// </summary>
        /// <param name="lastBuildTimestamp">A new timestamp to be saved.</param>
        public void SetLastProjectBuildTimestamp(long lastBuildTimestamp)
        {
            try
            {
                BuildElement.SetAttributeValue("LastUpdate", lastBuildTimestamp);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last build update to [{0}]", lastBuildTimestamp);
                throw;
            }
        }

        /// <summary>
        /// Updates the last build Renravel version to the provided value.
        /// </summary>
        /// <param name="lastBuildRenravelVersion">A Renravel version to be saved.</param>
        public void SetLastProjectBuildRenravelVersion(string lastBuildRenravelVersion)
        {
            try
            {
                BuildElement.SetAttributeValue("RenravelVersion", lastBuildRenravelVersion);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last build Renravel version to [{0}]", lastBuildRenravelVersion);
                throw;
            }
        }

        /// <summary>
        /// Updates the last build Database enables to the provided value.
        /// </summary>
        /// <param name="lastProjectBuildDatabaseEnabled">Whether the database was enabled in the last build.</param>
        public void SetLastProjectBuildDatabaseEnabled(bool lastProjectBuildDatabaseEnabled)
        {
            try
            {
                BuildElement.SetAttributeValue("DatabaseEnabled", lastProjectBuildDatabaseEnabled);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last build Database enabled to [{0}]", lastProjectBuildDatabaseEnabled);
                throw;
            }
        }

        /// <summary>
        /// Updates the identifier of the last-generated database environment.
        /// </summary>
        /// <param name="environmentId">The identifier of the last-generated database environment.</param>
        public void SetLastGeneratedDatabaseEnvironmentId(Identifier environmentId)
        {
            try
            {
                // environmentId must be non-null because its Value is read. The element is created
                // if missing and replaced if present.
                User.SetElementValue("LastGeneratedDatabaseEnvironmentId", environmentId.Value);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting last generated database environment to [{0}]", environmentId);
                throw;
            }
        }

        /// <summary>
        /// Gets the previously set core build timestamp, if present.
        /// </summary>
        /// <returns>The previously set core build timestamp; or 0 if not present.</returns>
        public long GetPreviewCoreBuildTimestamp()
        {
            try
            {
                // 0 means no core build has been recorded.
                return PreviewElement.OptionalAttribute("CoreBuild", 0L);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the preview core build timestamp");
                throw;
            }
        }

        /// <summary>
        /// Sets the core build preview timestamp to the current time.
        /// </summary>
        public void SetPreviewCoreBuildTimestamp()
        {
            try
            {
                PreviewElement.SetAttributeValue("CoreBuild", GetCurrentDateTimeInTicks());
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating preview core build timestamp");
                throw;
            }
        }

        /// <summary>
        /// Gets the previously set preview build status, if present.
        /// </summary>
        /// <returns>The previously set preview build status; else false if not present.</returns>
        public bool GetPreviewBuildCompletedStatus()
        {
            try
            {
                // The default is false when the attribute is missing.
                return PreviewElement.OptionalAttribute("BuildComplete", false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting preview build completed status");
                throw;
            }
        }

        public long GetPreviewBuildTimestamp()
        {
            try
            {
                // 0 means no preview build has been recorded.
                return PreviewElement.OptionalAttribute("PreviewBuild", 0L);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the preview build timestamp");
                throw;
            }
        }

        /// <summary>
        /// Updates the preview build status.
        /// </summary>
        /// <param name="isComplete">Whether the last preview build was complete.</param>
        public void SetPreviewBuildCompletedStatus(bool isComplete)
        {
            try
            {
                PreviewElement.SetAttributeValue("BuildComplete", isComplete);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting the preview completed status to [{0}]", isComplete);
                throw;
            }
        }

        public void SetPreviewBuildTimestamp()
        {
            try
            {
                PreviewElement.SetAttributeValue("PreviewBuild", GetCurrentDateTimeInTicks());
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating preview build timestamp");
                throw;
            }
        }

        /// <summary>
        /// Sets the last update of process.
        /// </summary>
        /// <param name="modelType">The model type for which to update the timestamp.</param>
        /// <param name="lastUpdateTimestamp">A time stamp.</param>
        /// <param name="libraryId">
        /// The identifier of the library for which to update the timestamp, or <c>null</c> to update
        /// the timestamps of all libraries.
        /// </param>
        public void SetModelLastUpdateTimestamp(ModelType modelType, long lastUpdateTimestamp, Identifier libraryId)
        {
            try
            {
                // A null libraryId updates only the Library elements that already exist. A
                // non-null id creates its element if it is missing.
                UpdateModelLastUpdateTimestamp("Last" + modelType + "Update", lastUpdateTimestamp, libraryId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting process last update timestamp to [{0}]", lastUpdateTimestamp);
                throw;
            }
        }

        /// <summary>
        /// Sets whether ignored warnings should be hidden.
        /// </summary>
        /// <param name="hide">If set to <c>true</c>, ignored warnings will be hidden.</param>
        public void SetIgnoredWarningsHidden(bool hide)
        {
            try
            {
                IgnoredWarningsElement.SetAttributeValue("Hide", hide);
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting ignored warnings as hidden");
                throw;
            }
        }

        /// <summary>
        /// Determines whether tracing is currently enabled for the process with the specified identifier.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode to check for.</param>
        /// <param name="processId">The identifier of the process to be checked.</param>
        /// <returns><c>true</c> if tracing is enabled; else, <c>false</c>.</returns>
        public bool IsDiagnosticModeEnabledForProcess(DiagnosticMode diagnosticMode, Identifier processId)
        {
            try
            {
                return m_DiagnosticsSettings.IsDiagnosticModeEnabledForProcess(diagnosticMode, processId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if tracing is enabled for the process with id [{0}]", processId);
                throw;
            }
        }

        /// <summary>
        /// Determines whether ignored warnings are currently hidden.
        /// </summary>
        /// <returns><c>true</c>, if the ignored warnings are hidden from view; otherwise, <c>false</c>.</returns>
        public bool IsIgnoredWarningsHidden()
        {
            try
            {
                // The default is false when the attribute is missing.
                return IgnoredWarningsElement.OptionalAttribute("Hide", defaultValue: false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether ignored warnings are hidden");
                throw;
            }
        }

        /// <summary>
        /// Retrieves a list of the identifiers of every warning that can be ignored.
        /// </summary>
        /// <returns>A list of the identifiers of every warning that can be ignored.</returns>
        public IEnumerable<string> GetIgnoredWarningIdentifiers()
        {
            try
            {
                // Descendants also finds Warning elements nested deeper than one level. The query
                // runs when the caller enumerates it, so errors raised then surface to the caller
                // rather than to this catch.
                return IgnoredWarningsElement.Descendants(XName.Get("Warning")).Select(warningElement => warningElement.RequiredAttribute("ID"));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving identifiers for ignored warnings");
                throw;
            }
        }

        /// <summary>
        /// Adds the specified identifier to the list of identifiers of elements which can be ignored.
        /// </summary>
        /// <param name="warningIdentifier">An identifier.</param>
        public void AddIgnoredWarning(string warningIdentifier)
        {
            try
            {
                // first check if the Warning is not already present
                if (GetIgnoredWarningIdentifiers().All(currentIdentifier => currentIdentifier != warningIdentifier))
                {
                    // the Warning is not present so we add it
                    IgnoredWarningsElement.Add(new XElement("Warning", new XAttribute("ID", warningIdentifier)));
                    Save(Document);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding warning ID [{0}]", warningIdentifier);
                throw;
            }
        }

        /// <summary>
        /// Remove a warning with the specified identifier from the list of identifiers of elements which can be ignored.
        /// </summary>
        /// <param name="warningIdentifier">An identifier.</param>
        public void RemoveIgnoredWarning(string warningIdentifier)
        {
            try
            {
                // first check if the Warning is present
                XElement warningElement = IgnoredWarningsElement.Elements("Warning").FirstOrDefault(element => element.RequiredAttribute("ID") == warningIdentifier);

                if (warningElement != null)
                {
                    // the Warning is present so we remove it
                    warningElement.Remove();

                    Save(Document);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing warning with ID [{0}]", warningIdentifier);
                throw;
            }
        }

        /// <summary>
        /// Attempts to read the raw data from the local user configuration file.
        /// </summary>
        public void Reload()
        {
            try
            {
                // The in-memory document is replaced, so changes not yet written, such as those of
                // an open batch, are discarded.
                m_Document = LoadDocument();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "reloading user settings");
                throw;
            }
        }

        /// <summary>
        /// Updates the last build status to the provided value.
        /// </summary>
        /// <param name="isComplete">Whether the last build was complete.</param>
        public void SetBuildCompletedStatus(bool isComplete)
        {
            try
            {
                // The status is stored as text. GetBuildCompletedStatus falls back to "Incomplete"
                // when it is missing.
                BuildElement.SetAttributeValue("Status", isComplete ? "Completed" : "Incomplete");
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting the build completed status to [{0}]", isComplete);
                throw;
            }
        }

        /// <summary>
        /// Gets the latest update time stamp.
        /// </summary>
        /// <param name="modelType">The model type to check.</param>
        /// <param name="libraryIds">The library identifiers.</param>
        /// <returns>The latest time stamp.</returns>
        public long GetLatestModelUpdateTimestamp(ModelType modelType, IList<Identifier> libraryIds)
        {
            try
            {
                // The guard keeps the list non-empty so that Max below has at least one element.
                Guard.EmptyArgument(libraryIds, "libraryIds");

                // Reading a timestamp per library can stamp missing entries, and each stamp calls
                // Save. The batch turns those writes into a single write at EndBatchUpdate.
                BeginBatchUpdate();

                var model = new List<long>();

                try
                {
                    foreach (Identifier libraryId in libraryIds)
                    {
                        model.Add(GetModelLastUpdateTimestamp(modelType, libraryId));
                    }
                }
                finally
                {
                    EndBatchUpdate();
                }

                // The newest timestamp wins. For libraries stamped 100 and 250, the result is 250.
                return model.Max();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the latest model update timestamp");
                throw;
            }
        }

        /// <summary>
        /// Gets the latest update time stamp.
        /// </summary>
        /// <param name="modelTypes">The collection of model types to check.</param>
        /// <returns>The latest time stamp.</returns>
        public long GetLatestModelUpdateTimestamp(params ModelType[] modelTypes)
        {
            try
            {
                Guard.EmptyArgument(modelTypes, "modelTypes");

                // Each model type reads the maximum across all libraries. That path never stamps
                // anything, so the batch normally ends with an unchanged write.
                BeginBatchUpdate();

                var model = new List<long>();

                try
                {
                    foreach (ModelType modelType in modelTypes)
                    {
                        model.Add(GetModelLastUpdateTimestamp(modelType));
                    }
                }
                finally
                {
                    EndBatchUpdate();
                }

                return model.Max();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the latest model update timestamp");
                throw;
            }
        }

        /// <summary>
        /// Gets the latest update time stamp.
        /// </summary>
        /// <param name="libraryId">The library identifier.</param>
        /// <param name="modelTypes">The collection of model types to check.</param>
        /// <returns>The latest time stamp.</returns>
        public long GetLatestModelUpdateTimestamp(Identifier libraryId, params ModelType[] modelTypes)
        {
            try
            {
                Guard.EmptyArgument(modelTypes, "modelTypes");

                // Reads for one library can stamp several missing model types, and these are
                // written once at the end.
                BeginBatchUpdate();

                var model = new List<long>();

                try
                {
                    foreach (ModelType modelType in modelTypes)
                    {
                        model.Add(GetModelLastUpdateTimestamp(modelType, libraryId));
                    }
                }
                finally
                {
                    EndBatchUpdate();
                }

                // The newest across the given model types. For Entity at 300 and another type at
                // 120, the result is 300.
                return model.Max();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the latest model update timestamp");
                throw;
            }
        }

        /// <summary>
        /// Gets the last update of process.
        /// </summary>
        /// <param name="modelType">The model type for which to get the timestamp.</param>
        /// <param name="libraryId">The identifier of the library for which to get the timestamp.</param>
        /// <returns>A time stamp.</returns>
        public long GetModelLastUpdateTimestamp(ModelType modelType, Identifier libraryId)
        {
            try
            {
                // The attribute name is built from the enum name. A ModelType named Entity maps to
                // "LastEntityUpdate" on the Library element.
                return GetModelLastUpdateTimestamp("Last" + modelType + "Update", libraryId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting process last update timestamp for library with ID [{0}]", libraryId);
                throw;
            }
        }

        /// <summary>
        /// Gets the last update of process.
        /// </summary>
        /// <param name="modelType">The model type for which to get the timestamp.</param>
        /// <returns>A time stamp.</returns>
        public long GetModelLastUpdateTimestamp(ModelType modelType)
        {
            try
            {
                return GetModelLastUpdateTimestamp("Last" + modelType + "Update");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting process last update timestamp for the model type [{0}]", modelType);
                throw;
            }
        }

        /// <summary>
        /// Gets the previously set build status, if present.
        /// </summary>
        /// <returns>The previously set build status; else "Incomplete" if not present.</returns>
        public string GetBuildCompletedStatus()
        {
            try
            {
                // Returns the stored text as-is, so any value other than the two written above
                // passes through unchanged.
                return BuildElement.OptionalAttribute("Status", "Incomplete");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting build completed status");
                throw;
            }
        }

        /// <summary>
        /// Retrieves identifiers of all processes that have tracing enabled.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode.</param>
        public IEnumerable<Identifier> GetProcessIdsWithDiagnosticsEnabled(DiagnosticMode diagnosticMode)
        {
            try
            {
                return m_DiagnosticsSettings.GetProcessIdsWithDiagnosticsEnabled(diagnosticMode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting identifiers for all processes marked for [{0}]", diagnosticMode);
                throw;
            }
        }

        /// <summary>
        /// Enables tracing for the process with the specified identifier.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode.</param>
        /// <param name="processId">The identifier of the process to have tracing enabled.</param>
        public void EnableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Identifier processId)
        {
            try
            {
                m_DiagnosticsSettings.EnableDiagnosticsForProcess(diagnosticMode, processId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "enabling [{0}] for process with id [{1}]", diagnosticMode, processId);
                throw;
            }
        }

        /// <summary>
        /// Disables tracing for the process with the specified identifier.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode.</param>
        /// <param name="processId">The identifier of the process to have tracing disabled.</param>
        public void DisableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Identifier processId)
        {
            try
            {
                m_DiagnosticsSettings.DisableDiagnosticsForProcess(diagnosticMode, processId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "disabling [{0}] for process with id [{1}]", diagnosticMode, processId);
                throw;
            }
        }

        /// <summary>
        /// Disables tracing for all processes.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode.</param>
        public void DisableDiagnosticsForProcesses(DiagnosticMode diagnosticMode)
        {
            try
            {
                m_DiagnosticsSettings.DisableDiagnosticsForProcesses(diagnosticMode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "disabling [{0}] for all processes", diagnosticMode);
                throw;
            }
        }

        /// <summary>
        /// Prepares the trace log file on disk for writing.
        /// </summary>
        public void PrepareTraceLogFile()
        {
            try
            {
                m_DiagnosticsSettings.PrepareTraceLogFile();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "preparing the trace log file");
                throw;
            }
        }

        /// <summary>
        /// Marks the beginning of a batch update to the user configuration settings.
        /// </summary>
        public void BeginBatchUpdate()
        {
            try
            {
                // Until EndBatchUpdate, every Save call does nothing and changes accumulate in the
                // in-memory document. The flag is a single bool, so nested batches do not count:
                // the first EndBatchUpdate writes and ends the batch.
                m_IsBatchUpdate = true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("beginning batch update of {0}.", GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Marks the ending of a batch update to the user configuration settings.
        /// </summary>
        public void EndBatchUpdate()
        {
            try
            {
                // The flag must be cleared before Save, because Save does nothing while a batch is
                // active.
                m_IsBatchUpdate = false;
                Save(Document);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("committing changes from batch update of {0}.", GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Removes the nodes to indicate that none of the models are no longer required to be ignored.
        /// </summary>
        public void RemoveAllIgnoredWarnings()
        {
            try
            {
                if (IgnoredWarningsElement != null)
                {
                    // RemoveNodes removes the Warning children but keeps the Hide attribute on the
                    // element.
                    IgnoredWarningsElement.RemoveNodes();
                    Save(Document);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all ignored warnings");
                throw;
            }
        }

        private static long GetCurrentDateTimeInTicks()
        {
            // Local time in ticks of 100 nanoseconds, so one second is 10,000,000 ticks. Values
            // from different time zones or clock changes are not comparable.
            return DateTime.Now.Ticks;
        }

        /// <summary>
        /// Attempts to read the raw data from the local user configuration file.
        /// </summary>
        private XDocument LoadDocument()
        {
            // ProjectDefinition.Current is used here without the null check that Save performs.
            string localUserConfigPath = ProjectDefinition.Current.GetLocalUserConfigPath();

            XDocument fileDocument;

            // Loading and saving share this lock, so a read never sees a file half-written by
            // Save.
            lock (m_UserConfigFileLocker)
            {
                fileDocument = new XDocument();

                if (File.Exists(localUserConfigPath))
                {
                    fileDocument = XDocument.Load(localUserConfigPath);
                    // IsLoaded is set only when a file was read from disk. A fresh default
                    // document leaves it false, and nothing here sets it back to false.
                    IsLoaded = true;
                }

                // This runs even when no file exists, so a fresh document gets
                // User/Activity/Entity/Libraries and Build defaults. The first load therefore
                // creates the file whenever a project is current.
                EnsureValidDocumentData(fileDocument);
            }

            return fileDocument;
        }

        /// <summary>
        /// Serializes the provided document to the local user configuration file.
        /// </summary>
        /// <param name="document">The document to be serialized to the local user configuration file.</param>
        private void Save(XDocument document)
        {
            // if this is not a batch update, save the document to file
            if (!m_IsBatchUpdate)
            {
                // save the document contents to the local user configuration file
                lock (m_UserConfigFileLocker)
                {
                    // With no current project there is no path to write to, so the change stays in
                    // memory only.
                    if (ProjectDefinition.Current != null)
                    {
                        document.Save(ProjectDefinition.Current.GetLocalUserConfigPath());
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the document specified contains valid data, updating it with default data where necessary.
        /// </summary>
        /// <param name="document">The document that represents the local user configuration data.</param>
        private void EnsureValidDocumentData(XDocument document)
        {
            // This snapshot of the XML text is compared after the defaults are applied. The file
            // is rewritten only when a default was actually added, not on every load.
            string initialDocumentContents = Convert.ToString(document);

            XElement userElement = document.FindOrCreateElement("User");
            XElement activityElement = userElement.FindOrCreateElement("Activity");
            XElement entityLibraryElement = activityElement.FindOrCreateElement("Entity");

            activityElement.FindOrCreateElement("Libraries");

            if (entityLibraryElement.Attribute("LastUpdate") == null)
            {
                entityLibraryElement.Add(new XAttribute("LastUpdate", GetCurrentDateTimeInTicks()));
            }

            XElement buildElement = userElement.FindOrCreateElement("Build");
            // Assigning Value replaces every child node of Build, including child elements, with
            // empty text. This runs only when Build holds text directly, and it leaves the
            // attributes in place.
            if (buildElement.Nodes().Any(node => node.NodeType == XmlNodeType.Text))
            {
                buildElement.Value = string.Empty;
            }

            // Diagnostics settings live inside the Build element, so they must be checked after
            // Build has been cleaned above. Otherwise the clearing would wipe what this adds.
            DiagnosticsSettings.EnsureValidConfig(buildElement);

            bool isUpdated = initialDocumentContents != Convert.ToString(document);

            if (isUpdated)
            {
                // The document is passed in because m_Document is not assigned until LoadDocument
                // returns. This runs inside the lock taken in LoadDocument, and a C# lock can be
                // re-entered by the same thread. Nothing is written while a batch update is
                // active.
                Save(document);
            }
        }

        /// <summary>
        /// Gets the last update of process.
        /// </summary>
        /// <param name="name">The model type for which to get the timestamp.</param>
        /// <param name="libraryId">The identifier of the library for which to get the timestamp.</param>
        /// <returns>A time stamp.</returns>
        private long GetModelLastUpdateTimestamp(string name, Identifier libraryId)
        {
            // A Library element that matches the Id but lacks this attribute is skipped, which
            // sends the lookup to the stamping branch below. Only the first element that matches
            // and has the attribute is read.
            string lastUpdateTimestamp = (from library in LibrariesElement.Elements("Library")
                                          where library.RequiredAttribute("Id") == libraryId.Value && library.Attribute(name) != null
                                          select library.RequiredAttribute(name)).FirstOrDefault();

            // A missing timestamp is stamped with the current time and saved, so later reads for
            // the same library and model type return this value. If the library has no Library
            // element yet, one is created.
            if (lastUpdateTimestamp == null)
            {
                long currentDateTimeInTicks = GetCurrentDateTimeInTicks();

                UpdateModelLastUpdateTimestamp(name, currentDateTimeInTicks, libraryId);

                return currentDateTimeInTicks;
            }

            // long.Parse throws on text that is not a whole number, and the enclosing public
            // method logs and rethrows that.
            return long.Parse(lastUpdateTimestamp);
        }

        /// <summary>
        /// Gets the last update of process.
        /// </summary>
        /// <param name="name">The model type for which to get the timestamp.</param>
        /// <returns>A time stamp.</returns>
        private long GetModelLastUpdateTimestamp(string name)
        {
            // With no Library elements the maximum is 0. A library without this attribute counts
            // as 0, so libraries stamped 100 and 250 plus one unstamped library give 250.
            long maxTicks = LibrariesElement.Elements("Library").Select(library => long.Parse(library.OptionalAttribute(name, "0"))).DefaultIfEmpty(0L).Max();

            // Zero means no library carries this timestamp. The current time is returned but not
            // written, so each call can return a different value until a timestamp is stored.
            if (maxTicks == 0)
            {
                return GetCurrentDateTimeInTicks();
            }
            return maxTicks;
        }

        /// <summary>
        /// Sets the latest time.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dateTimeInTicks">The time.</param>
        /// <param name="libraryId">The library identifier.</param>
        private void UpdateModelLastUpdateTimestamp(string name, long dateTimeInTicks, Identifier libraryId)
        {
            // With no Library elements yet, the null branch changes nothing, but the document is
            // still saved below.
            if (libraryId == null)
            {
                foreach (XElement library in LibrariesElement.Elements("Library"))
                {
                    library.SetAttributeValue(name, dateTimeInTicks);
                }
            }
            else
            {
                XElement modelElement = LibrariesElement.Elements("Library").FirstOrDefault(activity => activity.RequiredAttribute("Id") == libraryId.Value);
                if (modelElement != null)
                {
                    modelElement.SetAttributeValue(name, Convert.ToString(dateTimeInTicks));
                }
                else
                {
                    // A library seen for the first time gets its own element, holding the Id and
                    // this one timestamp.
                    LibrariesElement.Add(new XElement("Library", new XAttribute("Id", libraryId), new XAttribute(name, Convert.ToString(dateTimeInTicks))));
                }
            }

            // The document is saved whether or not an element changed, unless a batch is active.
            Save(Document);
        }

        private XElement GetElementToSaveDiagnosticsTo()
        {
            // Diagnostics settings are stored inside the Build element.
            return BuildElement;
        }

        private void SaveDocumentFromOnDiagnosticSettingsChanged()
        {
            // Goes through Save, so diagnostics changes made during a batch are written at
            // EndBatchUpdate.
            Save(Document);
        }
        #endregion
    }
}
