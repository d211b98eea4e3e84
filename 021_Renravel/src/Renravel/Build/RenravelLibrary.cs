/*
 * Represents one library of a project during a build and produces the C# code for it.
 * GenerateLibraryCSharp builds one settings object from the project, the build and this library.
 * It then handles a process stage and a view stage, each chosen by the library's build options. A
 * stage either runs a chain of parser gateways over the library's intermediate folder or copies
 * the C# produced by the last build. Every parser gets its own error logger, and its errors are
 * passed to the owning project through HandleRenravelCompilationError. DeployWebsite writes web
 * content, assemblies and licenses into the web folder, then builds the web project from settings
 * taken from the build options and the project.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Build.ErrorLogging;
using Renravel.Common.Utility;
using Renravel.Common.Identifiers;
using MiriRa.Build;
using Microsoft.Build.Framework;
using MiriRa.Configuration;
using MiriRa.Process;
using MiriRa.Project;
using VelroLor.Grammar.Common.Configuration;
using VelroLor.Grammar.DataTransfer.Gateway;
using VelroLor.Grammar.ExternalProcess.Gateway;
using VelroLor.Grammar.View.Gateway;
using VelroLor.Grammar.Display.Gateway;
using VelroLor.Grammar.Language.Gateway;
using VelroLor.Grammar.Process.Gateway;
using MiriRa.BoundedContext;
using MiriRa.View;
using VelroLor.Grammar.ServiceProcess.Gateway;
using ProjectGeneration;
using IdentityTokenSettings = VelroLor.Grammar.Common.Configuration.IdentityTokenSettings;
using EntityClassificationSettings = VelroLor.Grammar.Common.Configuration.EntityClassificationSettings;

#endregion

namespace Renravel.Build
{
    public class RenravelLibrary
    {
        #region Private Fields

        /// <summary>
        /// Project that owns this library; it supplies most generation settings and receives every
        /// compilation error raised while this library is parsed.
        /// </summary>
        private readonly RenravelProject _renravelProject;
        private string _name;
        private string _id;
        private string _folder;
        private string _type;

        #endregion

        #region Constructor

        /// <summary>
        /// Type holds the string form of the definition's LibraryType, which later code compares
        /// against "Implementation". Id holds the raw identifier value, which GenerateLibraryCSharp
        /// turns back into an Identifier to look up this library's build options, so changing Id
        /// later changes which options are found.
        /// </summary>
        public RenravelLibrary(ILibraryDefinition libraryDefinition, string libraryFolder, RenravelProject renravelProject)
        {
            this.Folder = libraryFolder;
            _renravelProject = renravelProject;
            this.Name = libraryDefinition.Name;
            this.Id = libraryDefinition.Id.Value;
            this.Type = Convert.ToString(libraryDefinition.LibraryType);
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true only if every parser that ran returned true. Parse results are joined with
        /// the non-short-circuit &amp;, so a failing parser does not stop the ones after it but
        /// does turn the result false. If neither stage parses, for example when a stage is not
        /// rebuilt and there is no last build, nothing is done and the method returns true. Copy
        /// branches never affect the result.
        /// </summary>
        public bool GenerateLibraryCSharp(RenravelBuild renravelBuild, List<string> renravelProvidedQualifiedNames)
        {
            bool returnValue = true;

            // One settings object serves every parser in both stages. The copy branches use only
            // its OutputPath. The input path is the build's IL folder joined with the library
            // name. IsImplementation depends on this library's type, while WebBuild depends on the
            // project's type. Single sign-on is treated as off when the project has no deployment
            // environment, which avoids dereferencing null.
            var settings = new ParserSettings
                           {
                               InputPath = Path.Combine(renravelBuild.IlFolder, this.Name),
                               OutputPath = renravelBuild.CSharpFolder,
                               Project = new ProjectSettings
                                         {
                                             ProjectId = _renravelProject.Id,
                                             ProjectName = _renravelProject.Name,
                                             GroupName = _renravelProject.Group,
                                             RenravelProvidedFullyQualifiedNames = renravelProvidedQualifiedNames,
                                             LibraryName = this.Name
                                         },
                               Build = new BuildSettings
                                       {
                                           IsImplementation = (this.Type == "Implementation"),
                                           WebBuild = (_renravelProject.ProjectType == "Implementation"),
                                           UnitTestBuild = renravelBuild.IsUnitTestBuild,
                                           IsBatchProcessingEnabled = _renravelProject.UsesBatchProcessing,
                                           DebugBuild = renravelBuild.BuildOption.DebugMode
                                       },
                               IdentityToken = new IdentityTokenSettings
                                               {
                                                   QualifiedName = _renravelProject.IdentityModel,
                                                   UniqueIdentifier = _renravelProject.IdentityIdentifierProperty,
                                                   LoadBehavior = _renravelProject.IdentityLoadIdentifierBehavior,
                                                   LoadSystemBehavior = _renravelProject.IdentityLoadSystemIdentifierBehavior,
                                                   IsSingleSignOnEnabled = _renravelProject.DeploymentEnvironment != null && _renravelProject.DeploymentEnvironment.UseSingleSignOn,
                                                   IdentityName = _renravelProject.IdentityUsernameProperty,
                                                   LoadByIdentityBehavior = _renravelProject.IdentityLoadUsernameBehavior,
                                                   IsViewElementLevelSecurityEnabled = _renravelProject.IsViewElementLevelSecurityEnabled,
                                                   IsViewSecurityEnabled = _renravelProject.UsesAuthorization,
                                                   ModelType = _renravelProject.IdentityModelType,
                                                   LoadBehaviorInput = _renravelProject.IdentityLoadIdentifierInput,
                                                   LoadBehaviorOutput = _renravelProject.IdentityLoadIdentifierOutput,
                                                   LoadSystemBehaviorInput = _renravelProject.IdentityLoadSystemIdentifierInput,
                                                   LoadSystemBehaviorOutput = _renravelProject.IdentityLoadSystemIdentifierOutput,
                                                   LoadByIdentityBehaviorInput = _renravelProject.IdentityLoadUsernameInput,
                                                   LoadByIdentityBehaviorOutput = _renravelProject.IdentityLoadUsernameOutput,
                                                   UniqueIdentifierType = _renravelProject.IdentityIdentifierPropertyType,
                                                   GetSecurityGroupsBehavior = _renravelProject.IdenityGetSecurityGroupsBehavior,
                                                   GetSecurityGroupsBehaviorInput = _renravelProject.IdentityGetSecurityGroupsInput,
                                                   GetSecurityGroupsBehaviorOutput = _renravelProject.IdentityGetSecurityGroupsOutput,
                                                   IsDefaultUser = _renravelProject.IsDefaultUser
                                               },
                               EntityClassification = new EntityClassificationSettings
                                                      {
                                                          UiEntities = _renravelProject.UiEntities,
                                                          EventEntities = _renravelProject.EventEntities,
                                                          ReadOnlyEntities = _renravelProject.ReadOnlyEntities
                                                      },
                               ServiceSettings = new ServiceSettings
                                                 {
                                                     RequiresGrpcExposureSupport = ProcessDefinitionService.Current.HasGrpcServiceEndpoints(renravelBuild.ProjectBuildContext),
                                                     RequiresRestExposureSupport = ProcessDefinitionService.Current.HasRestServiceEndpoints(renravelBuild.ProjectBuildContext),
                                                     ServiceModels = renravelBuild.ServiceModels
                                                 },
                               ViewElementSettings = _renravelProject.GetViewElementSettings(renravelBuild)
                           };

            // The process stage and the view stage are decided independently. One of them can be
            // regenerated while the other is copied from the last build.
            var buildOption = renravelBuild.BuildOption.LibraryBuildOptions[Identifier.Create(this.Id)];

            // If the process stage is to be rebuilt but the input folder does not exist, no parser
            // runs and nothing is copied either. This is because the copy branch is only the else
            // of BuildProcess.
            if (buildOption.BuildProcess)
            {
                if (FileSystemAccessService.Current.DirectoryExists(settings.InputPath))
                {
                    // ExternalProcessParser
                    var processLogger = new CompilationErrorLogger();
                    // The handler is attached before the logger is registered with the parser, so
                    // errors raised during Parse reach the project. It is detached afterwards, so
                    // this logger no longer calls back into the library.
                    processLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var externalProcessParser = new ExternalProcessParserGateway();
                    externalProcessParser.RegisterLogger(processLogger);
                    try
                    {
                        // returnValue is still true at this point, so the base classes are written
                        // only when the external process parse itself succeeded. The later parsers
                        // run whether or not it did.
                        returnValue = returnValue & externalProcessParser.Parse(settings);

                        if (returnValue)
                        {
                            externalProcessParser.WriteBaseClasses(settings);
                        }
                    }
                    finally
                    {
                        // Unregistering in finally leaves the gateway without a logger even when
                        // Parse or WriteBaseClasses throws.
                        externalProcessParser.UnregisterLogger();
                    }

                    processLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // ProcessParser
                    processLogger = new CompilationErrorLogger();
                    // Each parser gets a fresh logger with the same handler, so error routing
                    // never depends on which parser ran before.
                    processLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var processParser = new ProcessParserGateway();
                    processParser.RegisterLogger(processLogger);
                    try
                    {
                        returnValue = returnValue & processParser.Parse(settings);
                    }
                    finally
                    {
                        processParser.UnregisterLogger();
                    }

                    processLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // ServiceProcessParser
                    processLogger = new CompilationErrorLogger();
                    processLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var serviceProcessParser = new ServiceProcessParserGateway();
                    serviceProcessParser.RegisterLogger(processLogger);
                    try
                    {
                        returnValue = returnValue & serviceProcessParser.Parse(settings);
                    }
                    finally
                    {
                        serviceProcessParser.UnregisterLogger();
                    }

                    processLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // DataTransferProcessParser
                    processLogger = new CompilationErrorLogger();
                    processLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var dataTransferParser = new DataTransferParserGateway();
                    dataTransferParser.RegisterLogger(processLogger);
                    try
                    {
                        returnValue = returnValue & dataTransferParser.Parse(settings);
                    }
                    finally
                    {
                        dataTransferParser.UnregisterLogger();
                    }

                    processLogger.DetachErrorHandler(this.HandleRenravelCompilationError);
                }
            }
            // Copy Process CS
            else if (renravelBuild.LastGraphitBuild != null)
            {
                // The pattern matches only the folder named exactly after this library, so the
                // output of other libraries is never copied here.
                foreach (var csharpLibraryPath in Directory.GetDirectories(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, this.Name))
                {
                    // Copy Process
                    var libraryName = Path.GetFileName(csharpLibraryPath);

                    // The source and target are both built from the matched folder name. For a
                    // library named Sales, files go from the last build's library folder under
                    // Sales into OutputPath/Library/Sales, one subfolder at a time.
                    var libraryFolderPath = Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, libraryName);
                    var processFolderPath = Path.Combine(settings.OutputPath, "Library", libraryName);
                    
                    // Each subfolder is copied only if it exists in the last build, so a library
                    // without, for example, services simply skips that copy.
                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "Process")))
                    {
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "Process"), Path.Combine(processFolderPath, "Process"));
                    }

                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "Service")))
                    {
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "Service"), Path.Combine(processFolderPath, "Service"));
                    }

                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "ExternalProcess")))
                    {
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "ExternalProcess"), Path.Combine(processFolderPath, "ExternalProcess"));
                    }

                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "DataTransfer")))
                    {
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "DataTransfer"), Path.Combine(processFolderPath, "DataTransfer"));
                    }

                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "View")))
                    {
                        // Unlike the other subfolders, View is copied with two extra arguments:
                        // false and a predicate that matches any path containing "Process". When
                        // the view stage is not rebuilt, the view-stage copy below copies View
                        // again without these arguments.
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "View"), Path.Combine(processFolderPath, "View"), false, path => path.Contains("Process"));
                    }

                    if (FileSystemAccessService.Current.DirectoryExists(Path.Combine(libraryFolderPath, "Query")))
                    {
                        FileSystemAccessService.Current.CopyFiles(Path.Combine(libraryFolderPath, "Query"), Path.Combine(processFolderPath, "Query"));
                    }
                }
            }

            // The view stage runs even when process parsers have failed. Its results are and-ed
            // into the same returnValue. The parsers run in a fixed sequence: view element, view,
            // view process, display, then language.
            if (buildOption.BuildView)
            {
                if (FileSystemAccessService.Current.DirectoryExists(settings.InputPath))
                {
                    var viewLogger = new CompilationErrorLogger();
                    viewLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var viewElementParser = new ViewElementParserGateway();
                    viewElementParser.RegisterLogger(viewLogger);
                    try
                    {
                        returnValue = returnValue & viewElementParser.Parse(settings);
                    }
                    finally
                    {
                        viewElementParser.UnregisterLogger();
                    }

                    viewLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // ViewParser
                    viewLogger = new CompilationErrorLogger();
                    viewLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var viewParser = new ViewParserGateway();
                    viewParser.RegisterLogger(viewLogger);
                    try
                    {
                        returnValue = returnValue & viewParser.Parse(settings);
                    }
                    finally
                    {
                        viewParser.UnregisterLogger();
                    }

                    viewLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // ViewProcessParser
                    viewLogger = new CompilationErrorLogger();
                    viewLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var viewProcessParser = new ViewProcessParserGateway();
                    viewProcessParser.RegisterLogger(viewLogger);
                    try
                    {
                        returnValue = returnValue & viewProcessParser.Parse(settings);
                    }
                    finally
                    {
                        viewProcessParser.UnregisterLogger();
                    }

                    viewLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // DisplayParser
                    viewLogger = new CompilationErrorLogger();
                    viewLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var displayParser = new DisplayParserGateway();
                    displayParser.RegisterLogger(viewLogger);
                    try
                    {
                        returnValue = returnValue & displayParser.Parse(settings);
                    }
                    finally
                    {
                        displayParser.UnregisterLogger();
                    }

                    viewLogger.DetachErrorHandler(this.HandleRenravelCompilationError);

                    // LanguageParser
                    viewLogger = new CompilationErrorLogger();
                    viewLogger.AttachErrorHandler(this.HandleRenravelCompilationError);

                    var languageParser = new LanguageParserGateway();
                    languageParser.RegisterLogger(viewLogger);
                    try
                    {
                        returnValue = returnValue & languageParser.Parse(settings);
                    }
                    finally
                    {
                        languageParser.UnregisterLogger();
                    }

                    viewLogger.DetachErrorHandler(this.HandleRenravelCompilationError);
                }
            }
            // Copy View CS
            else if (!renravelBuild.IsUnitTestBuild && renravelBuild.LastGraphitBuild != null)
            {
                // Copying view output also requires that this is not a unit test build, a
                // condition the process copy does not have. The directory search again matches
                // only the folder named exactly after this library.
                foreach (var csharpLibraryPath in Directory.GetDirectories(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, this.Name))
                {
                    // Copy View
                    var libraryName = Path.GetFileName(csharpLibraryPath);

                    // Here the paths already end in View, so the source
                    // OutputPath/Library/<name>/View mirrors the last build's layout.
                    var libraryFolderPath = Path.Combine(renravelBuild.LastGraphitBuild.CSharpLibraryFolder, libraryName, "View");
                    var viewFolderPath = Path.Combine(settings.OutputPath, "Library", libraryName, "View");

                    if (FileSystemAccessService.Current.DirectoryExists(libraryFolderPath))
                    {
                        FileSystemAccessService.Current.CopyFiles(libraryFolderPath, viewFolderPath);
                    }

                    //Copy Controller
                    var libraryWebFolderPath = Path.Combine(renravelBuild.LastGraphitBuild.CSharpFolder, "Web", "Controllers", libraryName);
                    // Controllers and static content come from the last build's C# folder, not
                    // from its library folder. Controllers are kept per library name, while the
                    // content target is shared, so every library copies into the same
                    // wwwroot/Content folder.
                    var webFolderPath = Path.Combine(settings.OutputPath, "Web", "Controllers", libraryName);
                    var libraryWebContentFolderPath = Path.Combine(renravelBuild.LastGraphitBuild.CSharpFolder, "Web", "wwwroot", "Content");
                    var webContentFolderPath = Path.Combine(settings.OutputPath, "Web", "wwwroot", "Content");

                    // Web files are copied only for projects whose type is "Implementation", the
                    // same test that sets WebBuild in the parser settings.
                    if (_renravelProject.ProjectType == "Implementation")
                    {
                        if (FileSystemAccessService.Current.DirectoryExists(libraryWebFolderPath))
                        {
                            FileSystemAccessService.Current.CopyFiles(libraryWebFolderPath, webFolderPath);
                        }

                        if (FileSystemAccessService.Current.DirectoryExists(libraryWebContentFolderPath))
                        {
                            FileSystemAccessService.Current.CopyFiles(libraryWebContentFolderPath, webContentFolderPath);
                        }
                    }
                }
            }

            // True when no parser ran or every parser that ran returned true.
            return returnValue;
        }

        /// <summary>
        /// Writes preview web content into the build's C# web folder, with third-party files placed
        /// under wwwroot/Content/thirdParty. Unlike GenerateWebContent, it does not copy
        /// assemblies, external references or license files.
        /// </summary>
        public void GeneratePreviewContent(RenravelBuild renravelBuild, IViewElementContainerDefinition previewDefinition, IEnumerable<RenravelLibrary> resourceProviderLibraries)
        {
            string webFolderPath = renravelBuild.CSharpWebFolder;
            string thirdPartyFolderPath = Path.Combine(webFolderPath, "wwwroot", "Content", "thirdParty");

            BuildService.Current.GeneratePreviewWebContent(webFolderPath, thirdPartyFolderPath, renravelBuild.BuildOption, renravelBuild.ProjectBuildContext, previewDefinition);
        }

        /// <summary>
        /// The result comes only from BuildWebProject, because returnValue starts as true. Web
        /// content generation returns nothing, so problems there can surface only as exceptions,
        /// which stop the method before the project is built.
        /// </summary>
        public bool DeployWebsite(RenravelBuild renravelBuild, IEnumerable<RenravelLibrary> resourceProviderLibraries)
        {
            bool returnValue = true;

            string webFolderPath = renravelBuild.CSharpWebFolder;

            // Passing null as the preview definition makes GenerateWebContent also copy the
            // external references, which it skips for previews.
            this.GenerateWebContent(renravelBuild, webFolderPath, resourceProviderLibraries, null);

            // Most values come from the build options. The deployment environment and the
            // encryption key come from the project, and the service and reference definitions come
            // from the build.
            var webBuildSettings =
                new CSharpBuildSettings
                {
                    CSharpProjectName = this.Name,
                    TestMode = renravelBuild.BuildOption.TestMode,
                    DatabaseMode = renravelBuild.BuildOption.DatabaseMode,
                    DebugMode = renravelBuild.BuildOption.DebugMode,
                    DebuggingLogFilePath = renravelBuild.BuildOption.DebuggingLogFilePath,
                    BuildEntity = renravelBuild.BuildOption.BuildEntity,
                    DeploymentEnvironment = _renravelProject.DeploymentEnvironment,
                    ProjectEncryptionKey = _renravelProject.ProjectEncryptionKey,
                    SoapServiceProcessDefinitions = renravelBuild.SoapServiceProcessDefinitions,
                    ExternalReferenceDefinitions = renravelBuild.ExternalReferenceDefinitions,
                    RestServiceProcessDefinitions = renravelBuild.RestServiceProcessDefinitions,
                    RestServiceReferenceDefinitions = renravelBuild.RestServiceReferenceDefinitions,
                    GrpcServiceProcessDefinitions = renravelBuild.GrpcServiceProcessDefinitions,
                    GrpcServiceReferenceDefinitions = renravelBuild.GrpcServiceReferenceDefinitions,
                    GrpcServiceEndPoints = renravelBuild.GrpcServiceEndPoints,
                    RestServiceEndPoints = renravelBuild.RestServiceEndpoints,
                    SystemDate = renravelBuild.BuildOption.SystemDate,
                    CurrencyCode = renravelBuild.BuildOption.CurrencyCode,
                    CurrencySymbol = renravelBuild.BuildOption.CurrencySymbol,
                    CurrencyDecimalCount = renravelBuild.BuildOption.CurrencyDecimalCount,
                    SessionTimeout = renravelBuild.BuildOption.SessionTimeout,
                    DefaultViewUrl = renravelBuild.BuildOption.DefaultViewUrl,
                    UseSingleSignOn = renravelBuild.BuildOption.UseSingleSignOn,
                    MaxRequestLength = renravelBuild.BuildOption.MaxRequestLength,
                    ExecutionTimeout = renravelBuild.BuildOption.ExecutionTimeout,
                    MaxJsonLength = renravelBuild.BuildOption.MaxJsonLength,
                    ViewElementWebConfigParameters = renravelBuild.BuildOption.ViewElementWebConfigParameters,
                    ViewElementWebConfigMimeMaps = renravelBuild.BuildOption.ViewElementWebConfigMimeMaps
                };

            // The C# project name in the settings is this library's name. The group, name, id and
            // folder passed alongside it are the project's.
            returnValue = returnValue & new ProjectGenerator(_renravelProject).BuildWebProject(webFolderPath, _renravelProject.Group, _renravelProject.Name, _renravelProject.Id, webBuildSettings, _renravelProject.Folder);

            return returnValue;
        }

        /// <summary>
        /// Order of work: generate the web content, copy the core web DLLs into Resources/Assembly,
        /// copy external references when this is not a preview, write the project license when
        /// there is one, and in debug mode copy the debugging license. The debugging license goes
        /// into the same assembly folder.
        /// </summary>
        private void GenerateWebContent(RenravelBuild renravelBuild, string webFolderPath, IEnumerable<RenravelLibrary> resourceProviderLibraries, IViewElementContainerDefinition previewDefinition)
        {
            string thirdPartyFolderPath = Path.Combine(webFolderPath, "wwwroot", "Content", "thirdParty");
            BuildService.Current.GenerateWebContent(webFolderPath, thirdPartyFolderPath, renravelBuild.BuildOption, renravelBuild.ProjectBuildContext, previewDefinition);

            //Copy Assembly
            string resourceFolderPath = Path.Combine(webFolderPath, "Resources");
            string assemblyFolderPath = Path.Combine(resourceFolderPath, "Assembly");
            // The core web DLLs are taken from a folder under the running application's base
            // directory, so they must be installed next to the tool.
            string coreWebDllFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.CoreWebDllDirectoryName);
            FileSystemAccessService.Current.CopyFiles(coreWebDllFolderPath, assemblyFolderPath);

            // External references are copied only for a full deployment. A non-null preview
            // definition skips them.
            if (previewDefinition == null)
            {
                //Copy Nuget packages
                _renravelProject.CopyExternalReferences(resourceFolderPath, renravelBuild.ExternalReferenceDefinitions.ToList());
            }

            // The license is held as a base64 string and written as bytes to Resources/License
            // under the configured file name. Nothing is written when the content is empty.
            if (ProjectDefinition.Current.ProjectLicenseContent.IsNotEmpty())
            {
                string outputLicenseFilePath = Path.Combine(Path.Combine(resourceFolderPath, @"License"), Settings.Current.ProjectLicenseFileName);
                FileSystemAccessService.Current.WriteFileBytesFromBase64String(outputLicenseFilePath, ProjectDefinition.Current.ProjectLicenseContent, true);
            }

            // The debugging license is copied only in debug mode, and only if it exists in the
            // application's base directory. It is given a different configured name in the output.
            // If it is missing, the step is skipped without an error.
            if (renravelBuild.BuildOption.DebugMode)
            {
                //Copy Debugging License
                string debuggingLicenseFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.RenravelLicenseName);
                if (FileSystemAccessService.Current.FileExists(debuggingLicenseFilePath))
                {
                    string outputDebuggingLicenseFilePath = Path.Combine(assemblyFolderPath, Settings.Current.DebuggingInstrumentationDllLicenseName);
                    FileSystemAccessService.Current.CopyFile(debuggingLicenseFilePath, outputDebuggingLicenseFilePath);
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every logger in this class uses this handler. The event args must be
        /// RenravelCompilationErrorEventArgs, otherwise the cast throws InvalidCastException.
        /// </summary>
        private void HandleRenravelCompilationError(object sender, EventArgs eventArgs)
        {
            _renravelProject.RaiseErrorEvent((RenravelCompilationErrorEventArgs)eventArgs);
        }

        #endregion
    }
}
