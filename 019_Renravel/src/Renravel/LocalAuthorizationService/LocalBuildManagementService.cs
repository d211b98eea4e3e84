/*
 * Implements the build-management operations of a WCF service by handing each call to static
 * utilities: builds go to MsBuildWrapperUtil, website creation and lookups go to
 * WebServerManagementUtil, and directory purging goes to FileSystemAccessServiceUtil. Because
 * IncludeExceptionDetailInFaults is set, exception details are returned to callers inside faults.
 */
using Renravel.Common.Utility;
using Renravel.LocalAuthorizationService.Api;
using Renravel.LocalAuthorizationService.Utility;
using System.ServiceModel;

namespace Renravel.LocalAuthorizationService
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class LocalBuildManagementService : ILocalBuildManagementService
    {
        #region ILocalBuildManagementService Members

        public ProjectBuildResult BuildProject(string projectFile, string target, string configuration)
        {
            return MsBuildWrapperUtil.BuildProject(projectFile, target, configuration);
        }

        /// <summary>
        /// Returns false without changing anything when the site already exists and true once
        /// creation finishes; exceptions from creation reach the caller as faults.
        /// </summary>
        public bool CreateWebSite(string webServer, string websiteName, string projectPath, string subject, string password)
        {
            if (WebServerManagementUtil.WebsiteExists(webServer, websiteName))
            {
                return false;
            }

            WebServerManagementUtil.CreateWebsite(webServer, websiteName, projectPath, subject, password);
            return true;
        }

        /// <summary>
        /// The existence check and the URL read each open their own server connection, and null is
        /// returned when the site is missing.
        /// </summary>
        public string RetrieveWebsiteUrl(string webServer, string websiteName)
        {
            // ReSharper disable once InvertIf
            if (WebServerManagementUtil.WebsiteExists(webServer, websiteName))
            {
                return WebServerManagementUtil.GetUrl(webServer, websiteName);
            }

            return null;
        }

        /// <summary>
        /// Gives null for a missing site, and also when GetPortNumber finds no binding.
        /// </summary>
        public int? RetrieveWebsitePortNumber(string webServer, string websiteName)
        {
            // ReSharper disable once InvertIf
            if (WebServerManagementUtil.WebsiteExists(webServer, websiteName))
            {
                return WebServerManagementUtil.GetPortNumber(webServer, websiteName);
            }

            return null;
        }

        public void PurgeDirectoryContents(string path)
        {
            FileSystemAccessServiceUtil.PurgeDirectoryContents(path, true, false);
        }

        #endregion
    }
}
