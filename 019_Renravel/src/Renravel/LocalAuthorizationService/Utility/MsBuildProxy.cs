/*
 * Builds one target of a project file through the MSBuild API and reports the outcome. The
 * Configuration global property is set from the caller. Error events are sent through
 * StringLoggerEventRedirector into a list that becomes BuildErrors. The result carries overall
 * success and those errors, while a ConsoleLogger echoes detailed output.
 */
using System;
using System.Collections.Generic;
using Renravel.LocalAuthorizationService.Api;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;

namespace Renravel.LocalAuthorizationService.Utility
{
    [Serializable]
    public class MsBuildProxy
    {
        public static ProjectBuildResult BuildProject(string projectFile, string target, string configuration)
        {
            // Registration is repeated here; it does nothing once a location is registered.
            MsBuildWrapperUtil.RegisterMsBuild();

            var projectPath = projectFile;
            // Only Configuration is overridden; every other property keeps the project's own
            // defaults.
            var globalProperty = new Dictionary<string, string>
            {
                { "Configuration", configuration }
            };

            var standardErrorMessages = new List<CSharpErrorMessage>();
            var logger = new ConfigurableForwardingLogger
            {
                BuildEventRedirector = new StringLoggerEventRedirector(standardErrorMessages),
                Verbosity = LoggerVerbosity.Detailed
            };

            var projectCollection = new Microsoft.Build.Evaluation.ProjectCollection();
            // Disabling node reuse stops MSBuild worker nodes from staying alive after the build
            // finishes.
            var buildParams = new BuildParameters(projectCollection)
            {
                // Mono's Microsoft.Build has no working ConfigurableForwardingLogger (its Initialize throws NotImplementedException).
                Loggers = new ILogger[] { new ConsoleLogger(LoggerVerbosity.Detailed), Type.GetType("Mono.Runtime") != null ? new ErrorForwardingLogger(logger.BuildEventRedirector) : (ILogger)logger },
                EnableNodeReuse = false
            };

            // The project is opened first: Mono's Microsoft.Build evaluates a project named only by its path as an empty one.
            var buildRequestData = new BuildRequestData(new ProjectInstance(ProjectRootElement.Open(projectPath), globalProperty, null, projectCollection), new[] { target });
            // Runs synchronously on the shared default build manager; MsBuildWrapperUtil resets
            // its caches afterwards.
            var result = BuildManager.DefaultBuildManager.Build(buildParams, buildRequestData);
            // Success means OverallResult is Success; the error list is the one the redirector
            // filled during the build.
            return new ProjectBuildResult { BuildSuccessful = result.OverallResult == BuildResultCode.Success, BuildErrors = standardErrorMessages };
        }
    }
}
