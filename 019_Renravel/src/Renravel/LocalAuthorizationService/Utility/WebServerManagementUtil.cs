/*
 * Manages IIS sites through ServerManager, opening a connection to the named server for each
 * public call and disposing it afterwards. Creating a site works in one connection. It picks a
 * physical path, takes the next port above every existing binding, and ensures an application pool
 * named after the site. It then adds the site, replaces its default binding with an HTTPS binding
 * using the certificate from CertificateUtility, and commits. URL and port lookups read the site's
 * first binding.
 */
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Web.Administration;

namespace Renravel.LocalAuthorizationService.Utility
{
    public static class WebServerManagementUtil
    {
        public static bool WebsiteExists(string webServer, string siteName)
        {
            using (var serverManager = ServerManager.OpenRemote(webServer))
            {
                // The code treats a missing site as a null from the Sites indexer.
                return serverManager.Sites[siteName] != null;
            }
        }

        public static void CreateWebsite(string webServer, string websiteName, string projectPath, string subject, string password)
        {
            // For example, a site named Demo gets the physical path c:\inetpub\Demo.
            CreateWebsite(webServer, websiteName, Path.Combine("c:\\inetpub", websiteName), projectPath, subject, password);
        }

        public static void CreateWebsite(string webServer, string websiteName, string physicalPath, string projectPath, string subject, string password)
        {
            using (var serverManager = ServerManager.OpenRemote(webServer))
            {
                // The port is chosen from the same configuration the new site is added to.
                CreateWebsite(serverManager, websiteName, physicalPath, FindNextAvailablePortNumber(serverManager), projectPath, subject, password);
            }
        }

        public static void CreateWebsite(string webServer, string websiteName, string physicalPath, int portNumber, string projectPath, string subject, string password)
        {
            using (var serverManager = ServerManager.OpenRemote(webServer))
            {
                CreateWebsite(serverManager, websiteName, physicalPath, portNumber, projectPath, subject, password);
            }
        }

        public static string GetUrl(string webServer, string siteName)
        {
            using (var serverManager = ServerManager.OpenRemote(webServer))
            {
                var site = serverManager.Sites[siteName];
                if (site != null)
                {
                    var binding = site.Bindings.FirstOrDefault();
                    if (binding != null)
                    {
                        return $"{binding.Protocol}://{webServer}:{binding.EndPoint.Port}/";
                    }
                }

                return null;
            }
        }

        public static int? GetPortNumber(string webServer, string siteName)
        {
            using (var serverManager = ServerManager.OpenRemote(webServer))
            {
                var site = serverManager.Sites[siteName];
                if (site != null)
                {
                    var binding = site.Bindings.FirstOrDefault();
                    if (binding != null)
                    {
                        return binding.EndPoint.Port;
                    }
                }

                return null;
            }
        }

        private static void CreateWebsite(ServerManager serverManager, string websiteName, string physicalPath, int portNumber, string projectPath, string subject, string password)
        {
            TryCreateApplicationPool(websiteName, serverManager);
            // Adding with a port gives the new site one http binding on that port.
            var site = serverManager.Sites.Add(websiteName, physicalPath, portNumber);
            site.ApplicationDefaults.ApplicationPoolName = websiteName;

            // Attach certificate
            var certificateHash = CertificateUtility.GenerateCertificate(projectPath, subject, password);
            // GenerateCertificate returns a hash on both of its paths, so this branch runs unless
            // it throws.
            if (certificateHash != null)
            {
                // Index 0 is the http binding just created; it is replaced with an https binding
                // for all addresses on the same port, using the certificate in the My store.
                site.Bindings.RemoveAt(0);
                site.Bindings.Add("*:" + portNumber + ":", certificateHash, "MY");
            }

            // Nothing is saved before this call, so if certificate generation throws, neither the
            // pool nor the site is persisted.
            serverManager.CommitChanges();
        }

        private static int FindNextAvailablePortNumber(ServerManager serverManager)
        {
            // Only IIS bindings are counted and null endpoints are skipped, e.g. ports 80, 443 and
            // 8080 give 8081.
            return serverManager.Sites.SelectMany(site => site.Bindings).Select(binding => binding.EndPoint).Where(endPoint => endPoint != null).Select(endPoint => endPoint.Port).Max() + 1;
        }

        private static void TryCreateApplicationPool(string appPoolName, ServerManager serverManager)
        {
            //have to check before create, otherwise will throw COMException
            var appPool = serverManager.ApplicationPools[appPoolName];
            if (appPool == null)
            {
                appPool = serverManager.ApplicationPools.Add(appPoolName);
                // An empty runtime version makes the pool run without managed code. An existing
                // pool of that name is left unchanged.
                appPool.ManagedRuntimeVersion = string.Empty;
                appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
            }
        }
    }
}
