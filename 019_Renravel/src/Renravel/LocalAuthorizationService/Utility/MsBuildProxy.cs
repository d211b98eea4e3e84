using System;
using System.Collections.Generic;
using Renravel.LocalAuthorizationService.Api;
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
            MsBuildWrapperUtil.RegisterMsBuild();

            var projectPath = projectFile;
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

            var buildParams = new BuildParameters(new Microsoft.Build.Evaluation.ProjectCollection())
            {
                Loggers = new ILogger[] { new ConsoleLogger(LoggerVerbosity.Detailed), logger },
                EnableNodeReuse = false
            };

            var buildRequestData = new BuildRequestData(projectPath, globalProperty, null, new[] { target }, null);
            var result = BuildManager.DefaultBuildManager.Build(buildParams, buildRequestData);
            return new ProjectBuildResult { BuildSuccessful = result.OverallResult == BuildResultCode.Success, BuildErrors = standardErrorMessages };
        }
    }
}
