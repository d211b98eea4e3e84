/*
 * Generates a C# project and its configuration files from named text templates, then builds it
 * with MSBuild. BuildLibraryProject and BuildWebProject each make the working directory current
 * for the whole process, fill a project template into a temp file and repoint it at
 * <CSharpProjectName>.csproj in that directory. They then write the config files their project
 * type needs through StringUtil.ReplaceTemplatePlaceholders, save, run a package restore, and
 * either compile in process or ask LocalAuthorizationServiceClient to build and publish. Secrets
 * are decrypted with a key string made of Settings.Current.DefaultKey followed by the database
 * user name. Build errors reach the RenravelProject error event either through a
 * BuildErrorEventForwarder or from the service's result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using BuildErrorForwarding;
using Renravel.Build;
using Renravel.Build.BuildTemplates;
using Renravel.Common;
using Renravel.Common.Encryption;
using Renravel.Common.Utility;
using Renravel.LocalAuthorizationService.Api;
using MiriRa.Configuration;
using MiriRa.Deployment;
using Microsoft.Build.Execution;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using Microsoft.Build.Construction;
using System.Linq;

namespace ProjectGeneration
{
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using MiriRa.WebService;

    /// <summary>
    /// Its only instance state is the project that receives errors; everything else goes through
    /// process-wide state (the current directory and BuildManager.DefaultBuildManager) and files
    /// written into the working directory, which every instance shares.
    /// </summary>
    class ProjectGenerator
    {
        /// <summary>
        /// The project given here receives every compilation error raised during builds, both from
        /// the MSBuild logger handler and from the publish service's result.
        /// </summary>
        public ProjectGenerator(RenravelProject project)
        {
            _renravelProject = project;
        }

        /// <summary>
        /// Produces a library assembly named &lt;CSharpProjectName&gt;-Project. The working
        /// directory must be current before Save because FullPath is relative, and the config files
        /// must exist before the build reads them. If the restore fails, false is returned and no
        /// compile step runs; otherwise the compile result is returned.
        /// </summary>
        public bool BuildLibraryProject(string workingDirectory, string groupName, string projectName, string databaseUserName, CSharpBuildSettings settings)
        {
            // Captured so the process-wide current directory, which OverrideStartupDirectory
            // changes, can be put back before returning.
            string currentDirectory = Directory.GetCurrentDirectory();

            OverrideStartupDirectory(workingDirectory);

            // GetTempFileName creates an empty file in the temp folder; the filled template goes
            // there only so ProjectRootElement.Open can load it. The project is saved elsewhere
            // once FullPath is reassigned below.
            string projectFileName = Path.GetTempFileName();
            string assemblyName = settings.CSharpProjectName + "-Project";
            // An empty database user name makes GetBuildProjectXml skip its web-publish tokens,
            // which it adds only for a non-empty name.
            string projectXml = GetBuildProjectXml(settings, "LibraryProjectMaster", assemblyName, string.Empty);
            File.WriteAllText(projectFileName, projectXml);

            // Loaded into MSBuild's global project collection, which BuildProject later unloads.
            Project csProject = new Project(Microsoft.Build.Construction.ProjectRootElement.Open(projectFileName));

            // A relative path, so Save resolves it against the working directory made current
            // above; for CSharpProjectName Sales the project lands at
            // <workingDirectory>\Sales.csproj.
            csProject.FullPath = settings.CSharpProjectName + ".csproj";

            // The template already receives a Configuration token from GetBuildProjectXml; this
            // also sets the evaluated property to Release when debug mode is off, and leaves the
            // template value alone otherwise.
            if (!settings.DebugMode)
            {
                csProject.SetProperty("Configuration", "Release");
            }

            // Skipped when there are no external reference definitions;
            // AddExternalReferenceDependenciesBuildStep repeats this check itself.
            if (settings.ExternalReferenceDefinitions.IsNotEmpty())
            {
                // Single throws InvalidOperationException unless the template holds exactly one
                // item group labelled Reference, so LibraryProjectMaster must keep that label
                // whenever external references exist.
                ProjectItemGroupElement itemGroup = csProject.Xml.ItemGroups.Single(g => g.Label == "Reference");
                foreach (var externalReferenceDefinition in settings.ExternalReferenceDefinitions)
                {
                    // Each reference points at a file under Resources\External relative to the
                    // project; a reference named Foo.dll becomes the include
                    // .\Resources\External\Foo.dll.
                    string externalReferenceProjectFilePath = string.Format(@".\Resources\External\{0}", externalReferenceDefinition.Reference.Name);
                    itemGroup.AddItem("Reference", externalReferenceProjectFilePath);
                }
            }

            // appsettings.json is written only for database builds of a library; App.config is
            // written in every case, from the AppConfig template because the last argument is
            // true.
            if (settings.DatabaseMode)
            {
                CreateAppSettingsJsonFile(workingDirectory, groupName, projectName, databaseUserName, settings);
            }

            CreateAppConfigFile(workingDirectory, groupName, projectName, databaseUserName, settings, true);
            // This changes the in-memory project, so it has to run before Save for the copy target
            // to reach the file on disk.
            AddExternalReferenceDependenciesBuildStep(settings, csProject);
            // nuget.config is placed beside the project so the restore in BuildProject reads the
            // package source it names.
            CreateNugetConfigFile(workingDirectory);

            csProject.Save();

            // The first pass only restores packages; the compile pass runs only when the restore
            // succeeds.
            bool buildSuccessful = BuildProject(csProject);

            if (buildSuccessful)
            {
                // Database and test builds target net472 and go through BuildManager with the
                // saved path and a fresh ProjectCollection; other libraries build the default
                // targets of the in-memory project.
                buildSuccessful = settings.DatabaseMode || settings.TestMode ? BuildMSBuild(csProject.FullPath, settings.DebugMode) : BuildDefaultTargets(csProject);
            }

            // Puts back the directory captured at entry before the result is returned.
            Directory.SetCurrentDirectory(currentDirectory);

            return buildSuccessful;
        }

        /// <summary>
        /// Produces and publishes a web project named &lt;CSharpProjectName&gt;. Config files are
        /// written before the project is saved and restored. For Local deployments the web site is
        /// created after a successful restore and its port is patched into Web.config. For Local or
        /// Azure deployments the publishing build runs through the local service. For any other
        /// deployment type the result is just the restore result.
        /// </summary>
        public bool BuildWebProject(string workingDirectory, string groupName, string projectName, string databaseUserName, CSharpBuildSettings settings, string localSiteDirectory)
        {
            string currentDirectory = Directory.GetCurrentDirectory();

            OverrideStartupDirectory(workingDirectory);

            // appsettings.json and App.config depend only on settings, not on the project object,
            // so they are written before the template is loaded; App.config uses the WebAppConfig
            // template because includeCSharpConfigurationTokens defaults to false.
            CreateAppSettingsJsonFile(workingDirectory, groupName, projectName, databaseUserName, settings);

            CreateAppConfigFile(workingDirectory, groupName, projectName, databaseUserName, settings);

            string projectFileName = Path.GetTempFileName();
            string assemblyName = settings.CSharpProjectName;
            // Passing the database user name adds the WebPublishProjects and WebPublishProperties
            // tokens in GetBuildProjectXml, and the same name forms the key used to decrypt the
            // remote password.
            string projectXml = GetBuildProjectXml(settings, "WebProjectMaster", assemblyName, databaseUserName);
            File.WriteAllText(projectFileName, projectXml);

            Project csProject = new Project(Microsoft.Build.Construction.ProjectRootElement.Open(projectFileName));

            csProject.FullPath = settings.CSharpProjectName + ".csproj";

            // Copy the nlog.config template over
            CreateNLogConfigFile(workingDirectory, settings);

            // Copy the nuget.config template over
            CreateNugetConfigFile(workingDirectory);

            // Copy the Web.config template over
            CreateWebConfigFile(workingDirectory, groupName, projectName, databaseUserName, settings);

            // Create the publish profiles so Azure and other deployment mechanisms will work
            CreatePublishProfiles(workingDirectory, databaseUserName, settings);

            // Saved only after every config file exists, so the restore sees the complete project
            // at <workingDirectory>\<CSharpProjectName>.csproj.
            csProject.Save();

            // Only the restore target runs in process here; compiling and publishing are handed to
            // the local service further down.
            bool buildSuccessfull = BuildProject(csProject);

            // The client is disposed at the end of this block, after both the site creation call
            // and the remote build call.
            using (var client = new LocalAuthorizationServiceClient())
            {
                // Site creation and port patching happen only when the restore succeeded and the
                // target is a Local deployment; the cast below relies on that DeploymentType
                // coming with a LocalDeploymentEnvironment instance.
                if (buildSuccessfull && settings.DeploymentEnvironment.DeploymentType == DeploymentType.Local)
                {
                    // This key string is used for every decryption in this class:
                    // Settings.Current.DefaultKey followed by the database user name, so the
                    // decryption result depends on the user name passed in.
                    var endPoint = Settings.Current.DefaultKey + databaseUserName;
                    var key = EncryptionUtil.Decrypt(settings.ProjectEncryptionKey, endPoint);

                    LocalDeploymentEnvironment localEnvironment = (LocalDeploymentEnvironment)settings.DeploymentEnvironment;

                    // Asks the local service to create the web site for localSiteDirectory on the
                    // configured server, passing the decrypted project encryption key.
                    client.LocalBuildManagementService.CreateWebSite(localEnvironment.WebServer, localEnvironment.WebSite, localSiteDirectory, projectName, key);

                    // Must follow CreateWebSite so the service can report the port of the site
                    // just created; the port then replaces the placeholder that was written into
                    // Web.config earlier.
                    SetViewApiPortNumber(workingDirectory, client, localEnvironment);
                }

                // The publishing build runs for Local and Azure deployments whatever the restore
                // result was; because the results are combined with &= below, a failed restore
                // still gives false.
                if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.Local ||
                    settings.DeploymentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
                {
                    var mode = settings.DebugMode ? "Debug" : "Release";
                    // The service builds the WebPublish target of the saved project path, in Debug
                    // or Release according to the debug setting.
                    var buildResult = client.LocalBuildManagementService.BuildProject(csProject.FullPath, "WebPublish", mode);

                    // Success needs both the in-process restore and the service build; for
                    // example, a successful restore with a failed publish gives true & false,
                    // which is false.
                    buildSuccessfull &= buildResult.BuildSuccessful;

                    // Errors are replayed only when the combined result is false, each as a
                    // RenravelCompilationErrorEventArgs with an empty last argument. A failed
                    // restore combined with a passing service build still enumerates the service's
                    // error list as returned.
                    if (!buildSuccessfull)
                    {
                        foreach (CSharpErrorMessage error in buildResult.BuildErrors)
                        {
                            _renravelProject.RaiseErrorEvent(new RenravelCompilationErrorEventArgs(
                                error.SubCategory,
                                error.ColumnNumber,
                                error.ComponentDisplay,
                                error.Library,
                                error.LineNumber,
                                error.ErrorMessage,
                                string.Empty));
                        }
                    }
                }
            }

            // BuildProject has already unloaded the collection; this repeats the unload after the
            // service calls so the project is not left loaded.
            csProject.ProjectCollection.UnloadAllProjects();

            Directory.SetCurrentDirectory(currentDirectory);

            return buildSuccessfull;
        }

        /// <summary>
        /// Fills the NLogConfig template's WebsiteName token with a log folder. Non-local
        /// deployments get ${basedir}/logs, which NLog resolves against the application's base
        /// directory at runtime. Local deployments get c:/temp/logs/ followed by the site name, so
        /// a local site named Shop logs under c:/temp/logs/Shop.
        /// </summary>
        private void CreateNLogConfigFile(string workingDirectory, CSharpBuildSettings settings)
        {
            const string NLogFilePath = "${basedir}/logs";
            const string SitePath = "c:/temp/logs/";

            // Default to production style logging to the website
            string nLogFilePath = NLogFilePath;

            if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.Local)
            {
                LocalDeploymentEnvironment localEnvironment = (LocalDeploymentEnvironment)settings.DeploymentEnvironment;
                nLogFilePath = SitePath + localEnvironment.WebSite;
            }

            string nLogConfigData = BuildTemplate.GetTemplate("NLogConfig");

            Dictionary<string, string> nLogbuildTokenValues = new Dictionary<string, string>
            {
                {"WebsiteName", nLogFilePath}
            };
            nLogConfigData = StringUtil.ReplaceTemplatePlaceholders(nLogConfigData, nLogbuildTokenValues);

            File.WriteAllText(Path.Combine(workingDirectory, "nlog.config"), nLogConfigData);
        }

        /// <summary>
        /// Points the generated nuget.config at a package folder beside the running application,
        /// namely NuGetResourcesDirectoryName combined with AppDomain.CurrentDomain.BaseDirectory.
        /// </summary>
        private void CreateNugetConfigFile(string workingDirectory)
        {
            string nugetConfigData = BuildTemplate.GetTemplate("NuGetConfig");

            Dictionary<string, string> nugetConfigBuildTokenValues = new Dictionary<string, string>
            {
                {
                    "NuGetResourcesDirectory",
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.NuGetResourcesDirectoryName)
                }
            };
            nugetConfigData = StringUtil.ReplaceTemplatePlaceholders(nugetConfigData, nugetConfigBuildTokenValues);

            File.WriteAllText(Path.Combine(workingDirectory, "nuget.config"), nugetConfigData);
        }

        /// <summary>
        /// Replaces every occurrence of the port placeholder in &lt;workingDirectory&gt;\Web.config
        /// with the port the service reports. Nothing changes when the service returns no port,
        /// which leaves the placeholder text in the file, or when the file holds no placeholder.
        /// </summary>
        private static void SetViewApiPortNumber(string workingDirectory, LocalAuthorizationServiceClient client, LocalDeploymentEnvironment localEnvironment)
        {
            int? viewApiPortNumber = client.LocalBuildManagementService.RetrieveWebsitePortNumber(localEnvironment.WebServer, localEnvironment.WebSite);
            if (viewApiPortNumber.HasValue)
            {
                string webConfigFilePath = Path.Combine(workingDirectory, "Web.config");
                string webConfigData = FileSystemAccessService.Current.ReadAllText(webConfigFilePath);
                // The Contains check avoids rewriting Web.config when the replacement would change
                // nothing.
                if (webConfigData.Contains(_viewApiPortNumberPlaceholder))
                {
                    webConfigData = webConfigData.Replace(_viewApiPortNumberPlaceholder, Convert.ToString(viewApiPortNumber.Value));
                    FileSystemAccessService.Current.WriteFile(webConfigFilePath, webConfigData);
                }
            }
        }

        /// <summary>
        /// Fills a named project template with the configuration, a new upper-case GUID, the
        /// assembly name, the target framework and the folder of the running assembly; test and
        /// database builds target net472 and all others net5.0. A non-empty databaseUserName also
        /// adds the tokens that describe how the web project is published with MSDeploy.
        /// </summary>
        private static string GetBuildProjectXml(CSharpBuildSettings settings, string buildTemplateName, string projectName, string databaseUserName = null)
        {
            string projectTemplate = BuildTemplate.GetTemplate(buildTemplateName);

            Dictionary<string, string> buildTokenValues = new Dictionary<string, string>
            {
                { "Configuration", settings.DebugMode ? "Debug" : "Release" },
                { "ProjectGuid", Guid.NewGuid().ToString().ToUpper() },
                { "AssemblyName", projectName },
                { "TargetFramework", settings.TestMode || settings.DatabaseMode ? "net472" : "net5.0" },
                { "RenravelStudioFolder", Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) }
            };

            // This code should only be added when building a web site (not libraries)
            if (!databaseUserName.IsNullOrEmpty())
            {
                // The publish project is the saved .csproj name, the same FullPath that the
                // callers assign.
                buildTokenValues.Add("WebPublishProjects", settings.CSharpProjectName + ".csproj");

                // The same key string as elsewhere, used below to decrypt the Azure or remote
                // password.
                var endPoint = $"{Settings.Current.DefaultKey}{databaseUserName}";

                // Builds a semicolon-separated property list. For a Local environment with
                // WebServer srv, WebSite shop and environment name Dev the result is
                // DeployOnBuild=true;DeployTarget=MSDeployPublish;MSDeployServiceUrl=srv;DeployIisAppPath=shop;MSDeployPublishMethod=RemoteAgent;Username=;PublishProfile=.\Properties\PublishProfiles\Dev.pubxml;AllowUntrustedCertificate=true;
                string localWebPublishProperties = "DeployOnBuild=true;";
                localWebPublishProperties += "DeployTarget=MSDeployPublish;";

                // Each branch casts DeploymentEnvironment to the concrete class its DeploymentType
                // implies; an environment whose type value and class disagree throws
                // InvalidCastException.
                if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.Local)
                {
                    var localDeploymentEnvironment = (LocalDeploymentEnvironment)settings.DeploymentEnvironment;

                    localWebPublishProperties += "MSDeployServiceUrl=" + localDeploymentEnvironment.WebServer + ";";
                    localWebPublishProperties += "DeployIisAppPath=" + localDeploymentEnvironment.WebSite + ";";
                    localWebPublishProperties += "MSDeployPublishMethod=RemoteAgent;";
                    localWebPublishProperties += "Username=;";
                    // This path matches the file CreatePublishProfiles writes:
                    // Properties\PublishProfiles\<environment name>.pubxml.
                    localWebPublishProperties += "PublishProfile=.\\Properties\\PublishProfiles\\" + settings.DeploymentEnvironment.Name + ".pubxml;";
                }
                else if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
                {
                    var azureDeploymentEnvironment = (AzureEnvironment)settings.DeploymentEnvironment;

                    // Azure publishing targets the application's scm host on port 443, uses the
                    // project name as the app path and uses the application name prefixed with $
                    // as the user name.
                    localWebPublishProperties += "MSDeployServiceUrl=" + azureDeploymentEnvironment.AzureApplicationName + ".scm.azurewebsites.net:443;";
                    localWebPublishProperties += "DeployIisAppPath=" + settings.CSharpProjectName + ";";
                    localWebPublishProperties += "MSDeployPublishMethod=WMSVC;";
                    localWebPublishProperties += "Username=$" + azureDeploymentEnvironment.AzureApplicationName + ";";
                    // A null Azure password is passed to Decrypt as an empty string instead of
                    // being skipped.
                    var azureRemotePwd = EncryptionUtil.Decrypt(azureDeploymentEnvironment?.AzureRemotePassword ?? string.Empty, endPoint);
                    localWebPublishProperties += "Password=" + azureRemotePwd + ";";
                    localWebPublishProperties += "PublishProfile=.\\Properties\\PublishProfiles\\" + settings.DeploymentEnvironment.Name + ".pubxml;";
                }
                else
                {
                    // Every deployment type other than Local and MicrosoftAzure is treated as a
                    // RemoteDeploymentEnvironment, with its own user name and decrypted password.
                    var remoteDeploymentEnvironment = (RemoteDeploymentEnvironment)settings.DeploymentEnvironment;

                    localWebPublishProperties += "MSDeployServiceUrl=" + remoteDeploymentEnvironment.WebServer + ";";
                    localWebPublishProperties += "DeployIisAppPath=" + remoteDeploymentEnvironment.WebSite + ";";
                    localWebPublishProperties += "MSDeployPublishMethod=WMSVC;";
                    localWebPublishProperties += "Username=" + remoteDeploymentEnvironment.RemoteUserName + ";";
                    var remotePwd = EncryptionUtil.Decrypt(remoteDeploymentEnvironment.EncryptedRemotePassword, endPoint);
                    localWebPublishProperties += "Password=" + remotePwd + ";";
                    localWebPublishProperties += "PublishProfile=.\\Properties\\PublishProfiles\\" + settings.DeploymentEnvironment.Name + ".pubxml;";
                }

                localWebPublishProperties += "AllowUntrustedCertificate=true;";

                buildTokenValues.Add("WebPublishProperties", localWebPublishProperties);
            }

            return StringUtil.ReplaceTemplatePlaceholders(projectTemplate, buildTokenValues);
        }

        /// <summary>
        /// Makes workingDirectory current for the whole process. Through reflection it also writes
        /// workingDirectory into the non-public static startupDirectory field of MSBuild's
        /// Microsoft.Build.Shared.FileUtilities type, so MSBuild's stored startup directory matches
        /// the new current directory. If that type or field is not found, the null-conditional
        /// operators skip the assignment without an error.
        /// </summary>
        private static void OverrideStartupDirectory(string workingDirectory)
        {
            Directory.SetCurrentDirectory(workingDirectory);

            FieldInfo startupDirectoryField = typeof(Project).Assembly.GetType("Microsoft.Build.Shared.FileUtilities")?.GetField("startupDirectory", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);

            startupDirectoryField?.SetValue(null, workingDirectory);
        }

        /// <summary>
        /// Appends a CopyExternalDependencies target that runs after AfterBuild and copies every
        /// file matching *Resources\External\*.* into $(OutputPath). The target is added only when
        /// at least one external reference lists dependencies, and ContinueOnError keeps a failed
        /// copy from failing the build.
        /// </summary>
        private static void AddExternalReferenceDependenciesBuildStep(CSharpBuildSettings settings, Project csProject)
        {
            if (settings.ExternalReferenceDefinitions.IsNotEmpty() &&
                settings.ExternalReferenceDefinitions.Any(externalReferenceDefinition => externalReferenceDefinition.Dependencies.Any()))
            {
                ProjectTargetElement externalDependenciesTargetElement = csProject.Xml.CreateTargetElement("CopyExternalDependencies");
                externalDependenciesTargetElement.AfterTargets = "AfterBuild";
                // Inserting after LastChild places the new target at the end of the project
                // document.
                csProject.Xml.InsertAfterChild(externalDependenciesTargetElement, csProject.Xml.LastChild);
                var externalDependenciesItemGroupElement = externalDependenciesTargetElement.AddItemGroup();
                // An item group inside a target is evaluated when that target runs, so the
                // wildcard picks up whatever files sit under Resources\External at build time.
                externalDependenciesItemGroupElement.AddItem("AllExternalDependencies", @"*Resources\External\*.*");
                ProjectTaskElement copyTaskElement = externalDependenciesTargetElement.AddTask("Copy");
                copyTaskElement.SetParameter("SourceFiles", "@(AllExternalDependencies)");
                copyTaskElement.SetParameter("DestinationFolder", "$(OutputPath)");
                copyTaskElement.ContinueOnError = "true";
            }
        }

        /// <summary>
        /// Runs only the restore target of the in-memory project, with a minimal-verbosity
        /// forwarder attached so restore errors reach the project's error event. The finally block
        /// detaches the loggers and the handler, unloads every project in the collection and resets
        /// the default build manager's caches, even when Build throws.
        /// </summary>
        private bool BuildProject(Project project)
        {
            // This initial true is replaced by the Build result whenever Build returns normally.
            var buildSuccessfull = true;

            var consoleLogger = new BuildErrorEventForwarder {Verbosity = LoggerVerbosity.Minimal};
            consoleLogger.AddErrorRaisedHandler(ConsoleLogger_CompilationError);

            project.ProjectCollection.RegisterLogger(consoleLogger);

            try
            {
                buildSuccessfull = project.Build("restore");
            }
            finally
            {
                project.ProjectCollection.UnregisterAllLoggers();
                consoleLogger.RemoveErrorRaisedHandler(ConsoleLogger_CompilationError);
                project.ProjectCollection.UnloadAllProjects();

                // Cleared so cached project and result data are not reused by the next build in
                // this process.
                BuildManager.DefaultBuildManager.ResetCaches();
            }

            return buildSuccessfull;
        }

        /// <summary>
        /// Uses the same logger setup and cleanup as BuildProject but builds the project's default
        /// targets instead of restore; it serves library builds outside database and test modes.
        /// </summary>
        private bool BuildDefaultTargets(Project project)
        {
            var buildSuccessfull = true;

            var consoleLogger = new BuildErrorEventForwarder {Verbosity = LoggerVerbosity.Minimal};
            consoleLogger.AddErrorRaisedHandler(ConsoleLogger_CompilationError);

            project.ProjectCollection.RegisterLogger(consoleLogger);

            try
            {
                buildSuccessfull = project.Build();
            }
            finally
            {
                project.ProjectCollection.UnregisterAllLoggers();
                consoleLogger.RemoveErrorRaisedHandler(ConsoleLogger_CompilationError);
                project.ProjectCollection.UnloadAllProjects();

                BuildManager.DefaultBuildManager.ResetCaches();
            }

            return buildSuccessfull;
        }

        /// <summary>
        /// Builds the saved project file from disk through BuildManager.DefaultBuildManager, with
        /// Configuration as the only global property. A fresh ProjectCollection is used and node
        /// reuse is off, so no worker node is kept for later builds.
        /// </summary>
        private bool BuildMSBuild(string projectPath, bool debug)
        {
            var buildSuccessfull = true;

            var globalProperties = new Dictionary<string, string>
            {
                { "Configuration", debug ? "Debug" : "Release" }
            };

            var consoleLogger = new BuildErrorEventForwarder { Verbosity = LoggerVerbosity.Minimal };
            consoleLogger.AddErrorRaisedHandler(ConsoleLogger_CompilationError);

            var buildParameters = new BuildParameters(new ProjectCollection())
            {
                Loggers = new ILogger[] { consoleLogger },
                EnableNodeReuse = false
            };

            try
            {
                // A BuildRequestData with an empty target array builds the project's default
                // targets; success means an OverallResult of Success.
                buildSuccessfull = BuildManager.DefaultBuildManager.Build(buildParameters, new BuildRequestData(projectPath, globalProperties, null, Array.Empty<string>(), null))
                    .OverallResult == BuildResultCode.Success;
            }
            catch (Exception exception)
            {
                // Exceptions from the build are logged with a fixed message and not rethrown.
                ExceptionLogger.LogException(exception, "Error building library project.");
            }
            finally
            {
                // The logger was supplied through BuildParameters, so only the handler is detached
                // here and the caches reset.
                consoleLogger.RemoveErrorRaisedHandler(ConsoleLogger_CompilationError);
                BuildManager.DefaultBuildManager.ResetCaches();
            }

            return buildSuccessfull;
        }

        /// <summary>
        /// Sets RestConfigSectionDeclaration and RestConfigSection for Web.config. Both stay empty
        /// unless REST endpoints exist and the environment has RestInformationSettings. The host
        /// comes from a Local environment's WebServer and is empty for other types. An unknown port
        /// leaves the placeholder for SetViewApiPortNumber to replace later.
        /// </summary>
        private void AddConfigFileTokenValuesForRestOrGrpcEndpoints(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues)
        {
            var restConfigSectionDeclaration = string.Empty;
            var restConfigSection = string.Empty;

            if (settings.RestServiceEndPoints.IsNotEmpty() &&
                settings.DeploymentEnvironment != null &&
                settings.DeploymentEnvironment.RestInformationSettings != null)
            {
                var restInformationSettings = settings.DeploymentEnvironment.RestInformationSettings;

                restConfigSectionDeclaration = BuildTemplate.GetTemplate("RestConfigSectionDeclaration");

                var configTemplate = BuildTemplate.GetTemplate("RestConfigSection");

                // The as cast yields null for non-local environments, and that null is passed to
                // RetrieveDeployedPortNumber unchanged.
                LocalDeploymentEnvironment localEnvironment = settings.DeploymentEnvironment as LocalDeploymentEnvironment;

                int? viewServicePort = DeploymentEnvironmentService.Current.RetrieveDeployedPortNumber(localEnvironment);

                restConfigSection = StringUtil.ReplaceTemplatePlaceholders(configTemplate, new Dictionary<string, string>
                {
                    {"RestDescription", restInformationSettings.Description},
                    {"RestVersion", restInformationSettings.Version},
                    {"RestTermsOfService", restInformationSettings.TermsOfService},
                    {"RestTitle", restInformationSettings.Title},
                    {"RestContactName", restInformationSettings.ContactName},
                    {"RestContactUrl", restInformationSettings.ContactUrl},
                    {"RestContactEmail", restInformationSettings.ContactEmail},
                    {"RestLicensUrl", restInformationSettings.LicenseUrl},
                    {"RestLicenseName", restInformationSettings.LicenseName},
                    {"HostName", localEnvironment?.WebServer ?? string.Empty},
                    {"PortNumber", viewServicePort.HasValue ? Convert.ToString(viewServicePort.Value) : _viewApiPortNumberPlaceholder}
                });
            }

            // Indexer assignment overwrites any earlier value instead of throwing, so both keys
            // exist after this call.
            buildTokenValues["RestConfigSectionDeclaration"] = restConfigSectionDeclaration;
            buildTokenValues["RestConfigSection"] = restConfigSection;
        }

        /// <summary>
        /// Builds the XML REST client section. Each reference definition gets its service
        /// addresses, API-key entries and basic security entries, wrapped in a RestServiceSection.
        /// Because each XML section starts with a new line, the group and project security
        /// declaration is produced whenever at least one definition exists. Both tokens are always
        /// set, and they are empty when there are no definitions.
        /// </summary>
        private void AddConfigFileTokenValuesForRestServiceEndpoints(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues, string groupName, string projectName)
        {
            var restServiceSection = string.Empty;
            var restServiceConfigDeclaration = string.Empty;

            if (settings.RestServiceReferenceDefinitions.IsNotEmpty())
            {
                var serviceSection = string.Empty;

                foreach (IRestServiceReferenceDefinition restService in settings.RestServiceReferenceDefinitions)
                {
                    var apiKeySecurityDefinitions = string.Empty;
                    var basicSecurityDefinitions = string.Empty;

                    var serviceAddressDefinitions = CreateServiceAddressDefinitions(settings, restService, "ServiceAddressDefinition");
                    apiKeySecurityDefinitions = CreateApiKeySecurityDefinitions(restService, "ApiKeySecurityDefinition");
                    basicSecurityDefinitions = CreateBasicSecurityDefinitions(restService, "BasicSecurityDefinition");

                    serviceSection += CreateProcessMetadataDefinitions(restService, serviceAddressDefinitions, apiKeySecurityDefinitions, basicSecurityDefinitions, "RestServiceSection");
                }

                if (serviceSection.IsNotEmpty())
                {
                    restServiceConfigDeclaration = CreateRestSecurityConfigSectionDeclaration(groupName, projectName);
                    restServiceSection = CreateRestServiceConfigDeclaration(serviceSection, "RestServiceConfigDeclaration");
                }
            }

            buildTokenValues["RestSecurityConfigSectionDeclaration"] = restServiceConfigDeclaration;
            buildTokenValues["RestServiceConfigDeclaration"] = restServiceSection;
        }

        /// <summary>
        /// The JSON form of the same section. Services are separated by a comma and new line, with
        /// none after the last; three services give A, then B, then C with commas after A and B
        /// only. The wrapper is produced whenever at least one definition exists, and the token is
        /// empty otherwise.
        /// </summary>
        private void AddJsonConfigFileTokenValuesForRestServiceEndpoints(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues)
        {
            var restServiceConfigDeclarationJSON = string.Empty;

            if (settings.RestServiceReferenceDefinitions.IsNotEmpty())
            {
                var serviceSection = string.Empty;
                var currentIndex = 1;
                var totalCount = settings.RestServiceReferenceDefinitions.Count();

                foreach (IRestServiceReferenceDefinition restService in settings.RestServiceReferenceDefinitions)
                {
                    var apiKeySecurityDefinitions = string.Empty;
                    var basicSecurityDefinitions = string.Empty;

                    var serviceAddressDefinitions = CreateServiceAddressDefinitions(settings, restService, "ServiceAddressDefinitionJSON");
                    apiKeySecurityDefinitions = CreateApiKeySecurityDefinitions(restService, "ApiKeySecurityDefinitionJSON");
                    basicSecurityDefinitions = CreateBasicSecurityDefinitions(restService, "BasicSecurityDefinitionJSON");

                    serviceSection += CreateProcessMetadataDefinitions(restService, serviceAddressDefinitions, apiKeySecurityDefinitions, basicSecurityDefinitions, "RestServiceSectionJSON");

                    if (currentIndex < totalCount)
                    {
                        serviceSection += "," + Environment.NewLine;
                    }

                    currentIndex++;
                }

                restServiceConfigDeclarationJSON = CreateRestServiceConfigDeclaration(serviceSection, "RestServiceConfigDeclarationJSON");
            }

            buildTokenValues["RestServiceConfigDeclarationJSON"] = restServiceConfigDeclarationJSON;
        }

        /// <summary>
        /// For each address of the service, finds the process definition linked to both the service
        /// and that address, and uses its base URL after any development override. An address with
        /// no such process gets an empty BaseUrl. XML entries each start with a new line, while
        /// JSON entries (template names ending in JSON) are joined directly.
        /// </summary>
        private string CreateServiceAddressDefinitions(CSharpBuildSettings settings, IRestServiceReferenceDefinition restService, string templateName)
        {
            var serviceAddressDefinitions = string.Empty;

            foreach (IServiceAddress serviceAddress in restService.ServiceAddresses)
            {
                var restProcess = settings.RestServiceProcessDefinitions.FirstOrDefault(restServiceProcess => restServiceProcess.ServiceReference.Id == restService.Id && restServiceProcess.ServiceAddressProcessReference.ServiceAddressId == serviceAddress.Id);
                var baseUrl = string.Empty;

                if (restProcess != null)
                {
                    baseUrl = UpdateEndpointForDevelopmentEnv(settings?.DeploymentEnvironment?.RestServiceEndpoints, serviceAddress.Name, restProcess.BaseUrl);
                }

                var serviceAddressDefinition = StringUtil.ReplaceTemplatePlaceholders(
                                    BuildTemplate.GetTemplate(templateName),
                                    new Dictionary<string, string>
                                    {
                                        { "ServiceAddressName", serviceAddress.Name },
                                        { "BaseUrl", baseUrl }
                                    });

                if (templateName.EndsWith("JSON"))
                {
                    serviceAddressDefinitions += serviceAddressDefinition;
                }
                else
                {
                    serviceAddressDefinitions += Environment.NewLine + serviceAddressDefinition;
                }
            }

            return serviceAddressDefinitions;
        }

        /// <summary>
        /// Returns the NewValue of the first endpoint whose Name equals processName, whose
        /// OriginalValue equals defaultUrl and whose NewValue is non-empty, using ordinal
        /// case-sensitive comparison; otherwise it returns defaultUrl. An override {Name=Orders,
        /// OriginalValue=A, NewValue=B} turns A into B for Orders but leaves C unchanged. A null or
        /// empty collection returns defaultUrl.
        /// </summary>
        private string UpdateEndpointForDevelopmentEnv(ObservableCollection<ServiceEndpointSetting> originalEndpoints, string processName, string defaultUrl)
        {
            var baseUrl = defaultUrl;
            
            if (originalEndpoints != null && originalEndpoints.Any())
            {
                baseUrl = 
                    originalEndpoints.FirstOrDefault(endpoint => endpoint.Name.Equals(processName) &&
                                                                endpoint.OriginalValue.Equals(defaultUrl) &&
                                                                endpoint.NewValue.IsNotEmpty())
                        ?.NewValue
                        ?? defaultUrl;
            }

            return baseUrl;
        }
        
        /// <summary>
        /// Renders each API-key definition, converting its secure ApiKey to a plain string for the
        /// template. In JSON mode the comma count covers API-key plus basic definitions, so the
        /// last API-key entry gets a trailing comma when basic entries follow. With 2 API keys and
        /// 1 basic definition the total is 3, and both API-key entries end with a comma and new
        /// line.
        /// </summary>
        private string CreateApiKeySecurityDefinitions(IRestServiceReferenceDefinition restService, string templateName)
        {
            string apiKeySecurityDefinitions = string.Empty;

            // JSON or XML formatting is chosen from the template name's suffix, the same
            // convention the other fragment builders use.
            bool shouldAddComma = templateName.EndsWith("JSON");
            int currentIndex = 1;
            int totalCount = restService.ApiKeySecurityDefinitions.Count() + restService.BasicSecurityDefinitions.Count();

            foreach (var apiKeySecurityDefinition in restService.ApiKeySecurityDefinitions)
            {
                var apiKeySecurityDefinitionValue = StringUtil.ReplaceTemplatePlaceholders(
                                BuildTemplate.GetTemplate(templateName),
                                new Dictionary<string, string>
                                    {
                                        { "SecurityDefinitionName", apiKeySecurityDefinition.Name },
                                        { "ApiKeyValue", apiKeySecurityDefinition.ApiKey.ConvertToUnsecureString() },
                                        { "ParameterName", apiKeySecurityDefinition.ParameterName }
                                    });

                // For JSON we need to do a bit of extra formatting for correctly placing the commas after each item in the collection except the last one
                if (shouldAddComma)
                {
                    apiKeySecurityDefinitions += apiKeySecurityDefinitionValue;
                }
                else
                {
                    apiKeySecurityDefinitions += Environment.NewLine + apiKeySecurityDefinitionValue;
                }
                
                if (shouldAddComma)
                {
                    if (currentIndex < totalCount)
                    {
                        apiKeySecurityDefinitions += "," + Environment.NewLine;
                    }
                }

                currentIndex++;
            }

            return apiKeySecurityDefinitions;
        }

        /// <summary>
        /// Counts only basic definitions. In JSON mode entries are separated by a comma and new
        /// line with none after the last, while XML entries each start with a new line. Passwords
        /// are converted from secure strings to plain text for the template.
        /// </summary>
        private string CreateBasicSecurityDefinitions(IRestServiceReferenceDefinition restService, string templateName)
        {
            string basicSecurityDefinitions = string.Empty;

            bool shouldAddComma = templateName.EndsWith("JSON");
            int currentIndex = 1;
            int totalCount = restService.BasicSecurityDefinitions.Count();

            foreach (var basicSecurityDefinition in restService.BasicSecurityDefinitions)
            {
                var basicSecurityDefinitionValue = StringUtil.ReplaceTemplatePlaceholders(
                                BuildTemplate.GetTemplate(templateName),
                                new Dictionary<string, string>
                                    {
                                        { "SecurityDefinitionName", basicSecurityDefinition.Name },
                                        { "Username", basicSecurityDefinition.Username },
                                        { "Password", basicSecurityDefinition.Password.ConvertToUnsecureString() }
                                    });

                // For JSON we need to do a bit of extra formatting for correctly placing the commas after each item in the collection except the last one
                if (shouldAddComma)
                {
                    basicSecurityDefinitions += basicSecurityDefinitionValue;
                }
                else
                {
                    basicSecurityDefinitions += Environment.NewLine + basicSecurityDefinitionValue;
                }
                
                if (shouldAddComma)
                {
                    if (currentIndex < totalCount)
                    {
                        basicSecurityDefinitions += "," + Environment.NewLine;
                    }
                }

                currentIndex++;
            }

            return basicSecurityDefinitions;
        }

        /// <summary>
        /// Fills the per-service template with the service name and the three pre-rendered
        /// fragments. XML output gets a leading new line so consecutive services stack on separate
        /// lines; JSON output is returned bare because the caller inserts the separators.
        /// </summary>
        private string CreateProcessMetadataDefinitions(IRestServiceReferenceDefinition restService, string serviceAddressDefinitions, string apiKeySecurityDefinitions, string basicSecurityDefinitions, string templateName)
        {
            var restServiceSection = StringUtil.ReplaceTemplatePlaceholders(
                BuildTemplate.GetTemplate(templateName),
                new Dictionary<string, string>
                    {
                        { "RestServiceName", restService.Name },
                        { "ServiceAddressDefinitions", serviceAddressDefinitions },
                        { "ApiKeySecurityDefinitions", apiKeySecurityDefinitions },
                        { "BasicSecurityDefinitions", basicSecurityDefinitions }
                    });

            // For JSON we need to do a bit of extra formatting for correctly placing the commas after each item in the collection except the last one
            if (templateName.EndsWith("JSON"))
            {
                return restServiceSection;
            }
            
            return Environment.NewLine + restServiceSection;
        }

        private string CreateRestSecurityConfigSectionDeclaration(string groupName, string projectName)
        {
            string restSecurityConfigSectionDeclaration = BuildTemplate.GetTemplate("RestSecurityConfigSectionDeclaration");

            return StringUtil.ReplaceTemplatePlaceholders(restSecurityConfigSectionDeclaration, new Dictionary<string, string>
                                                            {
                                                                { "GroupName", groupName },
                                                                { "ProjectName", projectName }
                                                            });
        }

        private string CreateRestServiceConfigDeclaration(string serviceSection, string templateName)
        {
            return StringUtil.ReplaceTemplatePlaceholders(BuildTemplate.GetTemplate(templateName), new Dictionary<string, string>
                                                                {
                                                                    { "RestServiceSection", serviceSection }
                                                                });
        }

        /// <summary>
        /// Emits one JSON service address entry for each distinct (ServiceName, Namespace) pair of
        /// SOAP process definitions, named by ConfigurationName and using the possibly overridden
        /// default address. Entries are separated by a comma and new line with none after the last,
        /// and the token is always set, empty when there are no SOAP definitions.
        /// </summary>
        private void AddConfigFileTokenValuesForSoapWebServices(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues)
        {
            var soapServiceSections = string.Empty;

            if (settings.SoapServiceProcessDefinitions.IsNotEmpty())
            {
                // DistinctBy keeps the first definition of each pair, so later duplicates with a
                // different address are dropped.
                var serviceProcessDefinitions = settings.SoapServiceProcessDefinitions
                    .DistinctBy(serviceProcessDefinition => new {serviceProcessDefinition.ServiceName, serviceProcessDefinition.Namespace})
                    .ToList();

                var totalCount = serviceProcessDefinitions.Count();
                var currentIndex = 1;

                foreach (var webService in serviceProcessDefinitions)
                {
                    var serviceAddressDefinition = StringUtil.ReplaceTemplatePlaceholders(
                        BuildTemplate.GetTemplate("ServiceAddressDefinitionJSON"),
                        new Dictionary<string, string>
                        {
                            { "ServiceAddressName", webService.ConfigurationName },
                            { "BaseUrl", UpdateEndpointForDevelopmentEnv(settings?.DeploymentEnvironment?.SoapServiceEndpoints, webService.ConfigurationName ,webService.DefaultAddress) }
                        });

                    if (currentIndex < totalCount)
                    {
                        soapServiceSections += serviceAddressDefinition + "," + Environment.NewLine;
                    }
                    else
                    {
                        soapServiceSections += serviceAddressDefinition;
                    }

                    currentIndex++;
                }
            }

            buildTokenValues["SoapServiceSections"] = soapServiceSections;
        }

        /// <summary>
        /// Emits one JSON entry for each service address that has a matching gRPC process
        /// definition, named by that process's ServiceName. totalCount starts as the number of
        /// addresses across all references and drops for each address without a process, so the
        /// comma rule counts emitted entries.
        /// </summary>
        private void AddConfigFileTokenValuesForGrpcWebServices(CSharpBuildSettings settings,
            Dictionary<string, string> buildTokenValues)
        {
            var grpcServiceSections = string.Empty;

            var currentIndex = 1;
            var totalCount = settings.GrpcServiceReferenceDefinitions.Sum(referenceDef => referenceDef.ServiceAddresses.Count());

            if (settings.GrpcServiceReferenceDefinitions.IsNotEmpty())
            {
                foreach (var webService in settings.GrpcServiceReferenceDefinitions)
                {
                    foreach (var serviceAddress in webService.ServiceAddresses)
                    {
                        var serviceProcess = settings?.GrpcServiceProcessDefinitions
                            .FirstOrDefault(grpcServiceProcess => grpcServiceProcess.ServiceReference.Id == webService.Id
                                && grpcServiceProcess.ServiceAddressProcessReference.ServiceAddressId ==
                                serviceAddress.Id);

                        // Example: with three addresses where the first has no process, totalCount
                        // drops from 3 to 2; the second address is entry 1 of 2 and gets a comma,
                        // and the third is entry 2 of 2 and gets none.
                        if (serviceProcess == null)
                        {
                            totalCount--;
                            continue;
                        }
                        
                        var serviceAddressDefinition = StringUtil.ReplaceTemplatePlaceholders(
                            BuildTemplate.GetTemplate("ServiceAddressDefinitionJSON"),
                            new Dictionary<string, string>
                            {
                                {"ServiceAddressName", serviceProcess.ServiceName},
                                {"BaseUrl", UpdateEndpointForDevelopmentEnv(settings?.DeploymentEnvironment?.GrpcServiceEndpoints, serviceProcess.ServiceName, serviceProcess.DefaultAddress)}
                            });

                        if (currentIndex < totalCount)
                        {
                            grpcServiceSections += serviceAddressDefinition + "," + Environment.NewLine;
                        }
                        else
                        {
                            grpcServiceSections += serviceAddressDefinition;
                        }

                        currentIndex++;
                    }
                }
            }

            buildTokenValues["GrpcServiceSections"] = grpcServiceSections;
        }

        /// <summary>
        /// Renders each custom setting of the environment with the AppSetting template,
        /// HTML-encoding the value for XML and putting a new line before each entry; returns empty
        /// for a null environment or one with no custom settings.
        /// </summary>
        private string CreateAppSettings(DeploymentEnvironment deploymentEnvironment)
        {
            var applicationSettings = string.Empty;

            if (deploymentEnvironment != null && deploymentEnvironment.CustomSettings.IsNotEmpty())
            {
                var appSettingTemplate = BuildTemplate.GetTemplate("AppSetting");

                foreach (var setting in deploymentEnvironment.CustomSettings)
                {
                    var value = StringUtil.ReplaceTemplatePlaceholders(appSettingTemplate, new Dictionary<string, string>
                    {
                        {"SettingName", setting.Name},
                        {"SettingValue", WebUtil.HtmlEncode(setting.Value)}
                    });

                    applicationSettings = applicationSettings + Environment.NewLine + value;
                }
            }

            return applicationSettings;
        }

        /// <summary>
        /// Builds the CustomAppSettings JSON fragment from the environment's custom settings and
        /// then the view element parameters, skipping any name already used as a token key. Every
        /// entry starts with a comma and new line, so the fragment must follow an existing entry in
        /// the template. Backslashes are doubled for JSON before HTML encoding, so C:\x becomes
        /// C:\\x. The key is added with Add, so a second call on the same dictionary throws.
        /// </summary>
        private void AddConfigFileTokenValuesForViewElement(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues)
        {
            string customAppSettings = string.Empty;

            if (settings != null && settings.DeploymentEnvironment != null && settings.DeploymentEnvironment.CustomSettings.IsNotEmpty())
            {
                var customAppSettingsTemplate = BuildTemplate.GetTemplate("AppSettingsEntry");

                foreach (var setting in settings.DeploymentEnvironment.CustomSettings.Where(setting => !buildTokenValues.Keys.Contains(setting.Name)))
                {
                    var customAppSetting = StringUtil.ReplaceTemplatePlaceholders(customAppSettingsTemplate, new Dictionary<string, string>
                    {
                        {"SettingName", setting.Name},
                        {"SettingValue", WebUtil.HtmlEncode(setting.Value.Replace("\\","\\\\"))}
                    });

                    customAppSettings += "," + Environment.NewLine + customAppSetting;
                }
            }

            if (settings != null && settings.ViewElementWebConfigParameters != null && settings.ViewElementWebConfigParameters.IsNotEmpty())
            {
                var customAppSettingsTemplate = BuildTemplate.GetTemplate("AppSettingsEntry");

                foreach (var setting in settings.ViewElementWebConfigParameters.Where(setting => !buildTokenValues.Keys.Contains(setting.ParameterName)))
                {
                    // A required parameter without a value stops generation with an exception
                    // naming the parameter, before appsettings.json is written.
                    if (setting.IsValueRequired && setting.ParameterValue.IsNullOrEmpty())
                    {
                        throw new Exception("Required ViewElement Parameter: '" + setting.ParameterName + "' is not set (Environment Parameters)");
                    }

                    var customAppSetting = StringUtil.ReplaceTemplatePlaceholders(customAppSettingsTemplate, new Dictionary<string, string>
                    {
                        {"SettingName", setting.ParameterName},
                        {"SettingValue", WebUtil.HtmlEncode(setting?.ParameterValue?.Replace("\\","\\\\") ?? string.Empty)}
                    });

                    customAppSettings += "," + Environment.NewLine + customAppSetting;
                }
            }

            buildTokenValues.Add("CustomAppSettings", customAppSettings);
        }

        /// <summary>
        /// Renders each CORS origin with backslashes doubled and then HTML-encoded. Entries are
        /// joined by a comma and new line with none after the last, so two origins give the first,
        /// a comma, then the second. The key is added with Add, so CorsOrigins must not be present
        /// yet.
        /// </summary>
        private void AddConfigFileCorsOriginsForWebServices(CSharpBuildSettings settings, Dictionary<string, string> buildTokenValues)
        {
            string corsOrigins = string.Empty;

            if (settings != null && settings.DeploymentEnvironment != null && settings.DeploymentEnvironment.CorsOrigins.IsNotEmpty())
            {
                var appSettingsTemplate = BuildTemplate.GetTemplate("CorsOriginJsonEntry");

                var index = 1;
                var totalCount = settings.DeploymentEnvironment.CorsOrigins.Count;

                foreach (var origin in settings.DeploymentEnvironment.CorsOrigins)
                {
                    var replacedOriginEntry = StringUtil.ReplaceTemplatePlaceholders(
                        appSettingsTemplate, 
                        new Dictionary<string, string>
                        {
                            { "OriginValue", WebUtil.HtmlEncode(origin.Replace("\\","\\\\")) },
                        });

                    var text = replacedOriginEntry + ((index < totalCount) 
                                        ? ("," + Environment.NewLine) 
                                        : string.Empty);

                    corsOrigins += text;

                    index++;
                }
            }
            
            buildTokenValues.Add("CorsOrigins", corsOrigins);
        }

        /// <summary>
        /// Builds the Web.config app-setting lines for view element parameters. A parameter with a
        /// value becomes an AppSetting entry. One without a value uses the EmptyRequiredAppSetting
        /// template, whose text says the view element requires the value or may need it, depending
        /// on IsValueRequired.
        /// </summary>
        private string CreateViewElementParameters(DeploymentEnvironment deploymentEnvironment)
        {
            string mainTag = string.Empty;

            if (deploymentEnvironment is null || !deploymentEnvironment.ViewElementWebConfigParameters.IsNotEmpty())
            {
                return mainTag;
            }

            var appSettingTemplate = BuildTemplate.GetTemplate("AppSetting");
            var emptyRequiredAppSettingTemplate = BuildTemplate.GetTemplate("EmptyRequiredAppSetting");

            var isFirstElement = true;

            foreach (var webConfigParameter in deploymentEnvironment.ViewElementWebConfigParameters)
            {
                string parameterTag;

                if (webConfigParameter.ParameterValue.IsNullOrEmpty())
                {
                    var requiredText = webConfigParameter.IsValueRequired 
                        ? "requires this value to work correctly"
                        : "may need this value for some features";

                    parameterTag = StringUtil.ReplaceTemplatePlaceholders(
                        emptyRequiredAppSettingTemplate,
                        new Dictionary<string, string>
                        {
                            { "ViewElementName", webConfigParameter.UsedByViewElementName },
                            { "RequiredText", requiredText},
                            { "SettingName", webConfigParameter.ParameterName }
                        });
                }
                else
                {
                    parameterTag = StringUtil.ReplaceTemplatePlaceholders(
                        appSettingTemplate,
                        new Dictionary<string, string>
                        {
                            { "SettingName", webConfigParameter.ParameterName },
                            { "SettingValue", WebUtil.HtmlEncode(webConfigParameter.ParameterValue)}
                        });
                }

                // A new line goes only between entries: never before the first, and only once
                // something has been written.
                mainTag += (!isFirstElement && mainTag.IsNotEmpty())
                               ? Environment.NewLine
                               : string.Empty;

                mainTag += parameterTag;

                isFirstElement = false;
            }

            return mainTag;
        }
        
        /// <summary>
        /// Renders a MimeMap entry for each mapping that has both a file extension and a MIME type;
        /// mappings missing either are dropped. The extension fills both MimeRemoveFileExtension
        /// and MimeAddFileExtension. Entries are joined by new lines, and the lazy query runs
        /// during the foreach.
        /// </summary>
        private string CreateViewElementMimeMapping(DeploymentEnvironment deploymentEnvironment)
        {
            var mimeMapping = string.Empty;

            if (deploymentEnvironment is null || !deploymentEnvironment.ViewElementWebConfigMimeMaps.IsNotEmpty())
            {
                return mimeMapping;
            }

            var mimeMapTemplate = BuildTemplate.GetTemplate("MimeMap");

            var isFirstElement = true;

            var mimeMaps = deploymentEnvironment.ViewElementWebConfigMimeMaps
                .Where(mimeMap => !mimeMap.FileExtension.IsNullOrEmpty()
                        && !mimeMap.MimeType.IsNullOrEmpty())
                .Select(mimeMap =>
                    StringUtil.ReplaceTemplatePlaceholders(
                        mimeMapTemplate,
                        new Dictionary<string, string>
                        {
                            {"MimeRemoveFileExtension", mimeMap.FileExtension},
                            {"MimeAddFileExtension", mimeMap.FileExtension},
                            {"MimeType", WebUtil.HtmlEncode(mimeMap.MimeType)}
                        }));
            
            foreach (var mimeMapping1 in mimeMaps)
            {
                mimeMapping += (!isFirstElement && mimeMapping.IsNotEmpty())
                    ? Environment.NewLine
                    : string.Empty;

                mimeMapping += mimeMapping1;

                isFirstElement = false;
            }

            return mimeMapping;
        }

        /// <summary>
        /// Produces the shared client endpoint, binding and diagnostics tokens for App.config and
        /// Web.config. The six keys seeded with empty strings are always present, so callers can
        /// index them directly. ServiceEndpoints and EndpointBehaviors exist only when
        /// includeCSharpConfigurationTokens is true, which is why CreateWebConfigFile, which reads
        /// them, passes true.
        /// </summary>
        private Dictionary<string, string> CreateConfigFileTokenValues(CSharpBuildSettings settings, string groupName, bool includeCSharpConfigurationTokens){
            Dictionary<string, string> buildTokenValues = new Dictionary<string, string>
                                                          {
                                                              { "ClientEndPoints", string.Empty },
                                                              { "Soap11Bindings", string.Empty },
                                                              { "Soap12Bindings", string.Empty },
                                                              { "SystemDiagnostics", string.Empty },
                                                              { "WebHttpBinding", string.Empty },
                                                              { "RestBehaviorExtension", string.Empty }
                                                          };
            if (settings.SoapServiceProcessDefinitions != null)
            {
                // Endpoints are distinct by (ServiceName, Namespace). The namespace token joins
                // the namespace name and the service address name with a dot, so Shop.Billing and
                // Main give Shop.Billing.Main.
                var webServices =
                    settings.SoapServiceProcessDefinitions
                        .DistinctBy(serviceProcessDefinition => new {serviceProcessDefinition.ServiceName, serviceProcessDefinition.Namespace})
                        .ToList();

                var endPointTemplate = BuildTemplate.GetTemplate("ClientEndPoint");
                var endPoints = string.Empty;

                foreach (var webService in webServices)
                {
                    var containingClass = endPointTemplate;

                    // Only SOAP11 maps to basicHttpBinding; any other SoapVersion value, SOAP12
                    // included, maps to wsHttpBinding.
                    containingClass = StringUtil.ReplaceTemplatePlaceholders(containingClass, new Dictionary<string, string>
                                                                                              {
                                                                                                  {"DefaultAddress", UpdateEndpointForDevelopmentEnv(settings?.DeploymentEnvironment?.SoapServiceEndpoints, webService.ConfigurationName, webService.DefaultAddress)},
                                                                                                  {"Binding", webService.SoapVersion == "SOAP11" ? "basicHttpBinding" : "wsHttpBinding"},
                                                                                                  {"ConfigurationName", webService.ConfigurationName},
                                                                                                  {"Namespace",  $"{webService.Namespace.Name}.{webService.ServiceAddressProcessReference.ServiceAddress.Name}"}
                                                                                              });

                    endPoints += Environment.NewLine + containingClass;
                }

                buildTokenValues["ClientEndPoints"] = endPoints;

                // Bindings are made distinct by ConfigurationName alone, a different key from the
                // endpoints above, so two services sharing one configuration name produce one
                // binding.
                var soap11Webservices = 
                    settings.SoapServiceProcessDefinitions
                        .DistinctBy(uniqueWebService => new { uniqueWebService.ConfigurationName })
                        .Where(process => process.SoapVersion == "SOAP11");

                if (soap11Webservices != null)
                {
                    var soap11BindingTemplate = BuildTemplate.GetTemplate("Soap11Binding");
                    var soap11Bindings = string.Empty;

                    foreach (var webService in soap11Webservices)
                    {
                        // Secure connections get the Transport security mode and all others None.
                        var containingClass = StringUtil.ReplaceTemplatePlaceholders(soap11BindingTemplate,
                                                                                     new Dictionary<string, string>
                                                                                     {
                                                                                         {"ConfigurationName", webService.ConfigurationName},
                                                                                         {"SecurityMode", webService.IsSecureConnection ? "Transport" : "None"}
                                                                                     });

                        soap11Bindings += Environment.NewLine + containingClass;
                    }

                    buildTokenValues["Soap11Bindings"] = soap11Bindings;
                }

                var soap12Webservices = 
                    settings.SoapServiceProcessDefinitions
                        .DistinctBy(uniqueWebService => new { uniqueWebService.ConfigurationName })
                        .Where(process => process.SoapVersion == "SOAP12");

                if (soap12Webservices != null)
                {
                    var soap12BindingTemplate = BuildTemplate.GetTemplate("Soap12Binding");
                    var soap12Bindings = string.Empty;

                    foreach (var webService in soap12Webservices)
                    {
                        var containingClass = StringUtil.ReplaceTemplatePlaceholders(soap12BindingTemplate,
                                                                                     new Dictionary<string, string>
                                                                                     {
                                                                                         {"ConfigurationName", webService.ConfigurationName},
                                                                                         {"SecurityMode", webService.IsSecureConnection ? "Transport" : "None"}
                                                                                     });

                        soap12Bindings += Environment.NewLine + containingClass;
                    }

                    buildTokenValues["Soap12Bindings"] = soap12Bindings;
                }
            }

            // Only the Web.config path requests these tokens. When REST endpoints exist,
            // EndpointBehaviors, RestBehaviorExtension and WebHttpBinding are filled from
            // templates using the group name and project name.
            if (includeCSharpConfigurationTokens)
            {
                buildTokenValues.Add("ServiceEndpoints", string.Empty);
                buildTokenValues.Add("EndpointBehaviors", string.Empty);

                string restServiceEndPoints = string.Empty;

                if (settings.RestServiceEndPoints.IsNotEmpty())
                {
                    var endpointTemplate = BuildTemplate.GetTemplate("RestServiceEndpoint");

                    var containingClass = StringUtil.ReplaceTemplatePlaceholders(endpointTemplate,
                                                                                 new Dictionary<string, string>
                                                                                 {
                                                                                     {"GroupName", groupName},
                                                                                     {"ProjectName", settings.CSharpProjectName}
                                                                                 });

                    restServiceEndPoints += Environment.NewLine + containingClass;

                    var endpointBehaviorsTemplate = BuildTemplate.GetTemplate("EndpointBehaviors");

                    // The EndpointBehaviors template goes through the replacer with no tokens.
                    buildTokenValues["EndpointBehaviors"] = StringUtil.ReplaceTemplatePlaceholders(endpointBehaviorsTemplate,
                                                                                                      new Dictionary<string, string>{});

                    var serviceExtensionTemplate = BuildTemplate.GetTemplate("RestBehaviorExtension");

                    var serviceExtension = StringUtil.ReplaceTemplatePlaceholders(serviceExtensionTemplate,
                                                                                      new Dictionary<string, string>
                                                                                      {
                                                                                          {"GroupName", groupName},
                                                                                          {"ProjectName", settings.CSharpProjectName}
                                                                                      });
                    
                    buildTokenValues["RestBehaviorExtension"] = serviceExtension;
                    
                    var bindingTemplate = BuildTemplate.GetTemplate("WebHttpBinding");

                    var endpointBinding = StringUtil.ReplaceTemplatePlaceholders(bindingTemplate,
                                                                                 new Dictionary<string, string>
                                                                                 {
                                                                                     {"GroupName", groupName},
                                                                                     {"ProjectName", settings.CSharpProjectName}
                                                                                 });

                    buildTokenValues["WebHttpBinding"] = endpointBinding;
                }
            }

            // In debug mode the Diagnostics template receives the tracing log path; otherwise
            // SystemDiagnostics stays empty.
            if (settings.DebugMode)
            {
                var debugLoggingTemplate = BuildTemplate.GetTemplate("Diagnostics");

                var debugLogging = StringUtil.ReplaceTemplatePlaceholders(debugLoggingTemplate,
                                                                          new Dictionary<string, string>
                                                                          {
                                                                              {"TracingLogFilePath", settings.DebuggingLogFilePath}
                                                                          });

                buildTokenValues["SystemDiagnostics"] = debugLogging;
            }

            return buildTokenValues;
        }

        /// <summary>
        /// Writes App.config from the AppConfig template when includeCSharpConfigurationTokens is
        /// true (library builds) and from WebAppConfig otherwise (web builds). The shared token set
        /// is always requested without the C# configuration tokens, which the list below does not
        /// read. ConnectionString is added only when an environment exists, and EncryptionKey only
        /// when the project has an encryption key.
        /// </summary>
        private void CreateAppConfigFile(string workingDirectory, string groupName, string projectName, string databaseUserName, CSharpBuildSettings settings, bool includeCSharpConfigurationTokens = false)
        {
            Dictionary<string, string> buildTokenValues = CreateConfigFileTokenValues(settings, groupName, false);
            var viewElementParameters = CreateViewElementParameters(settings.DeploymentEnvironment);
            var customAppSettings = CreateAppSettings(settings.DeploymentEnvironment);
            // Non-empty only in test mode, where it points at the test assembly that
            // BuildLibraryProject builds.
            var unitTestRuntime = AddRequiredConfigurationFileSetting(workingDirectory, settings);

            var appConfigData = includeCSharpConfigurationTokens
                                    ? BuildTemplate.GetTemplate("AppConfig")
                                    : BuildTemplate.GetTemplate("WebAppConfig");

            // ProjectName here is the projectName argument, while CSharpProjectName names the
            // .csproj file and the assembly.
            var buildTokenUpdates = new Dictionary<string, string>
                                    {
                                        { "ProjectName", projectName },
                                        { "GroupName", groupName },
                                        { "SystemDate", settings.SystemDate },
                                        { "CurrencyCode", settings.CurrencyCode },
                                        { "CurrencySymbol", settings.CurrencySymbol },
                                        { "CurrencyDecimalCount", settings.CurrencyDecimalCount },
                                        { "SessionTimeout", settings.SessionTimeout },
                                        { "DefaultViewUrl", settings.DefaultViewUrl },
                                        { "DisableDatabaseInitialize", "true" }, //This is to prevent the schema from being checked/updated/removed when running during an automated build
                                        { "ClientEndPoints", buildTokenValues["ClientEndPoints"] },
                                        { "Soap11Bindings", buildTokenValues["Soap11Bindings"] },
                                        { "Soap12Bindings", buildTokenValues["Soap12Bindings"] },
                                        { "SystemDiagnostics", buildTokenValues["SystemDiagnostics"] },
                                        { "WebHttpBinding", buildTokenValues["WebHttpBinding"] },
                                        { "RestBehaviorExtension", buildTokenValues["RestBehaviorExtension"] },
                                        { "ViewElementParameters", viewElementParameters },
                                        { "CustomAppSettings", customAppSettings },
                                        { "UnitTestRuntime", unitTestRuntime }
                                    };

            // Adds RestSecurityConfigSectionDeclaration and RestServiceConfigDeclaration by
            // indexer, so they cannot clash with the keys above.
            AddConfigFileTokenValuesForRestServiceEndpoints(settings, buildTokenUpdates, groupName, projectName);

            var endPoint = $"{Settings.Current.DefaultKey}{databaseUserName}";

            if (settings.DeploymentEnvironment != null)
            {
                // Uses the plain connection string templates; appsettings.json uses the
                // AppSettings-prefixed ones, with doubled backslashes.
                buildTokenUpdates.Add("ConnectionString", GetConnectionString(settings, endPoint, false));
            }

            if (settings.ProjectEncryptionKey.IsNotEmpty())
            {
                // The project key is stored encrypted and is decrypted with the same key string as
                // the passwords.
                var key = EncryptionUtil.Decrypt(settings.ProjectEncryptionKey, endPoint);
                buildTokenUpdates.Add("EncryptionKey", key);
            }

            var appConfigDataUpdated = StringUtil.ReplaceTemplatePlaceholders(appConfigData, buildTokenUpdates);

            File.WriteAllText(Path.Combine(workingDirectory, "App.config"), appConfigDataUpdated);
        }

        /// <summary>
        /// Writes appsettings.json. RestInformationSettings is read without a null check, so
        /// DeploymentEnvironment and its RestInformationSettings must be set before this runs. The
        /// REST, SOAP, gRPC, view element and CORS helpers then add their JSON fragments. The last
        /// two use Add, so each runs once per dictionary.
        /// </summary>
        private void CreateAppSettingsJsonFile(string workingDirectory, string groupName, string projectName, string databaseUserName, CSharpBuildSettings settings)
        {
            var appConfigData = BuildTemplate.GetTemplate("AppSettingsJson");

            RestInformationSettings restInformationSettings = settings.DeploymentEnvironment.RestInformationSettings;
            LocalDeploymentEnvironment localEnvironment = settings.DeploymentEnvironment as LocalDeploymentEnvironment;
            // For non-local environments localEnvironment is null and Host becomes empty; when the
            // port is unknown, the placeholder text is written instead.
            int? viewServicePort = DeploymentEnvironmentService.Current.RetrieveDeployedPortNumber(localEnvironment);

            var buildTokenUpdates = new Dictionary<string, string>
                                    {
                                        { "ProjectName", projectName },
                                        { "GroupName", groupName },
                                        { "SystemDate", settings.SystemDate },
                                        { "CurrencyCode", settings.CurrencyCode },
                                        { "CurrencySymbol", settings.CurrencySymbol },
                                        { "CurrencyDecimalCount", settings.CurrencyDecimalCount },
                                        { "SessionTimeout", settings.SessionTimeout },
                                        { "DefaultViewUrl", settings.DefaultViewUrl },
                                        { "DisableDatabaseInitialize", "true" }, //This is to prevent the schema from being checked/updated/removed when running during an automated build
                                        { "CustomErrorsMode", settings.DebugMode ? "Off" : "On" },

                                        { "InfoDescription", restInformationSettings.Description },
                                        { "InfoVersion", restInformationSettings.Version},
                                        { "InfoTermsOfService",restInformationSettings.TermsOfService},
                                        { "InfoTitle", restInformationSettings.Title},
                                        { "InfoContactName", restInformationSettings.ContactName},
                                        { "InfoContactUrl", restInformationSettings.ContactUrl},
                                        { "InfoContactEmail", restInformationSettings.ContactEmail},
                                        { "InfoLicenseUrl", restInformationSettings.LicenseUrl},
                                        { "InfoLicenseName", restInformationSettings.LicenseName},
                                        { "Host", localEnvironment?.WebServer ?? string.Empty},
                                        { "PortNumber", viewServicePort.HasValue ? Convert.ToString(viewServicePort.Value) : _viewApiPortNumberPlaceholder}
                                    };

            var endPoint = $"{Settings.Current.DefaultKey}{databaseUserName}";

            if (settings.DeploymentEnvironment != null)
            {
                buildTokenUpdates.Add("ConnectionString", GetConnectionString(settings, endPoint, true));
            }

            if (settings.ProjectEncryptionKey.IsNotEmpty())
            {
                var key = EncryptionUtil.Decrypt(settings.ProjectEncryptionKey, endPoint);
                buildTokenUpdates.Add("EncryptionKey", key);
            }

            AddJsonConfigFileTokenValuesForRestServiceEndpoints(settings, buildTokenUpdates);

            AddConfigFileTokenValuesForSoapWebServices(settings, buildTokenUpdates);

            AddConfigFileTokenValuesForGrpcWebServices(settings, buildTokenUpdates);

            // Runs after the other token helpers because it skips custom settings whose names are
            // already token keys; a setting named PortNumber, for example, is not emitted.
            AddConfigFileTokenValuesForViewElement(settings, buildTokenUpdates);

            AddConfigFileCorsOriginsForWebServices(settings, buildTokenUpdates);

            var appConfigDataUpdated = StringUtil.ReplaceTemplatePlaceholders(appConfigData, buildTokenUpdates);

            File.WriteAllText(Path.Combine(workingDirectory, "appsettings.json"), appConfigDataUpdated);
        }

        /// <summary>
        /// In test mode fills UnitTestRuntime with the assembly name
        /// &lt;CSharpProjectName&gt;-Project and its expected output path, such as
        /// &lt;workingDirectory&gt;\bin\Release\net472\Sales-Project.dll. These match the assembly
        /// name BuildLibraryProject passes to GetBuildProjectXml and the net472 target
        /// GetBuildProjectXml picks for test builds. Returns empty otherwise.
        /// </summary>
        private string AddRequiredConfigurationFileSetting(string workingDirectory, CSharpBuildSettings settings)
        {
            var unitTestRuntime = string.Empty;

            if (settings.TestMode)
            {
                var unitTestRuntimeTemplate = BuildTemplate.GetTemplate("UnitTestRuntime");

                unitTestRuntime = StringUtil.ReplaceTemplatePlaceholders(unitTestRuntimeTemplate,
                                                                         new Dictionary<string, string>
                                                                         {
                                                                             { "ProjectName", $"{settings.CSharpProjectName}-Project" },
                                                                             { "ProjectDllPath", Path.Combine(workingDirectory, "bin", settings.DebugMode ? "Debug" : "Release", "net472", $"{settings.CSharpProjectName}-Project.dll") }
                                                                         });
            }

            return unitTestRuntime;
        }

        /// <summary>
        /// Writes Properties\PublishProfiles\&lt;environment name&gt;.pubxml, the file that
        /// PublishProfile names in the project's publish properties. Local deployments get
        /// RemoteAgent with NTLM and empty credentials. Azure gets WMSVC, Basic authentication, the
        /// $-prefixed application name and the decrypted password. Other deployment types get only
        /// Configuration and ProjectGuid.
        /// </summary>
        private void CreatePublishProfiles(string workingDirectory, string databaseUserName, CSharpBuildSettings settings)
        {
            var publishProfileTemplate = BuildTemplate.GetTemplate("PublishProfile");

            var publishProfileTokenValues = new Dictionary<string, string>
                                            {
                                                { "Configuration", settings.DebugMode ? "Debug" : "Release" },
                                                { "ProjectGuid", Guid.NewGuid().ToString().ToUpper() }
                                            };

            // Add remote site details
            if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.Local)
            {
                var localDeploymentEnvironment = (LocalDeploymentEnvironment)settings.DeploymentEnvironment;

                publishProfileTokenValues.Add("MSDeployServiceUrl", localDeploymentEnvironment.WebServer);
                publishProfileTokenValues.Add("DeployIisAppPath", localDeploymentEnvironment.WebSite);
                publishProfileTokenValues.Add("MSDeployPublishMethod", "RemoteAgent");
                publishProfileTokenValues.Add("Username", string.Empty);
                publishProfileTokenValues.Add("Password", string.Empty);
                publishProfileTokenValues.Add("AuthenticationType", "NTLM");
            }
            else if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
            {
                var endPoint = $"{Settings.Current.DefaultKey}{databaseUserName}";

                var azureDeploymentEnvironment = (AzureEnvironment)settings.DeploymentEnvironment;

                var azureRemotePwd = EncryptionUtil.Decrypt(azureDeploymentEnvironment?.AzureRemotePassword ?? string.Empty, endPoint);

                publishProfileTokenValues.Add("MSDeployServiceUrl", azureDeploymentEnvironment.AzureApplicationName + ".scm.azurewebsites.net:443");
                publishProfileTokenValues.Add("DeployIisAppPath", settings.CSharpProjectName);
                publishProfileTokenValues.Add("MSDeployPublishMethod", "WMSVC");
                publishProfileTokenValues.Add("Username", "$" + azureDeploymentEnvironment.AzureApplicationName);
                publishProfileTokenValues.Add("Password", azureRemotePwd);
                publishProfileTokenValues.Add("AuthenticationType", "Basic");
            }

            var publishProfileData = StringUtil.ReplaceTemplatePlaceholders(publishProfileTemplate, publishProfileTokenValues);

            // CreateDirectory succeeds when the folder already exists, so repeated builds
            // overwrite the profile.
            Directory.CreateDirectory(Path.Combine(workingDirectory, "Properties", "PublishProfiles"));

            File.WriteAllText(Path.Combine(workingDirectory, "Properties", "PublishProfiles", settings.DeploymentEnvironment.Name + ".pubxml"), publishProfileData);
        }

        /// <summary>
        /// Writes Web.config from the WebConfig template. It requests the C# configuration tokens
        /// because ServiceEndpoints and EndpointBehaviors are read by indexer here.
        /// ConnectionString is always computed and dereferences DeploymentEnvironment, so a null
        /// environment throws. The port placeholder may stay in the file until SetViewApiPortNumber
        /// replaces it.
        /// </summary>
        private void CreateWebConfigFile(string workingDirectory, string groupName, string projectName, string databaseUserName, CSharpBuildSettings settings)
        {
            var buildTokenValues = CreateConfigFileTokenValues(settings, groupName, true);
            var viewElementParameters = CreateViewElementParameters(settings.DeploymentEnvironment);
            var viewElementMimeMaps = CreateViewElementMimeMapping(settings.DeploymentEnvironment);
            var webConfigTemplate = BuildTemplate.GetTemplate("WebConfig");

            var endPoint = $"{Settings.Current.DefaultKey}{databaseUserName}";

            var buildTokenUpdates = new Dictionary<string, string>
                                    {
                                        { "ProjectName", projectName },
                                        { "GroupName", groupName },
                                        { "SystemDate", settings.SystemDate },
                                        { "CurrencyCode", settings.CurrencyCode },
                                        { "CurrencySymbol", settings.CurrencySymbol },
                                        { "CurrencyDecimalCount", settings.CurrencyDecimalCount },
                                        { "SessionTimeout", settings.SessionTimeout },
                                        { "DefaultViewUrl", settings.DefaultViewUrl },
                                        { "ConnectionString", GetConnectionString(settings, endPoint, false) },
                                        { "DisableDatabaseInitialize", "true" }, // this is to prevent the schema from being checked/updated/removed when running during an automated build
                                        { "ClientEndPoints", buildTokenValues["ClientEndPoints"] },
                                        { "Soap11Bindings", buildTokenValues["Soap11Bindings"] },
                                        { "Soap12Bindings", buildTokenValues["Soap12Bindings"] },
                                        { "SystemDiagnostics", buildTokenValues["SystemDiagnostics"] },
                                        { "ServiceEndpoints", buildTokenValues["ServiceEndpoints"] },
                                        { "EndpointBehaviors", buildTokenValues["EndpointBehaviors"] },
                                        { "WebHttpBinding", buildTokenValues["WebHttpBinding"] },
                                        { "RestBehaviorExtension", buildTokenValues["RestBehaviorExtension"] },
                                        { "DebugMode", Convert.ToString(settings.DebugMode) },
                                        { "CustomErrorsMode", settings.DebugMode ? "Off" : "On" },
                                        { "SingleSignOnSettings", CreateWebSingleSignOnSettings(settings.UseSingleSignOn) },
                                        { "HTTPRuntimeSettings", CreateHttpRuntimeSettings(settings.ExecutionTimeout, settings.MaxRequestLength) },
                                        { "ViewElementWebConfigParameters", viewElementParameters},
                                        { "ViewElementMimeMaps", viewElementMimeMaps},
                                    };

            // Adds the REST information section tokens, which only Web.config uses.
            AddConfigFileTokenValuesForRestOrGrpcEndpoints(settings, buildTokenUpdates);

            AddConfigFileTokenValuesForRestServiceEndpoints(settings, buildTokenUpdates, groupName, projectName);

            if (settings.ProjectEncryptionKey.IsNotEmpty())
            {
                var key = EncryptionUtil.Decrypt(settings.ProjectEncryptionKey, endPoint);
                buildTokenUpdates.Add("EncryptionKey", key);
            }

            var webConfigData = StringUtil.ReplaceTemplatePlaceholders(webConfigTemplate, buildTokenUpdates);

            File.WriteAllText(Path.Combine(workingDirectory, "Web.config"), webConfigData);
        }

        /// <summary>
        /// With single sign-on the fragment turns on Windows authentication and impersonation and
        /// denies anonymous users, written as the ? wildcard; without it the authentication mode is
        /// None. Each line carries fixed indentation for the Web.config template.
        /// </summary>
        private string CreateWebSingleSignOnSettings(bool useSingleSignOn)
        {
            var singleSignOn = new StringBuilder();

            if (useSingleSignOn)
            {
                singleSignOn.AppendFormat($"    <authentication mode=\"Windows\" />{Environment.NewLine}");
                singleSignOn.AppendFormat($"    <identity impersonate=\"true\" />{Environment.NewLine}");
                singleSignOn.AppendFormat($"    <authorization>{Environment.NewLine}");
                singleSignOn.AppendFormat($"      <deny users=\"?\" />{Environment.NewLine}");
                singleSignOn.Append("    </authorization>");
            }
            else
            {
                singleSignOn.Append("    <authentication mode=\"None\" />");
            }

            return Convert.ToString(singleSignOn);
        }

        /// <summary>
        /// Builds one httpRuntime element, adding only the attributes whose values are non-empty.
        /// An executionTimeout of 300 with no upload limit gives &lt;httpRuntime
        /// enableVersionHeader="false" executionTimeout="300" /&gt; with four leading spaces.
        /// </summary>
        private string CreateHttpRuntimeSettings(string executionTimeout, string maximumUploadFileSize)
        {
            var httpRuntimeSettings = "    <httpRuntime enableVersionHeader=\"false\"";

            if (executionTimeout.IsNotEmpty())
            {
                httpRuntimeSettings += $" executionTimeout=\"{executionTimeout}\"";
            }
            if (maximumUploadFileSize.IsNotEmpty())
            {
                httpRuntimeSettings += $" maxRequestLength=\"{maximumUploadFileSize}\"";
            }

            httpRuntimeSettings += " />";

            return httpRuntimeSettings;
        }

        /// <summary>
        /// Attached to each forwarder only for one build; it relays that build's errors to the
        /// project's error event.
        /// </summary>
        private void ConsoleLogger_CompilationError(object sender, EventArgs e)
        {
            // The forwarder must raise a RenravelCompilationErrorEventArgs, or this cast throws.
            _renravelProject.RaiseErrorEvent((RenravelCompilationErrorEventArgs)e);
        }

        /// <summary>
        /// Returns an add element for the parameter only when both its name and value are
        /// non-empty, and an empty string otherwise; excludeNewLine drops the leading new line.
        /// </summary>
        private string CreateProjectConfigFileAppSetting(EnvironmentWebConfigParameter webConfigParameter, bool excludeNewLine)
        {
            if (webConfigParameter.ParameterName.IsNotEmpty() && webConfigParameter.ParameterValue.IsNotEmpty())
            {
                if (excludeNewLine)
                {
                    return $"    <add key=\"{webConfigParameter.ParameterName}\" value=\"{webConfigParameter.ParameterValue}\" />";
                }

                return $"{Environment.NewLine}    <add key=\"{webConfigParameter.ParameterName}\" value=\"{webConfigParameter.ParameterValue}\" />";
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills the chosen connection string template with the database and server names, plus the
        /// user name and decrypted password unless authentication is Windows. With
        /// useAppSettingPrefix, used for appsettings.json, backslashes in the server name are
        /// doubled for JSON, so SRV\SQL becomes SRV\\SQL; otherwise the name is unchanged.
        /// </summary>
        private string GetConnectionString(CSharpBuildSettings settings, string endPoint, bool useAppSettingPrefix = false)
        {
            var connectionStringName = GetConnectionStringTemplateName(settings, useAppSettingPrefix);

            var buildTokenValues = new Dictionary<string, string>
                                    {
                                        { "DatabaseName", settings.DeploymentEnvironment.DatabaseName },
                                        { "DatabaseServerName", settings.DeploymentEnvironment.DatabaseServerName?.Replace("\\", useAppSettingPrefix ? "\\\\" : "\\") ?? string.Empty }
                                    };

            if (settings.DeploymentEnvironment.DatabaseAuthenticationType != DatabaseAuthenticationType.Windows)
            {
                var pwd = EncryptionUtil.Decrypt(settings.DeploymentEnvironment?.EncryptedDatabasePassword ?? string.Empty, endPoint);
                buildTokenValues.Add("DatabaseUserName", settings.DeploymentEnvironment.DatabaseUserName);
                buildTokenValues.Add("DatabasePassword", pwd);
            }

            return StringUtil.ReplaceTemplatePlaceholders(connectionStringName, buildTokenValues);
        }

        /// <summary>
        /// Azure deployments always use the Azure SQL template. Otherwise Windows authentication
        /// picks the Windows template and anything else the SQL authentication template. The prefix
        /// selects the AppSettings-named variant, for example
        /// AppSettingsConnectionStringWindowsAuthentication.
        /// </summary>
        private string GetConnectionStringTemplateName(CSharpBuildSettings settings, bool useAppSettingPrefix = false)
        {
            var prefix = useAppSettingPrefix ? "AppSettings" : string.Empty;

            if (settings.DeploymentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
            {
                return BuildTemplate.GetTemplate(prefix + "ConnectionStringAzureSQLAuthentication");
            }

            if (settings.DeploymentEnvironment.DatabaseAuthenticationType == DatabaseAuthenticationType.Windows)
            {
                return BuildTemplate.GetTemplate(prefix + "ConnectionStringWindowsAuthentication");
            }

            return BuildTemplate.GetTemplate(prefix + "ConnectionStringSQLAuthentication");
        }

        /// <summary>
        /// Marker written into configuration when a local site's port is not yet known;
        /// SetViewApiPortNumber later replaces it in Web.config.
        /// </summary>
        private static readonly string _viewApiPortNumberPlaceholder = "$$$PortNumber$$$";
        /// <summary>
        /// Set once by the constructor; receives every compilation error raised by the builds.
        /// </summary>
        private readonly RenravelProject _renravelProject;
    }
}
