using Renravel.Utility.TeamFoundation.Events;
using Renravel.Utility.TeamFoundation.Interface;
using Renravel.Utility.TeamFoundation.Utility;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// Group of functions related to accessing the VersionControlServer
    /// </summary>
    public abstract class TfsVersionControlContainer : ITfsServerProvider
    {
        private readonly TfsServer _server;
        private readonly TfsController _versionControlServer;

        /// <summary>
        /// Underlining item in the VSTS server for this container
        /// </summary>
        public abstract string ServerItem { get; }

        /// <summary>
        /// Server instance relating to the <see cref="ITfsServerProvider" />
        /// </summary>
        public TfsServer Server => _server;

        internal TfsController GetVersionControlServer()
            => _versionControlServer;

        /// <summary>
        /// Internal, so containers are built only within this assembly, sharing the server and its
        /// version-control wrapper.
        /// </summary>
        internal TfsVersionControlContainer(TfsServer tfsServer, TfsController versionControlServer)
        {
            _server = tfsServer;
            _versionControlServer = versionControlServer;
        }

        /// <summary>
        /// Find items within the root of this container's server item with the specified pattern
        /// </summary>
        /// <param name="searchPattern">String to search the collection of files. The caller can use wildcards, such as ‘$/Path/*foo*’ using TFS wildcard patterns</param> 
        /// <param name="recurse">Specifies whether to search all subfolders or to restrict the search to the top level folder</param> 
        /// <returns>A collection of server paths that match the provided search pattern</returns>
        /// <exception cref="TfsServerException">Specified server item is invalid</exception>
        /// <see href="https://msdn.microsoft.com/en-us/library/ff394483.aspx"/>
        /// <example> foreach(TfsItem item in collection.FindItems("*.cs")) { ... }</example>
        public IEnumerable<TfsItem> FindItems(string searchPattern, bool recurse = true)
            => FindItems(ServerItem, searchPattern, recurse);

        /// <summary>
        /// Find items within the specified base path with the specified pattern
        /// </summary>
        /// <param name="basePath">Base path to search for files. Must be an absolute server path</param>
        /// <param name="searchPattern">String to search the collection of files. The caller can use wildcards, such as ‘$/Path/*foo*’ using TFS wildcard patterns</param> 
        /// <param name="recurse">Specifies whether to search all subfolders or to restrict the search to the top level folder</param> 
        /// <returns>A collection of server paths that match the provided search pattern</returns>
        /// <exception cref="TfsServerException">Specified server item is invalid</exception>
        /// <see href="https://msdn.microsoft.com/en-us/library/ff394483.aspx"/>
        /// <example> foreach(TfsItem item in collection.FindItems("$/Project", "*.cs")) { ... }</example>
        public IEnumerable<TfsItem> FindItems(string basePath, string searchPattern, bool recurse = true)
            => TfsUtil.Try(() => GetVersionControlServer()
                .GetItems(global::Renravel.Utility.TeamFoundation.Utility.TfsPathUtil.BuildAbsoluteServerPath(basePath, searchPattern), recurse ? RecursionType.Full : RecursionType.None)
                .Items.Select(item =>
                new TfsItem(item, _server)), $"finding items in the project {basePath} matching the search pattern {searchPattern}", this);

        /// <summary>
        /// Synchronize the local path provided with the server item in this collection recursively
        /// </summary>
        /// <param name="localPath">Path of the local directory to synchronize with the server item <see cref="ServerItem"/></param>
        /// <param name="recurse">Specifies whether to search all subfolders or to restrict the search to the top level folder</param> 
        /// <exception cref="ArgumentException">Invalid value provided for <paramref name="localPath"/></exception>
        public IEnumerable<TfsItem> SynchronizeWithServer(string localPath, bool recurse)
            => SynchronizeWithServer(localPath, null, recurse);

        /// <summary>
        /// Synchronize the local path provided with the server item in this collection recursively
        /// </summary>
        /// <param name="localPath">Path of the local directory to synchronize with the server item <see cref="ServerItem"/></param>
        /// <param name="searchPattern">String to search the collection of files. The caller can use wildcards, such as ‘$/Path/*foo*’ using TFS wildcard patterns</param> 
        /// <param name="recurse">Specifies whether to search all subfolders or to restrict the search to the top level folder</param> 
        /// <exception cref="ArgumentException">Invalid value provided for <paramref name="localPath"/></exception>
        public IEnumerable<TfsItem> SynchronizeWithServer(string localPath, string searchPattern, bool recurse)
        {
            // Validated before any server call, so a bad path fails without touching the server.
            if (string.IsNullOrWhiteSpace(localPath) || !TfsPathUtil.IsLocalPath(localPath))
                throw new ArgumentException("Invalid local path", nameof(localPath));

            // An empty search pattern queries ServerItem itself; otherwise the pattern is joined
            // to ServerItem into an absolute server path. Query failures go through TfsUtil.Try
            // using the server as the provider.
            var itemSet = TfsUtil.Try(() => GetVersionControlServer().GetItems(string.IsNullOrEmpty(searchPattern) ? ServerItem : TfsPathUtil.BuildAbsoluteServerPath(ServerItem, searchPattern),
                recurse ? RecursionType.Full : RecursionType.None),
                $"finding items for download in the project {ServerItem} matching the search pattern {searchPattern}", _server);

            // Lazy Select: every enumeration builds new TfsItem wrappers, so the loop inside the
            // download callback and any enumeration of the returned value each get fresh instances
            // rather than the ones that were downloaded.
            IEnumerable<TfsItem> collection = itemSet.Items.Select(item => new TfsItem(item, _server));

            // The tree difference is computed from the same item set and local path and passed to
            // the download operation along with the callback that does the work.
            var result = GetVersionControlServer().CreateTreeDifference(itemSet, null, ServerItem, searchPattern, localPath, recurse);
            GetVersionControlServer().Synchronize(result, () =>
            {
                // This runs inside the download callback, so the thread id reported is the one the
                // callback runs on.
                _server.RaiseOperationStarting(new TfsOperationEventArgs("Download Items", Thread.CurrentThread.ManagedThreadId));

                foreach (TfsItem tfsItem in collection)
                {
                    // Maps the server path under ServerItem onto the local folder; for example
                    // $/Proj/a/b.cs with ServerItem $/Proj gives a/b.cs, which becomes
                    // localPath\a\b.cs.
                    string relativeServerPath = VersionControlPath.MakeRelative(tfsItem.ServerItem, ServerItem);
                    // GetFullPath normalises the combined path before it is compared and written.
                    string fullLocalPath = Path.GetFullPath(Path.Combine(localPath, relativeServerPath));

                    // Only items whose local copy needs it are fetched; the others are skipped
                    // without raising any event.
                    if(tfsItem.IsDownloadRequired(fullLocalPath))
                    {
                        _server.RaiseGetItem(new TfsGetItemEventArgs(fullLocalPath, tfsItem.ServerItem));
                        tfsItem.Download(fullLocalPath);
                    }
                    
                }

                // Not reached if a download in the loop throws, so an OperationStarting event may be left
                // without its matching end.
                _server.RaiseOperationFinished(new TfsOperationEventArgs("Download Items", Thread.CurrentThread.ManagedThreadId));
            });

            // The returned sequence is still lazy and holds every item the query matched, not only
            // the ones that were downloaded.
            return collection;
        }

        /// <summary>
        /// Download files associated with files that match the provided search pattern
        /// </summary>
        /// <param name="searchPattern">String to search the collection of files. The caller can use wildcards, such as ‘$/Path/*foo*’ using TFS wildcard patterns</param> 
        /// <param name="destinationFolder">Local path where to download all matching files</param>
        /// <param name="recurse">Specifies whether to search all subfolders or to restrict the search to the top level folder</param> 
        /// <exception cref="ArgumentException">Invalid value provided for <paramref name="destinationFolder"/></exception>
        public void DownloadFromServer(string searchPattern, string destinationFolder, bool recurse = true)
        {
            // Validated before querying, so no events are raised for a bad folder.
            if (string.IsNullOrWhiteSpace(destinationFolder) || !TfsPathUtil.IsLocalPath(destinationFolder))
                throw new ArgumentException("Invalid local path", nameof(destinationFolder));

            // Same query as in SynchronizeWithServer: an empty pattern means ServerItem itself.
            var itemSet = TfsUtil.Try(() => GetVersionControlServer().GetItems(string.IsNullOrEmpty(searchPattern) ? ServerItem : TfsPathUtil.BuildAbsoluteServerPath(ServerItem, searchPattern),
                recurse ? RecursionType.Full : RecursionType.None),
                $"finding items for download in the project {ServerItem} matching the search pattern {searchPattern}", _server);

            IEnumerable<TfsItem> collection = itemSet.Items.Select(item => new TfsItem(item, _server));

            // Begin and End are raised on the calling thread, so both carry the caller's thread id
            // even though the downloads run elsewhere.
            _server.RaiseOperationStarting(new TfsOperationEventArgs("Download Items", Thread.CurrentThread.ManagedThreadId));

            // Items are downloaded in parallel on pool threads, so GetItem events may be
            // raised concurrently and from threads other than the caller's; handlers must tolerate
            // that. RaiseOperationFinished runs only after ForAll returns.
            collection.AsParallel()
                .ForAll(tfsItem =>
                {
                    string relativeServerPath = VersionControlPath.MakeRelative(tfsItem.ServerItem, ServerItem);
                    string fullLocalPath = Path.GetFullPath(Path.Combine(destinationFolder, relativeServerPath));

                    if (tfsItem.IsDownloadRequired(fullLocalPath))
                    {
                        _server.RaiseGetItem(new TfsGetItemEventArgs(fullLocalPath, tfsItem.ServerItem));
                        tfsItem.Download(fullLocalPath);
                    } 
                });

            // If any download throws, ForAll rethrows an AggregateException and OperationFinished is
            // never raised.
            _server.RaiseOperationFinished(new TfsOperationEventArgs("Download Items", Thread.CurrentThread.ManagedThreadId));
        }
    }
}
