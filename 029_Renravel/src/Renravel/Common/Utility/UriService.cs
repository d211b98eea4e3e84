/*
 * Fetches text from a location given as an absolute URI. Files and UNC shares are read through
 * FileSystemAccessService, and any other location is downloaded with WebClient.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;

namespace Renravel.Common.Utility
{
    [Singleton]
    public class UriService : IUriService
    {
        /// <summary>
        /// Resolved through ServiceFactory on each access rather than cached here.
        /// </summary>
        public static IUriService Current
        {
            [DebuggerStepThrough]
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ServiceFactory.Current.GetSingleton<IUriService>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetServiceContent(string location)
        {
            Uri uri;

            try
            {
                uri = new Uri(location);
            }
            catch (UriFormatException)
            {
                // Relative paths such as config.json fail to parse as a Uri and give null.
                return null;
            }

            try
            {
                if (uri.IsFile || uri.IsUnc)
                {
                    return FileSystemAccessService.Current.ReadAllText(location);
                }

                var client = new WebClient();
                return client.DownloadString(location);
            }
            catch (WebException exception)
            {
                // Only WebException is caught here; a failed web download is logged and gives
                // null.
                ExceptionLogger.LogException(exception, "Failed to load service content: {0}", uri);
                return null;
            }
        }
    }
}
