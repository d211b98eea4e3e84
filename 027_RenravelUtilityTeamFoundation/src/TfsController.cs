/*
 * Connects a Team Foundation version control server to a TfsServer and compares a server folder
 * with a local folder, deleting local-only items. GetController caches one controller per
 * VersionControlServer; its constructor registers it with the TfsServer and subscribes to the
 * server's events, which are forwarded as TfsServer events. CreateTreeDifference maps server item
 * paths to local paths and splits them into overlapping and one-sided sets. Synchronize then
 * consumes that TreeDifferenceResult: it deletes local files and empty folders from it, raises
 * delete notifications, and runs a caller action between starting and finished events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Renravel.Utility.TeamFoundation.Events;
using Renravel.Utility.TeamFoundation.Utility;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Renravel.Utility.TeamFoundation
{
    internal class TfsController : IDisposable
    {
        /// <summary>
        /// Process-wide cache keyed by server instance, so every caller that passes the same
        /// VersionControlServer shares one controller and one set of event subscriptions.
        /// </summary>
        private static readonly ConcurrentDictionary<VersionControlServer, TfsController> _tfsControllers = new ConcurrentDictionary<VersionControlServer, TfsController>();
        private readonly TfsServer _tfsServer;
        private readonly VersionControlServer _versionControlServer;

        private TfsController(VersionControlServer versionControlServer, TfsServer tfsServer)
        {
            _versionControlServer = versionControlServer;
            _tfsServer = tfsServer;
            // The TfsServer gets a back-reference to this controller, and Dispose is queued in its
            // cancel actions so a cancel detaches the event handlers.
            _tfsServer.VersionControl = this;
            _tfsServer.CancelActions.Add(Dispose);
            AttachEvents(versionControlServer);
        }

        public static TfsController GetController(VersionControlServer versionControlServer, TfsServer tfsServer)
        {
            // Reuses a cached controller when one exists, in which case the tfsServer argument is
            // ignored and the first TfsServer stays bound.
            if (!_tfsControllers.TryGetValue(versionControlServer, out var tfsController))
            {
                tfsController = new TfsController(versionControlServer, tfsServer);
                _tfsControllers.TryAdd(versionControlServer, tfsController);
            }
            return tfsController;
        }

        public void Dispose()
        {
            // Removes the five handlers that AttachEvents added, one for one, so the server no
            // longer calls into this TfsServer.
            _versionControlServer.Getting -= VersionControlServerGetting;
            _versionControlServer.GetCompleted -= VersionControlServerGetCompleted;
            _versionControlServer.OperationStarting -= VersionControlServerOperationStarting;
            _versionControlServer.OperationFinished -= VersionControlServerOperationFinished;
            _versionControlServer.NonFatalError -= VersionControlServerNonFatalError;
        }

        private void AttachEvents(VersionControlServer versionControlServer)
        {
            versionControlServer.Getting += VersionControlServerGetting;
            versionControlServer.GetCompleted += VersionControlServerGetCompleted;
            versionControlServer.OperationStarting += VersionControlServerOperationStarting;
            versionControlServer.OperationFinished += VersionControlServerOperationFinished;
            versionControlServer.NonFatalError += VersionControlServerNonFatalError;
        }

        private void VersionControlServerNonFatalError(object sender, ExceptionEventArgs e)
        {
            _tfsServer.RaiseTfsError(new TfsErrorEventArgs(e.Exception, e.Failure));
        }

        private void VersionControlServerOperationFinished(object sender, OperationEventArgs e)
        {
            // The operation type enum is forwarded as its string name, together with the server's
            // operation id.
            _tfsServer.RaiseOperationFinished(new TfsOperationEventArgs(Convert.ToString(e.Type), e.Id));
        }

        public string AuthorizedUser => _versionControlServer.AuthorizedUser;

        private void VersionControlServerOperationStarting(object sender, OperationEventArgs e)
        {
            _tfsServer.RaiseOperationStarting(new TfsOperationEventArgs(Convert.ToString(e.Type), e.Id));
        }

        private void VersionControlServerGetCompleted(object sender, WorkspaceEventArgs e)
        {
            _tfsServer.RaiseGetComplete(EventArgs.Empty);
        }

        private void VersionControlServerGetting(object sender, GettingEventArgs e)
        {
            var localItem = e.TargetLocalItem;
            // A nonzero DeletionId marks a deletion, which is reported by its source local path
            // rather than its target.
            if (e.DeletionId != 0) //Deletion
                localItem = e.SourceLocalItem;
            _tfsServer.RaiseGetItem(new TfsGetItemEventArgs(localItem, e.ServerItem));
        }

        public void CacheWorkspaceInfo()
        {
            Workstation.Current.EnsureUpdateWorkspaceInfoCache(
                _versionControlServer, _versionControlServer.AuthorizedUser
            );
        }

        public bool ServerItemExists(string localItemPath)
        {
            return _versionControlServer.ServerItemExists(localItemPath, ItemType.Any);
        }

        public TeamProject[] GetAllTeamProjects(bool includeDeleted)
        {
            return _versionControlServer.GetAllTeamProjects(includeDeleted);
        }

        public Workspace CreateWorkspace(string folderName)
        {
            return _versionControlServer.CreateWorkspace(folderName);
        }

        public IEnumerable<Workspace> QueryWorkspaces(string computer, string ownerMask, string projectMask)
        {
            return _versionControlServer.QueryWorkspaces(computer, ownerMask, projectMask);
        }

        public ItemSet GetItems(string itemSpec, VersionSpec version, RecursionType recursionType,
            DeletedState deletedState, ItemType itemType, bool generateDownloadUrls)
        {
            return _versionControlServer.GetItems(
                itemSpec, version, recursionType, deletedState, itemType, generateDownloadUrls
            );
        }

        public ItemSet GetItems(string itemSpec, RecursionType itemRecursion)
        {
            // Passes an empty deleted-files list, so this overload behaves like a plain server
            // GetItems call with the given recursion.
            return GetItems(itemSpec, itemRecursion, Enumerable.Empty<string>());
        }

        public ItemSet GetItems(string itemSpec, RecursionType itemRecursion, IEnumerable<string> deletedFiles)
        {
            return _versionControlServer.GetItems(itemSpec, itemRecursion);
        }

        public ItemSet GetItemsLatestRecursive(string itemSpec, RecursionType itemRecursion)
        {
            // Always queries the latest version of non-deleted items of any type, with download
            // URLs generated.
            return _versionControlServer.GetItems(
                itemSpec, VersionSpec.Latest, itemRecursion, DeletedState.NonDeleted, ItemType.Any, true
            );
        }

        public TreeDifferenceResult CreateTreeDifferenceFromPending(TfsPendingChangeCollection pendingChanges,
            string projectServerPath, string searchPattern, string localPath, bool recursive)
        {
            // A non-empty search pattern is joined onto the project path, so the query covers only
            // matching items; without one the whole project path is queried, recursively when
            // recursive is true.
            var localPathItemSet = TfsUtil.Try(
                () => GetItems(
                    string.IsNullOrEmpty(searchPattern)
                        ? projectServerPath
                        : TfsPathUtil.BuildAbsoluteServerPath(projectServerPath, searchPattern),
                    recursive ? RecursionType.Full : RecursionType.None
                ),
                $"finding items for download in the project {projectServerPath} matching the search pattern {searchPattern}",
                _tfsServer
            );
            // Compares the queried server items against the same local folder and pattern, using
            // the pending changes to find local-only items that are not pending.
            return CreateTreeDifference(localPathItemSet, pendingChanges, projectServerPath, searchPattern, localPath, recursive);
        }

        public void Synchronize(TreeDifferenceResult treeSynchronize, Action action, Action<IEnumerable<string>> updateFilesToDelete = null)
        {
            Synchronize(treeSynchronize, action, Enumerable.Empty<string>(), updateFilesToDelete);
        }

        public void Synchronize(TreeDifferenceResult treeSynchronize, Action action, IEnumerable<string> deletedFilesList, Action<IEnumerable<string>> updateFilesToDelete = null)
        {
            // The Synchronize start event is raised before the try, and the matching finished
            // event in the finally, so listeners get a finish even when a delete throws; the id is
            // the calling thread's managed id.
            _tfsServer.RaiseOperationStarting(new TfsOperationEventArgs("Synchronize", Thread.CurrentThread.ManagedThreadId));
            try
            {
                // Longest paths come first so nested entries are handled before their parents. For
                // example, C:\w\a\b.txt (12 chars) is deleted before C:\w\a (6 chars) is checked,
                // which lets that folder be empty by then.
                var localOnlyPaths = treeSynchronize.OnlyLocalNonPending
                    .OrderByDescending(item => item.Length)
                    .ToList();
                // The callback receives a deferred query over the sorted paths that are not
                // existing directories; it is evaluated whenever the callback enumerates it.
                updateFilesToDelete?.Invoke(localOnlyPaths.Where(item => !Directory.Exists(item)));
                foreach (var localPath in localOnlyPaths)
                {
                    var deletedFiles = deletedFilesList.ToList();
                    // Skips any path that exactly matches an entry in the caller's deleted-files
                    // list.
                    if (!deletedFiles.All(file => file != localPath))
                        continue;
                    if (Directory.Exists(localPath))
                    {
                        var enumerateFiles = treeSynchronize.OnlyLocal;
                        var valid = true;
                        // A folder is kept if any existing file from OnlyLocal lies under it,
                        // compared by case-insensitive full-path prefix.
                        foreach (var item in enumerateFiles)
                            if (File.Exists(item) && (File.GetAttributes(item) & FileAttributes.Directory) != FileAttributes.Directory
                                && Path.GetFullPath(item).ToUpperInvariant().StartsWith(Path.GetFullPath(localPath).ToUpperInvariant()))
                            {
                                valid = false;
                                break;
                            }

                        // Even when no such file is found, only an empty folder is removed, and
                        // Directory.Delete is non-recursive.
                        if (valid && !Directory.EnumerateFileSystemEntries(localPath).Any())
                        {
                            Directory.Delete(localPath);
                            _tfsServer.RaiseItemDeleted(new TfsDeletedItemEventArgs(localPath));
                        }
                    }

                    if (!File.Exists(localPath))
                        continue;
                    // Resetting attributes clears read-only, since File.Delete refuses read-only
                    // files.
                    File.SetAttributes(localPath, FileAttributes.Normal);
                    File.Delete(localPath);
                    _tfsServer.RaiseItemDeleted(new TfsDeletedItemEventArgs(localPath));
                }

                // The caller's action runs only after all deletions succeed, and still inside the
                // try.
                action?.Invoke();
            }
            finally
            {
                _tfsServer.RaiseOperationFinished(new TfsOperationEventArgs("Synchronize", Thread.CurrentThread.ManagedThreadId));
            }
        }

        public void Cancel()
        {
            // Sets the server's Canceled flag; this does not call Dispose or touch the controller
            // cache.
            _versionControlServer.Canceled = true;
        }

        internal TreeDifferenceResult CreateTreeDifference(ItemSet serverSet, TfsPendingChangeCollection pendingChanges, string serverPath, string searchPattern,
            string localPath, bool recursive)
        {
            // Server item paths are translated into local paths first so the later set operations
            // compare like with like.
            var serverFiles = new HashSet<string>(serverSet.Items.Select(item => TfsPathUtil.TranslateServerPath(item.ServerItem, serverPath, localPath)));
            // Enumerates files and folders under localPath that match the pattern, or everything
            // when it is empty, going into subfolders only when recursive.
            var localFiles = new HashSet<string>(Directory.EnumerateFileSystemEntries(localPath, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern,
                recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));

            var pendingChangesSet = new HashSet<string>();
            if (pendingChanges != null)
                pendingChangesSet = new HashSet<string>(pendingChanges.Select(pendingChange => pendingChange.LocalItem));

            // allFiles ends as paths present both on the server and locally, compared ignoring
            // case.
            var allFiles = new HashSet<string>(serverFiles, StringComparer.InvariantCultureIgnoreCase);

            allFiles.IntersectWith(localFiles);

            // Despite its name, onlyServer holds local entries with no server counterpart. For
            // example, with server {A, B} and local {B, C}, allFiles is {B}, onlyServer is {C} and
            // onlyClient is {A}.
            var onlyServer = new HashSet<string>(localFiles, StringComparer.InvariantCultureIgnoreCase);
            onlyServer.ExceptWith(serverFiles);
            //Remove Default Ignore Files
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("User.config"));
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("BatchChange.config"));
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("LocalChangeLog.chx"));
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("PublishChangeLog.log"));
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("Synchronization.log"));
            onlyServer.RemoveWhere(fileName => fileName.EndsWith("Localhost.pfx"));
            
            // Removes local-only paths that have a pending change, so those are not treated as
            // deletable.
            var onlyServerNonPending = new HashSet<string>(onlyServer, StringComparer.InvariantCultureIgnoreCase);
            onlyServerNonPending.ExceptWith(pendingChangesSet);

            // onlyClient holds server items that have no local entry.
            var onlyClient = new HashSet<string>(serverFiles, StringComparer.InvariantCultureIgnoreCase);
            onlyClient.ExceptWith(localFiles);

            return new TreeDifferenceResult(onlyClient, onlyServer, onlyServerNonPending, allFiles);
        }
    }
}
