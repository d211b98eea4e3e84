/*
 * Wraps MSBuild use for the service. BuildProject delegates to MsBuildProxy and always resets the
 * default build manager's caches, whether the build returns or throws, so the next build evaluates
 * projects from disk again. RegisterMsBuild picks an MSBuild installation once per process, taking
 * Mono's bundled copy, a Build Tools instance or the locator's default.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Renravel.LocalAuthorizationService.Api;
using Microsoft.Build.Execution;
using Microsoft.Build.Locator;

namespace Renravel.LocalAuthorizationService.Utility
{
    public static class MsBuildWrapperUtil
    {
        public static ProjectBuildResult BuildProject(string projectFile, string target, string configuration)
        {
            try
            {
                return MsBuildProxy.BuildProject(projectFile, target, configuration);
            }
            finally
            {
                BuildManager.DefaultBuildManager.ResetCaches();
            }
        }

        public static void RegisterMsBuild()
        {
            // This guard makes the several calls made from Main, the service and the proxy safe to
            // repeat.
            if (MSBuildLocator.IsRegistered)
            {
                return;
            }

            // Mono has no Visual Studio instances to query (the query uses COM); it ships its own MSBuild with xbuild.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // For example, a runtime directory of /usr/lib/mono/4.5 gives
                // /usr/lib/mono/4.5/../xbuild/14.0/bin.
                MSBuildLocator.RegisterMSBuildPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "xbuild", "14.0", "bin"));

                // Its Microsoft.Build can't import by wildcard (the NuGet ImportBefore/ImportAfter folders of its targets).
                foreach (var wildcardImport in new[] { "ImportByWildcardBeforeMicrosoftCommonProps", "ImportByWildcardAfterMicrosoftCommonProps", "ImportByWildcardBeforeMicrosoftCommonTargets", "ImportByWildcardAfterMicrosoftCommonTargets" })
                {
                    // Setting these properties to "false" through the environment turns off those
                    // imports for every build in this process.
                    Environment.SetEnvironmentVariable(wildcardImport, "false");
                }

                return;
            }

            // Takes the first instance whose name contains "Visual Studio Build Tools"; when none
            // does, RegisterDefaults lets the locator choose.
            var instance = MSBuildLocator.QueryVisualStudioInstances().FirstOrDefault(studioInstance => studioInstance.Name.Contains("Visual Studio Build Tools"));
            if (instance != null)
            {
                MSBuildLocator.RegisterInstance(instance);
            }
            else
            {
                MSBuildLocator.RegisterDefaults();
            }
        }
    }
}
