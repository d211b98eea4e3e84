/*
 * Assembles the BuildOption for one build from three sources. The user settings give the build
 * mode and the trace log path. The deployment environment gives its values, with studio defaults
 * for some of them. The project definition gives the list of libraries.
 */
using System.Collections.Generic;
using Renravel.Common.Configuration;
using MiriRa.BoundedContext;
using MiriRa.Build;
using MiriRa.Configuration;
using MiriRa.Deployment;
using MiriRa.Project;

namespace Renravel.Build
{
    public partial class RenravelProject
    {
        /// <summary>
        /// The options one build runs with: the mode from the user settings, the values of the
        /// project's deployment environment (else the studio defaults), and every library built
        /// in full. A test build leaves the views out.
        /// </summary>
        private BuildOption PrepareBuildOption(RenravelBuild lastBuild, string type, IBuildContext projectBuildContext)
        {
            var userSettings = Settings.Current.UserSettings;
            var environment = DeploymentEnvironment;
            // The instance Equals is ordinal and case-sensitive, so "test" is not a test build. A
            // null type throws.
            var testMode = type.Equals("Test");
            // Without an environment, currency, session timeout and JSON length come from the
            // studio defaults. Request length, execution timeout, default view URL and the web
            // config values stay null, and single sign-on is off. SystemDate is "yyyy-MM-dd", or
            // empty when there is no date.
            var buildOption = new BuildOption
            {
                DebugMode = userSettings.BuildMode == ProjectBuildMode.Debug,
                TestMode = testMode,
                DatabaseMode = type.Equals("Database"),
                BuildEntity = true,
                BuildProcess = true,
                BuildView = !testMode,
                LibraryBuildOptions = new Dictionary<Renravel.Common.Identifiers.Identifier, LibraryBuildOption>(),
                SystemDate = environment?.SystemDate?.ToString("yyyy-MM-dd") ?? string.Empty,
                CurrencyCode = environment?.CurrencyCode ?? Settings.Current.DefaultCurrencyCode,
                CurrencySymbol = environment?.CurrencySymbol ?? Settings.Current.DefaultCurrencySymbol,
                CurrencyDecimalCount = environment?.CurrencyDecimalCount ?? Settings.Current.DefaultCurrencyDecimalCount,
                SessionTimeout = environment?.SessionTimeout ?? Settings.Current.DefaultSessionTimeout,
                MaxJsonLength = environment?.MaxJsonLength ?? Settings.Current.DefaultMaxJsonLength,
                MaxRequestLength = environment?.MaxRequestLength,
                ExecutionTimeout = environment?.ExecutionTimeout,
                UseSingleSignOn = environment != null && environment.UseSingleSignOn,
                DefaultViewUrl = environment != null ? DeploymentEnvironmentService.Current.RetrieveDefaultViewUrl(environment, projectBuildContext) : null,
                ViewElementWebConfigParameters = environment?.ViewElementWebConfigParameters,
                ViewElementWebConfigMimeMaps = environment?.ViewElementWebConfigMimeMaps
            };
            // Outside debug mode no trace log path is set.
            if (buildOption.DebugMode)
            {
                buildOption.DebuggingLogFilePath = userSettings.TracingLogFilePath;
            }

            // Entries are keyed by library Id, so a duplicate Id overwrites the earlier entry.
            // Processes always build; views build only outside test builds.
            foreach (var library in ProjectDefinition.Current.Libraries)
            {
                buildOption.LibraryBuildOptions[library.Id] = new LibraryBuildOption { BuildProcess = true, BuildView = !testMode };
            }
            return buildOption;
        }
    }
}
