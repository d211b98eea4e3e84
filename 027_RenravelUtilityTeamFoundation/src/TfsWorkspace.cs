/*
 * Wraps one version-control workspace and puts every server call behind TfsUtil.Try, giving each
 * call a description of the step and this object as the server provider. A TfsWorkspace is built
 * from a Workspace and a TfsServer. The constructor obtains a TfsController for the workspace's
 * VersionControlServer, and that controller does the item queries, tree comparisons and
 * synchronization. Most public operations first check that the path is mapped through
 * EnsurePathInWorkspace, then query pending changes, and return early with 0 when there are none.
 * Synchronization chains RetrieveTreeDifferences, then TfsController.Synchronize, then GetLatest
 * or GetLatestWithOutput. Dispose releases the server and clears every reference, so the instance
 * cannot be used after it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Renravel.Utility.TeamFoundation.Exceptions;
using Renravel.Utility.TeamFoundation.Interface;
using Renravel.Utility.TeamFoundation.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using VersionControlChangeType = Microsoft.TeamFoundation.VersionControl.Client.ChangeType;

namespace Renravel.Utility.TeamFoundation
{
    public class TfsWorkspace : ITfsServerProvider, IDisposable
    {
        /// <summary>
        /// The wrapped workspace, and the source of every pending-change, mapping and Get call. It
        /// is set to null by Dispose, after which any member that reads it throws
        /// NullReferenceException.
        /// </summary>
        private Workspace m_workspace;
        /// <summary>
        /// The server this instance owns and disposes. The constructor does not check it for null.
        /// </summary>
        private TfsServer m_server;
        /// <summary>
        /// Controller shared with the tree-difference and synchronization logic, created once per
        /// instance in the constructor.
        /// </summary>
        private TfsController m_workspaceHelper;

        public TfsServer Server
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_server;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => m_server = value;
        }

        public string OwnerDisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_workspace.OwnerDisplayName;
        }

        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_workspace.DisplayName;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_workspace.Name;
        }

        public string Computer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_workspace.Computer;
        }

        internal TfsController WorkspaceHelper
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_workspaceHelper;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => m_workspaceHelper = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsWorkspace(Workspace workspace, TfsServer tfsServer)
        {
            // Only the workspace is checked for null; tfsServer is stored as given.
            if (workspace == null)
            {
                throw new ArgumentNullException(nameof(workspace));
            }

            m_workspace = workspace;
            Server = tfsServer;

            // The controller is looked up from the workspace's own VersionControlServer together
            // with Server, so both fields must be assigned before this line.
            WorkspaceHelper = TfsController.GetController(m_workspace.VersionControlServer, Server);
            // Called once at construction, so the controller has been prepared before any other
            // member of this instance uses it.
            WorkspaceHelper.CacheWorkspaceInfo();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TfsWorkspace> GetAllLocalWorkspaces()
        {
            // The Select is lazy. Each enumeration of the result creates a new
            // TfsTeamProjectCollection, TfsServer and TfsWorkspace for every cached local
            // workspace, so enumerating twice yields distinct instances that must each be
            // disposed.
            return Workstation.Current.GetAllLocalWorkspaceInfo()
                .Select(workspaceInfo =>
                        {
                            var collection = new TfsTeamProjectCollection(workspaceInfo.ServerUri);

                            var tfsServer = new TfsServer(workspaceInfo.ServerUri);

                            // The new tfsServer is passed as the provider here because no
                            // TfsWorkspace exists yet.
                            var workspace = TfsUtil.Try(() => workspaceInfo.GetWorkspace(collection),
                                "retrieving the workspace " + workspaceInfo.DisplayName,
                                tfsServer);

                            // The resulting TfsWorkspace owns tfsServer and disposes it in
                            // Dispose.
                            return new TfsWorkspace(workspace, tfsServer);
                        });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // The null check makes a second Dispose call a no-op for the server.
            if (Server != null)
            {
                Server.Dispose();
                Server = null;
            }

            m_workspace = null;
            WorkspaceHelper = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsRootedWorkspace CreateRootedWorkspace(string rootPath)
        {
            // The rooted workspace receives the same Workspace and the same TfsServer instance as
            // this one, not copies of them.
            return new TfsRootedWorkspace(m_workspace, rootPath, Server);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete()
        {
            TfsUtil.Try(() => m_workspace.Delete(), "deleting a workspace", this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, string path, bool isRecursive)
        {
            // Wraps the single path in a one-element array and uses LockLevel.None. The count
            // returned by the array overload is dropped.
            PendChange(changeType, new[] { path }, isRecursive, LockLevel.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, string path, bool isRecursive, LockLevel lockLevel)
        {
            PendChange(changeType, new[] { path }, isRecursive, lockLevel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(string rootPath, string comment)
        {
            // Throws MappingNotFoundException before any server query if rootPath is not mapped.
            EnsurePathInWorkspace(rootPath);

            var pendingChanges = TfsUtil.Try(
                () => m_workspace.GetPendingChanges(rootPath, RecursionType.Full),
                "getting pending changes for " + rootPath, this);

            // With nothing pending, 0 is returned and Workspace.CheckIn is never called.
            if (pendingChanges.Length == 0)
            {
                return 0;
            }

            return TfsUtil.Try(() => m_workspace.CheckIn(pendingChanges, comment),
                               $"checking in {pendingChanges.Length} pending changes",
                               this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(string[] filePaths, string comment, out IEnumerable<string> deletedFilePaths)
        {
            // Every path is validated before the server is queried, so one unmapped path aborts
            // the whole call with nothing checked in.
            foreach (var filePath in filePaths.ToList())
            {
                EnsurePathInWorkspace(filePath);
            }

            var pendingChanges = TfsUtil.Try(
                () => m_workspace.GetPendingChanges(filePaths.ToArray(), RecursionType.Full),
                "getting pending changes", this);

            // Delete targets are collected before the empty check, so the out parameter is always
            // assigned, as an empty list when nothing is pending. Example: pending edit of a.cs
            // and delete of b.cs gives deletedFilePaths = [local path of b.cs].
            deletedFilePaths = new List<string>(pendingChanges.Where(change => change.IsDelete)
                                                              .Select(change => change.LocalItem));

            if (pendingChanges.Length == 0)
            {
                return 0;
            }

            var checkIn = TfsUtil.Try(() => m_workspace.CheckIn(pendingChanges, comment),
                           $"checking in {pendingChanges.Length} pending changes",
                           this);

            // After a successful check-in, a Get at Latest is run on the deleted local paths.
            if (deletedFilePaths.Any())
            {
                // The cast holds because deletedFilePaths was assigned a List<string> above.
                var deletedPaths = ((List<string>)deletedFilePaths).ToArray();
                TfsUtil.Try(() => m_workspace.Get(deletedPaths,
                                                  VersionSpec.Latest,
                                                  RecursionType.Full,
                                                  GetOptions.None),
                            "getting latest for deleted files after check-in",
                            this);
            }

            return checkIn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Undo(string[] filePaths)
        {
            // Validation works as in CheckIn(string[], ...): any unmapped path throws before
            // anything is undone.
            foreach (var filePath in filePaths.ToList())
            {
                EnsurePathInWorkspace(filePath);
            }

            var pendingChanges = TfsUtil.Try(
                () => m_workspace.GetPendingChanges(filePaths.ToArray(), RecursionType.Full),
                "getting pending changes", this);

            if (pendingChanges.Length == 0)
            {
                return 0;
            }

            // Returns the count from Workspace.Undo. It returns 0 when no change was pending under
            // the given paths.
            return TfsUtil.Try(() => m_workspace.Undo(pendingChanges),
                               $"undoing {pendingChanges.Length} pending changes",
                               this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(TfsPendingChangeCollection pendingChanges, string comment)
        {
            // Each item must implement ITfsPendingChange; the cast below throws
            // otherwise. An empty collection returns 0 without contacting the server.
            if (pendingChanges.Any())
            {
                return TfsUtil.Try(
                                   () => m_workspace.CheckIn(
                                                             pendingChanges
                                                                 .Select(
                                                                         tfsPendingChange =>
                                                                         ((ITfsPendingChange)tfsPendingChange)
                                                                         .GetNativeObject())
                                                                 .ToArray(), comment),
                                   $"checking in {pendingChanges.Count()} pending changes",
                                   this);
            }

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsPendingChangeCollection GetPendingChanges(string rootPath)
        {
            return GetPendingChanges(rootPath, Enumerable.Empty<string>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsPendingChangeCollection GetPendingChanges(string rootPath, IEnumerable<string> excludedItems)
        {
            // The path must be mapped, or MappingNotFoundException is thrown before the query.
            EnsurePathInWorkspace(rootPath);

            var changes = TfsUtil.Try(() =>
                                      {
                                          var pendingChanges =
                                              m_workspace.GetPendingChangesEnumerable(rootPath, RecursionType.Full);

                                          // If our exclusion list has members, then we filter those out.
                                          if (excludedItems.ToList().Any())
                                          {
                                              // Exclusion is an exact, case-sensitive string
                                              // comparison against the change's local path.
                                              // Example: excluding "C:\ws\a.txt" drops a change
                                              // whose LocalItem is exactly that string, but not
                                              // one whose LocalItem is "c:\ws\A.txt". The filter
                                              // is lazy and runs when ToList below lists the
                                              // changes.
                                              return pendingChanges.Where(change => !excludedItems.Any(item => item == change.LocalItem));
                                          }

                                          // Return our full set of changes
                                          return pendingChanges;
                                      },
                                      "getting pending changes for " + rootPath,
                                      this);

            // Each native change is wrapped in a TfsPendingChange, and the collection keeps a
            // reference to this workspace.
            return new TfsPendingChangeCollection(this, changes.Select(pendingChange => new TfsPendingChange(pendingChange)).ToList());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendChange(ChangeType changeType, string[] paths, bool isRecursive, LockLevel lockLevel)
        {
            // Only Add, Edit and Delete are supported. Any other change type throws
            // ArgumentOutOfRangeException without contacting the server.
            switch (changeType)
            {
                case ChangeType.Add:
                    // PendAdd takes the bool recursion flag directly.
                    return TfsUtil.Try(() => m_workspace.PendAdd(paths, isRecursive, null, lockLevel), "adding one or more files", this);
                case ChangeType.Edit:
                    // Edit and Delete turn isRecursive into RecursionType.Full, or
                    // RecursionType.None when it is false.
                    return TfsUtil.Try(() => m_workspace.PendEdit(paths, isRecursive ? RecursionType.Full : RecursionType.None, null, lockLevel), "checking out one or more files", this);
                case ChangeType.Delete:
                    return TfsUtil.Try(() => m_workspace.PendDelete(paths, isRecursive ? RecursionType.Full : RecursionType.None, lockLevel, false), "deleting one or more files", this);
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeType));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendRename(string oldPath, string newPath, LockLevel lockLevel)
        {
            // Renames a single path. The two true arguments are passed to Workspace.PendRename
            // unchanged.
            return TfsUtil.Try(() => m_workspace.PendRename(oldPath, newPath, lockLevel, true, true), "renaming one or more files", this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateMapping(string serverPath, string localPath)
        {
            // The only failure TryCreateMapping reports through its return value is a local path
            // that is already mapped, and that case becomes an ArgumentException here.
            if (!TryCreateMapping(serverPath, localPath))
            {
                throw new ArgumentException(string.Format("Cannot map to the path, {0}.  It is already mapped in workspace {1}.", localPath, DisplayName), nameof(localPath));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryCreateMapping(string serverPath, string localPath)
        {
            // Only the local side is checked. A server path that is already mapped elsewhere is
            // not detected here.
            var alreadyExists = TfsUtil.Try(() => m_workspace.IsLocalPathMapped(localPath), "determining if " + localPath + " is mapped", this);
            if (alreadyExists)
            {
                return false;
            }

            // The check and the creation are two separate server calls, so another client could
            // map localPath between them.
            return TfsUtil.Try(() =>
                               {
                                   var folder = new WorkingFolder(serverPath, localPath);
                                   m_workspace.CreateMapping(folder);
                                   return true;
                               },
                               "creating a mapping from " + localPath + " to " + serverPath,
                               this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetLatest(string path, bool forceRedownload = false)
        {
            // The path must be mapped. Recursion is always Full.
            EnsurePathInWorkspace(path);

            TfsUtil.Try(
                        () => m_workspace.Get(
                                              new[] { path },
                                              VersionSpec.Latest,
                                              RecursionType.Full,
                                              forceRedownload ? GetOptions.GetAll | GetOptions.Overwrite : GetOptions.None),
                        "getting latest for " + path,
                        this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetLatestWithOutput(string path, out IEnumerable<string> newFiles, out IEnumerable<string> modifiedFiles, bool forceRedownload = false)
        {
            EnsurePathInWorkspace(path);

            // One GetRequest for the path at Latest, recursive, so that the Get overload with a
            // per-operation callback can be used.
            var getRequest = new GetRequest(new ItemSpec(path, RecursionType.Full), VersionSpec.Latest);

            var newFilesList = new List<string>();
            var modifiedFilesList = new List<string>();

            TfsUtil.Try(() => m_workspace.Get(new[] { getRequest },
                                              forceRedownload ? GetOptions.GetAll | GetOptions.Overwrite : GetOptions.None,
                                              (workspace, operations, data) =>
                                              {
                                                  // The callback runs during the Get. Delete
                                                  // operations are skipped, so removed files appear in
                                                  // neither list.
                                                  foreach (var operation in operations.Where(file => !file.IsDelete))
                                                  {
                                                      // An operation with no source local item had no file
                                                      // on disk before, so it counts as new. Example: a
                                                      // server-added file gets an empty SourceLocalItem
                                                      // and goes to newFiles, while an updated existing
                                                      // file goes to modifiedFiles.
                                                      if (string.IsNullOrEmpty(operation.SourceLocalItem))
                                                      {
                                                          newFilesList.Add(operation.TargetLocalItem);
                                                      }
                                                      else
                                                      {
                                                          modifiedFilesList.Add(operation.TargetLocalItem);
                                                      }
                                                  }
                                              },
                                              null),
                        "getting latest for " + path,
                        this);

            // The out parameters are assigned only after the Get returns, so a failing Get leaves
            // them unassigned as it propagates.
            newFiles = newFilesList;
            modifiedFiles = modifiedFilesList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> FindDeletedItems(string path)
        {
            EnsurePathInWorkspace(path);

            // The query uses DeletedState.Any, so items deleted on the server are returned along
            // with live ones.
            var recursiveSet = TfsUtil.Try(() => WorkspaceHelper.GetItems(path, VersionSpec.Latest, RecursionType.Full, DeletedState.Any, ItemType.Any, false), "getting all items for " + path, this);

            var pendingChanges = TfsUtil.Try(() => m_workspace.GetPendingChanges(path, RecursionType.Full).Select(change => change.ServerItem).ToList(), "getting pending changes for " + path, this);

            // Keeps items with a nonzero DeletionId whose server path has no pending change here.
            // That is, items deleted on the server but still present locally and not touched in
            // this workspace.
            return recursiveSet.Items.Where(item => item.DeletionId > 0 && !pendingChanges.Contains(item.ServerItem))
                                     .Select(item =>
                                             {
                                                 // Workspace folders are fetched again for each item
                                                 // that passes the filter.
                                                 var localPath = TfsPathUtil.TranslateServerPath(item.ServerItem, GetWorkspaceFolders());
                                                 // A folder counts only if its directory exists.
                                                 // Anything else, including a folder whose directory
                                                 // is gone, falls through to File.Exists.
                                                 if (item.ItemType == ItemType.Folder && Directory.Exists(localPath))
                                                 {
                                                     return localPath;
                                                 }
                                                 else if (File.Exists(localPath))
                                                 {
                                                     return localPath;
                                                 }

                                                 // Items with no local file or directory give null
                                                 // and are dropped by the next Where.
                                                 return null;
                                             })
                                     .Where(localPath => localPath != null)
                                     .ToList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences(string path)
        {
            // These overloads pass a null search pattern and an empty exclusion list where the
            // caller gives none.
            return RetrieveTreeDifferences(path, null, Enumerable.Empty<string>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences(string path, IEnumerable<string> excludedFiles)
        {
            return RetrieveTreeDifferences(path, null, excludedFiles);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences(string path, string searchPattern)
        {
            return RetrieveTreeDifferences(path, searchPattern, Enumerable.Empty<string>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences(string path, string searchPattern, IEnumerable<string> excludedFiles)
        {
            EnsurePathInWorkspace(path);

            var localFullPath = path;
            // Server paths are turned into local paths through the workspace's current mappings,
            // because the tree comparison needs a local root.
            if (!TfsPathUtil.IsLocalPath(path))
            {
                localFullPath = TfsPathUtil.TranslateServerPath(path, GetWorkspaceFolders());
            }

            // GetPendingChanges(path) validates path a second time. The pending changes, the
            // server item for the local root, the search pattern and the local root go to the
            // controller, which builds the comparison.
            var differences = WorkspaceHelper.CreateTreeDifferenceFromPending(GetPendingChanges(path), m_workspace.GetServerItemForLocalItem(localFullPath), searchPattern, localFullPath, true);
            // Excluded files are left out of the local-only lists, so they are neither deleted nor
            // reported for deletion.
            return new TreeDifferenceResult(differences.OnlyServer, differences.OnlyLocal.Except(excludedFiles), differences.OnlyLocalNonPending.Except(excludedFiles), differences.Both);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveUnversionedFiles(string path, IEnumerable<string> excludedFiles)
        {
            // No exclusions are applied to the difference result here. The excluded files are
            // passed only to Synchronize.
            var differenceResult = RetrieveTreeDifferences(path);
            WorkspaceHelper
                .Synchronize(differenceResult, null, excludedFiles, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(string path, bool forceRedownload, IEnumerable<string> excludedFiles)
        {
            // The exclusions are applied both to the difference result and to Synchronize, so they
            // are enumerated twice.
            var differenceResult = RetrieveTreeDifferences(path, excludedFiles.ToList());
            // The Get is passed to the helper as a callback. When it runs relative to the removal
            // is decided inside Synchronize.
            WorkspaceHelper.Synchronize(differenceResult, () => GetLatest(path, forceRedownload), excludedFiles.ToList(), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(string path, bool forceRedownload, IEnumerable<string> excludedFiles, Action<IEnumerable<string>> preDeleteAction, out IEnumerable<string> newFiles, out IEnumerable<string> modifiedFiles)
        {
            var differenceResult = RetrieveTreeDifferences(path, excludedFiles.ToList());

            // Locals are needed because out parameters cannot be captured by a lambda. They start
            // empty, so the caller gets empty sequences if Synchronize never calls the action.
            IEnumerable<string> newFilesList = new List<string>();
            IEnumerable<string> modifiedFilesList = new List<string>();

            WorkspaceHelper.Synchronize(differenceResult,
                                                   () => GetLatestWithOutput(path,
                                                                             out newFilesList,
                                                                             out modifiedFilesList,
                                                                             forceRedownload),
                                                   excludedFiles.ToList(),
                                                   preDeleteAction);

            // Copied after Synchronize returns, so the values are whatever GetLatestWithOutput
            // produced, if it ran.
            newFiles = newFilesList;
            modifiedFiles = modifiedFilesList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLocalPathMapped(string localPath)
        {
            // Unlike TryCreateMapping, this query is not wrapped in TfsUtil.Try.
            return m_workspace.IsLocalPathMapped(localPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveMapping(string localPath)
        {
            // Paths are matched by TfsPathUtil.AreLocalPathsEquivalent, not by string equality,
            // and only the first matching folder is removed.
            var mapping = TfsUtil.Try(() => m_workspace.Folders.FirstOrDefault(folder => TfsPathUtil.AreLocalPathsEquivalent(folder.LocalItem, localPath)), "getting workspace folder mappings", this);

            if (mapping == null)
            {
                // An unmapped path raises MappingNotFoundException and nothing is deleted.
                throw new MappingNotFoundException($"No mapping to the local path {localPath} exists in the workspace {DisplayName}.");
            }

            TfsUtil.Try(() => m_workspace.DeleteMapping(mapping), "deleting the workspace mapping for " + localPath, this);
        }

        /// <summary>
        /// Retrieves the <see cref="SourceControlStatusInfo"/> for a given set of paths concurrently.
        /// </summary>
        /// <param name="paths">The paths to get the <see cref="SourceControlStatusInfo"/> for.</param>
        /// <returns>A dictionary where the key is a file path and the value is its <see cref="SourceControlStatusInfo"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDictionary<string, SourceControlStatusInfo> GetSourceControlStatuses(IEnumerable<string> paths)
        {
            // A concurrent dictionary because the parallel loop below writes to it from several
            // threads.
            ConcurrentDictionary<string, SourceControlStatusInfo> startPathToStatus =
                new ConcurrentDictionary<string, SourceControlStatusInfo>();

            // The loop runs at most one status query per processor core at a time. For a duplicate
            // path the status is computed each time, but TryAdd keeps only the first one stored.
            // Exceptions other than WebException escape each status call, and Parallel.ForEach
            // surfaces them as an AggregateException.
            Parallel.ForEach(paths,
                             new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                             path => startPathToStatus.TryAdd(path, GetSourceControlStatus(path)));

            return startPathToStatus;
        }

        /// <summary>
        /// Gets the source control status for a given file path
        /// </summary>
        /// <param name="path">The location of the file on the file system</param>
        /// <returns>The <see cref="SourceControlStatus" /> for the file at the given path as well as other meta-data about the status</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SourceControlStatusInfo GetSourceControlStatus(string path)
        {
            try
            {
                // Non-recursive query of this workspace's own pending changes on the path. It is
                // checked first, so the user's own checkout wins over every other case.
                var pendingChanges = m_workspace.GetPendingChangesEnumerable(path, RecursionType.None);
                if (pendingChanges.Any())
                {
                    return new SourceControlStatusInfo(SourceControlStatus.CheckedOutToCurrentUser)
                    {
                        CheckedOutTo = ExtractSimpleUsername(m_workspace.OwnerDisplayName),
                        IsAdd = pendingChanges.Any(change => (change.ChangeType & VersionControlChangeType.Add) == VersionControlChangeType.Add),
                        IsDelete = pendingChanges.Any(change => (change.ChangeType & VersionControlChangeType.Delete | VersionControlChangeType.Rename) == (VersionControlChangeType.Delete | VersionControlChangeType.Rename))
                    };
                }
                else if (!ExistsInTfs(path))
                {
                    return new SourceControlStatusInfo(SourceControlStatus.NotTracked);
                }
                else
                {
                    // Pending sets for the single path. A non-empty result is read as a checkout
                    // held elsewhere, since this workspace's own changes were handled above.
                    var pendingSets = m_workspace.QueryPendingSets(new[] { path }, RecursionType.None, null, null, false);

                    if (pendingSets.Any(matchResult => matchResult.PendingChanges.Any()))
                    {
                        // The owner reported is that of the first pending set returned.
                        string ownerDisplayName = pendingSets.First().OwnerDisplayName;
                        // Both Unavailable outcomes and Available pass through GetUpdatedStatus,
                        // which runs a preview Get for each status lookup.
                        return new SourceControlStatusInfo(GetUpdatedStatus(SourceControlStatus.Unavailable, path))
                        {
                            CheckedOutTo = ExtractSimpleUsername(ownerDisplayName)
                        };
                    }
                    else if (!m_workspace.VersionControlServer.GetEffectivePermissions(m_workspace.OwnerDisplayName, path).Contains("PendChange"))
                    {
                        return new SourceControlStatusInfo(GetUpdatedStatus(SourceControlStatus.Unavailable, path));
                    }
                    else
                    {
                        return new SourceControlStatusInfo(GetUpdatedStatus(SourceControlStatus.Available, path));
                    }
                }
            }
            catch (WebException)
            {
                // There was an underlying problem with the web connection to the server.
                // Report the item as unavailable instead of crashing.
                return new SourceControlStatusInfo(SourceControlStatus.Unavailable);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsInTfs(string path)
        {
            // A non-recursive item query through the controller. True when the server returns at
            // least one item.
            return TfsUtil.Try(() => WorkspaceHelper.GetItems(path, RecursionType.None).Items.Any(), "determining if " + path + " exists on the server", this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLatestVersion(string path)
        {
            return IsLatestVersion(path, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLatestVersion(string path, bool isRecursive)
        {
            var recursionType = isRecursive ? RecursionType.Full : RecursionType.None;
            // Runs a Get in Preview mode, so nothing is downloaded. Zero planned operations means
            // the local copy is at Latest. Example: one file that would be updated gives
            // NumOperations 1 and the result false. This call is not wrapped in TfsUtil.Try.
            return m_workspace.Get(new GetRequest(path, recursionType, VersionSpec.Latest),
                                   GetOptions.Preview).NumOperations == 0;
        }

        /// <summary>
        /// Gets the <see cref="PendingSet" />s associated with this instance and the provided root path.
        /// </summary>
        /// <param name="rootPath">The root path to restrict the search to.</param>
        /// <returns>The <see cref="PendingSet" />s associated with this instance and the provided root path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PendingSet[] GetPendingSets(string rootPath)
        {
            // The same pending-set query GetSourceControlStatus makes, but with full recursion
            // under rootPath and without TfsUtil.Try.
            return m_workspace.QueryPendingSets(new[] { rootPath }, RecursionType.Full, null, null, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SourceControlStatus GetUpdatedStatus(SourceControlStatus status, string rootPath)
        {
            // Adds the flag with a bitwise OR. Example: Unavailable for a file that is behind the
            // server becomes Unavailable | LaterVersionExists.
            return IsLatestVersion(rootPath) ? status : status | SourceControlStatus.LaterVersionExists;
        }

        /// <summary>
        /// Given username with domain, strips the domain from the name 
        /// and takes everything to the right of the separator (\\)
        /// </summary>
        /// <param name="usernameWithDomain">The username with domain name</param>
        /// <returns>Username for string with everything left of the separator removed.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ExtractSimpleUsername(string usernameWithDomain)
        {
            int index = usernameWithDomain.LastIndexOf("\\") + 1;
            return usernameWithDomain.Substring(index);
        }

        /// <summary>
        /// Checks to see if the given file path (local or server) is mapped in the workspace, and reports an error if not.
        /// </summary>
        /// <param name="path">The path to check if it is mapped.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsurePathInWorkspace(string path)
        {
            // Local and server paths are checked against the two different mapping tests. The
            // choice is made by TfsPathUtil.IsLocalPath.
            if (TfsPathUtil.IsLocalPath(path))
            {
                if (!TfsUtil.Try(() => m_workspace.IsLocalPathMapped(path), "checking mapped path", this))
                {
                    throw new MappingNotFoundException($"The local path, {path} does not have a TFS mapping in the workspace {DisplayName}.");
                }
            }
            else if (!TfsUtil.Try(() => m_workspace.IsServerPathMapped(path), "checking mapped path", this))
            {
                throw new MappingNotFoundException($"The server path, {path} does not have a TFS mapping in the workspace {DisplayName}.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private WorkingFolder[] GetWorkspaceFolders()
        {
            // Reads the workspace's folder mappings, which FindDeletedItems and
            // RetrieveTreeDifferences use to translate server paths into local ones.
            return TfsUtil.Try(() => m_workspace.Folders, "retrieving workspace mappings", this);
        }
    }
}
