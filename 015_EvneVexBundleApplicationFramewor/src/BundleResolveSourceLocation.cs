/*
 * Mutable holder for replacement source locations and proxy credentials that a source-resolution
 * handler can fill in.
 */
namespace EvneVex.BundleApplicationFramework
{
    public class BundleResolveSourceLocation
    {
        public string NewDownloadSource { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyUserPassword { get; set; }

        public string NewLocalSource { get; set; }
    }
}
