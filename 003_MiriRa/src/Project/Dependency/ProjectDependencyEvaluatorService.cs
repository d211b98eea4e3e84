/*
 * Reads the product identifier and license state of a project from the core library. Each call
 * creates a fresh application domain and builds the proxy inside it. The proxy runs there and the
 * domain is unloaded afterwards, so the loaded assembly never stays in this process's main domain.
 * The identifier path loads the library from the application's own core folder. The license path
 * first copies that folder to a temporary directory, writes the project's license file into the
 * copy, loads from there, and deletes the copy at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Configuration;
using MiriRa.Project.Dependency.Interface;

namespace MiriRa.Project.Dependency
{
	[SingletonAttribute]
	public class ProjectDependencyEvaluatorService : IProjectDependencyEvaluatorService
	{
        /// <summary>
        /// Resolves the shared instance from ServiceFactory; the class is marked as a singleton.
        /// </summary>
        public static IProjectDependencyEvaluatorService Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            [DebuggerStepThrough]
            get => ServiceFactory.Current.GetSingleton<IProjectDependencyEvaluatorService>();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string DetermineProductIdentifier(IProjectDefinition projectDefinition)
        {
	        try
	        {
		        // A new domain is made for each call. The finally block below unloads it even when
		        // creating the proxy or loading the assembly throws.
		        var domain = CreateDomain();
                string productIdentifier = null;

                try
                {
	                var dependencyEvaluatorType = typeof(ProjectDependencyEvaluatorProxy);
                    // The proxy is created inside the new domain and comes back as a remote
                    // reference, so its LoadFrom runs there and not here.
                    var dependencyEvaluatorProxy = (ProjectDependencyEvaluatorProxy)domain.CreateInstanceAndUnwrap(dependencyEvaluatorType.Assembly.FullName, dependencyEvaluatorType.FullName);
                    // Loads from the application's core folder under the net472 subfolder; no
                    // license file is written for this path.
                    var dependencyAssemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.CoreDllDirectoryName, "net472", Settings.Current.CoreSystemDllName);

                    productIdentifier = dependencyEvaluatorProxy.LoadProductIdentifier(projectDefinition.Group, projectDefinition.Name, projectDefinition.Id.Value, dependencyAssemblyPath);
                }
                finally
                {
                    DestroyDomain(domain);
                }

                return productIdentifier;
	        }
	        catch (Exception exception)
	        {
		        ExceptionLogger.LogException(exception, $"loading product identifier for [{projectDefinition}]");
		        throw;
	        }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DetermineProjectLicenseRemainingDays(IProjectDefinition projectDefinition, string projectLicenseContent)
        {
	        try
	        {
		        ProjectDependencyResult result = DetermineProjectLicense(projectDefinition, projectLicenseContent);

		        // A null result gives 0. Otherwise the value is 0 unless the library reported an
		        // evaluation license with a day count, for example 14.
		        if (result != null)
		        {
			        return result.RemainingEvaluationDays;
                }

		        return 0;
	        }
	        catch (Exception exception)
	        {
		        ExceptionLogger.LogException(exception, $"loading project license for product [{projectDefinition.Id.Value}]");
		        throw;
	        }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectDependencyResult DetermineProjectLicense(IProjectDefinition projectDefinition)
        {
	        try
	        {
		        // Uses the license content stored on the project definition itself.
		        return DetermineProjectLicense(projectDefinition, projectDefinition.ProjectLicenseContent);
	        }
	        catch (Exception exception)
	        {
		        ExceptionLogger.LogException(exception, $"loading project license for product [{projectDefinition}]");
		        throw;
	        }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProjectDependencyResult DetermineProjectLicense(IProjectDefinition projectDefinition, string projectLicenseContent)
        {
	        var domain = CreateDomain();

            // A GUID-named temporary folder gives each call its own copy of the core folder, so
            // the license file written below goes into the copy and not the application directory.
            string temporaryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	        FileSystemAccessService.Current.CopyFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.CoreDllDirectoryName), temporaryPath);

	        // The content is base64 text, decoded to bytes and written next to the copied assembly
	        // under net472. With empty content the copy is loaded without a license file.
	        if (projectLicenseContent.IsNotEmpty())
	        {
		        FileSystemAccessService.Current.WriteFileBytesFromBase64String(Path.Combine(temporaryPath, "net472", Settings.Current.ProjectLicenseFileName), projectLicenseContent);
            }

            ProjectDependencyResult result = null;

	        try
	        {
		        var dependencyEvaluatorType = typeof(ProjectDependencyEvaluatorProxy);
		        var dependencyEvaluatorProxy = (ProjectDependencyEvaluatorProxy)domain.CreateInstanceAndUnwrap(dependencyEvaluatorType.Assembly.FullName, dependencyEvaluatorType.FullName);
                var dependencyAssemblyPath = Path.Combine(temporaryPath, "net472", Settings.Current.CoreSystemDllName);

                // ProjectDependencyResult is serializable, so it returns to this domain as a copy
                // that stays usable after the other domain unloads.
                result = dependencyEvaluatorProxy.LoadProjectLicense(projectDefinition.Group, projectDefinition.Name, projectDefinition.Id.Value, dependencyAssemblyPath);
            }
	        finally
	        {
		        // Unloads the domain, then deletes the temporary copy; this runs whether or not
		        // loading threw.
		        DestroyDomain(domain);
		        FileSystemAccessService.Current.RemoveDirectory(temporaryPath);
	        }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppDomain CreateDomain()
        {
	        // Shadow copying makes the new domain load assemblies from a cached copy rather than
	        // directly from their original files.
	        var directorySetup = new AppDomainSetup { ShadowCopyFiles = "true" };
	        return AppDomain.CreateDomain("ProjectDependencyAppDomain", null, directorySetup);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DestroyDomain(AppDomain domain)
        {
	        // Accepts null and then does nothing.
	        if (domain != null)
	        {
		        AppDomain.Unload(domain);
	        }
        }
    }
}
