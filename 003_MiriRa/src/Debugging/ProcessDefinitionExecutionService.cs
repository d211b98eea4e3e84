/*
 * Runs a process definition inside a separate AppDomain against the project's compiled library in
 * the build output. ExecuteProcess builds the library path from the settings and the project's
 * group and name, has LoadDomain create the domain on first use, and creates a
 * ProcessExecutorProxy inside that domain, which runs the named process with the given debug port.
 * The domain is held in a field and reused across calls until PerformCleanup unloads it. A
 * NotSupportedException from the proxy triggers that unload before it is rethrown. Without a
 * project definition nothing runs and null is returned.
 */
using MiriRa.Process;
using System;
using System.IO;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Project;

namespace MiriRa.Debugging
{

    [SingletonAttribute]
    public class ProcessDefinitionExecutionService : IProcessDefinitionExecutionService
    {
        private readonly IFileSystemAccessService fileSystemAccessService;
        private readonly ISettings settings;
        /// <summary>
        /// Set by LoadDomain only while null and cleared by UnloadDomain, so later calls reuse the
        /// domain, and the configuration file chosen on the first call stays in effect until
        /// cleanup.
        /// </summary>
        private AppDomain domain;

        /// <summary>
        /// Resolves the shared instance from the service factory rather than building one.
        /// </summary>
        public static IProcessDefinitionExecutionService Current => ServiceFactory.Current.GetSingleton<IProcessDefinitionExecutionService>();

        public ProcessDefinitionExecutionService
                (
                    IFileSystemAccessService fileSystemAccessService,
                    ISettings settings
                )
        {
            this.fileSystemAccessService = fileSystemAccessService;
            this.settings = settings;
        }

        public ProcessExecutionResult ExecuteProcess(IProcessDefinition processDefinition, IProjectDefinition projectDefinition, int debugPort)
        {
            try
            {
                Guard.NullArgument(processDefinition, nameof(processDefinition));
                ProcessExecutionResult result = null;
                if (projectDefinition != null)
                {
                    // For group "Sales", project "Orders" and Debug mode this yields
                    // BuildPath/Test/Sales/Orders/Orders-Current/CSharp/Library/bin/Debug/net472,
                    // holding "Sales.Orders-Project.dll".
                    var debugFolder = Path.Combine(this.settings.BuildPath, "Test");
                    debugFolder = Path.Combine(debugFolder, projectDefinition.Group, projectDefinition.Name);
                    debugFolder = Path.Combine(debugFolder, projectDefinition.Name + "-Current");
                    debugFolder = Path.Combine(debugFolder, "CSharp", "Library");
                    if (this.settings.UserSettings.BuildMode == ProjectBuildMode.Debug)
                    {
                        debugFolder = Path.Combine(debugFolder, "bin", "Debug", "net472");
                    }
                    else
                    {
                        debugFolder = Path.Combine(debugFolder, "bin", "Release", "net472");
                    }
                    var assemblyFilename = projectDefinition.Group + "." + projectDefinition.Name + "-Project.dll";
                    var assemblyPath = Path.Combine(debugFolder, assemblyFilename);
                    Guard.State(!this.fileSystemAccessService.FileExists(assemblyPath), "Expected assembly for processing should exist");
                    this.LoadDomain(assemblyPath);

                    // The proxy class is instantiated from this same assembly's file inside the
                    // separate domain, so its Process call runs in that domain.
                    var type = typeof(ProcessExecutorProxy);
                    var processExecutor =
                            (ProcessExecutorProxy) (this.domain.CreateInstanceFromAndUnwrap(System.Reflection.Assembly.GetExecutingAssembly().Location,
                                                                                            type.FullName));

                    try
                    {
                        // The proxy receives the process's namespace and name, the library path
                        // and the project name, and locates the process from these.
                        result = processExecutor.Process(processDefinition.Namespace.Name, processDefinition.Name, assemblyPath, projectDefinition.Name, debugPort);
                    }
                    catch (NotSupportedException)
                    {
                        // Unloading clears the domain field, so the next ExecuteProcess builds a
                        // fresh domain.
                        this.PerformCleanup();
                        throw;
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                // Every failure, including the null-argument guard, is logged with the process and
                // project and then rethrown unchanged.
                ExceptionLogger.LogException(exception, "executing process [{0}] in project [{1}]", processDefinition, projectDefinition);
                throw;
            }
        }

        public void PerformCleanup()
        {
            try
            {
                this.UnloadDomain();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "performing cleanup");
                throw;
            }
        }

        private void UnloadDomain()
        {
            if (this.domain != null)
            {
                AppDomain.Unload(this.domain);
                // Clearing the field makes the next LoadDomain create a new domain instead of
                // using the unloaded one.
                this.domain = null;
            }
        }

        private void LoadDomain(string assemblyPath)
        {
            if (this.domain == null)
            {
                // Shadow copying runs copies of the assemblies, so the files in the build folder
                // are not locked. Base-directory probing is turned off, and the configuration is
                // read from the library's own ".config" file, e.g.
                // "Sales.Orders-Project.dll.config".
                var setup = new AppDomainSetup
                {
                        ShadowCopyFiles = "true",
                        DisallowApplicationBaseProbing = true,
                        ConfigurationFile = assemblyPath + ".config"
                };

                this.domain = AppDomain.CreateDomain("CustomAppDomain", null, setup);
            }
        }
    }
}
