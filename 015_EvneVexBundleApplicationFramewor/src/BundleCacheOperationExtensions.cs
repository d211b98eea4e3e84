/*
 * Maps a native cache operation to BundleCacheOperation; only Copy, Download and Extract are
 * handled, and any other value throws ArgumentOutOfRangeException.
 */
using System;
using NativeCacheOperation = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.CacheOperation;

namespace EvneVex.BundleApplicationFramework
{
    internal static class BundleCacheOperationExtensions
    {
        public static BundleCacheOperation ToBundleCacheOperation(this NativeCacheOperation operation)
        {
            switch (operation)
            {
                case NativeCacheOperation.Copy: return BundleCacheOperation.Copy;
                case NativeCacheOperation.Download: return BundleCacheOperation.Download;
                case NativeCacheOperation.Extract: return BundleCacheOperation.Extract;

                default: throw new ArgumentOutOfRangeException(nameof(operation), operation, "Invalid cache operation");
            }
        }
    }
}
