/*
 * Binds a workspace to one root path and offers version control operations scoped to it, passing
 * nearly every call to a TfsWorkspace wrapper. The constructor resolves the root into both a local
 * and a server form and loads the team project that owns the local path. GetFullPath turns
 * relative, local or server paths into the form handed to the wrapper, and blank input means the
 * root. Dispose releases the server and drops the workspace, after which any member that uses the
 * workspace throws NullReferenceException.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Utility.TeamFoundation.Interface;
using Renravel.Utility.TeamFoundation.Utility;
using System.Runtime.CompilerServices;
using IOPath = System.IO.Path;

namespace Renravel.Utility.TeamFoundation
{
    public class TfsRootedWorkspace : ITfsServerProvider, IDisposable
    {
        private readonly string _localPath;
        /// <summary>
        /// After construction this always equals _serverPath: a local root is replaced by its
        /// server item, and a server root is stored in both fields.
        /// </summary>
        private readonly string _rootPath;
        private readonly string _serverPath;
        /// <summary>
        /// The team project owning the local root; FindItems makes its paths relative to this
        /// project's server item.
        /// </summary>
        private readonly TfsProject _rootProject;
      
        /// <summary>
        /// Not readonly because Dispose clears it.
        /// </summary>
        private TfsWorkspace _workspace;
        private TfsServer _tfsServer;

        public TfsServer Server
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _tfsServer; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _tfsServer = value; }
        }

        /// <summary>
        /// This and the following workspace-backed properties read from _workspace, so they throw
        /// after Dispose.
        /// </summary>
        public string OwnerDisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _workspace.OwnerDisplayName; }
        }

        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _workspace.DisplayName; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _workspace.Name; }
        }

        public string Computer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _workspace.Computer; }
        }

        public string LocalPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _localPath; }
        }

        public string ServerPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _serverPath; }
        }

        /// <summary>
        /// For a local root such as C:\ws\app mapped to $/Proj/app, _localPath becomes C:\ws\app
        /// and both _serverPath and _rootPath become $/Proj/app. For a server root the mapping runs
        /// in the other direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsRootedWorkspace(Workspace workspace, string rootPath, TfsServer tfsServer)
        {
            if (workspace == null) throw new ArgumentNullException(nameof(workspace));
            if (String.IsNullOrWhiteSpace(rootPath)) throw new ArgumentException(nameof(rootPath));

            _workspace = new TfsWorkspace(workspace, tfsServer);
            _rootPath = rootPath;
            Server = tfsServer;

            // Whichever form the root is given in, the other form is looked up through the
            // workspace mapping inside TfsUtil.Try.
            if (TfsPathUtil.IsLocalPath(rootPath))
            {
                _localPath = rootPath;
                _serverPath = TfsUtil.Try(() => workspace.GetServerItemForLocalItem(rootPath), "getting server item for local item", this);
                _rootPath = _serverPath;
            }
            else
            {
                _localPath = TfsUtil.Try(() => workspace.GetLocalItemForServerItem(rootPath), "getting local item for server item", this);
                _serverPath = rootPath;
            }

            // This runs after both branches so that _localPath is resolved before it is used for
            // the project lookup.
            _rootProject = new TfsProject(TfsUtil.Try(() => workspace.GetTeamProjectForLocalPath(this._localPath), "getting team project for local path" + _localPath, this.Server), this.Server);
        }

        /// <summary>
        /// Returns null when the workstation has no workspace information for the path. Otherwise
        /// it connects to the workspace's server URI using what tfsServer.GetNativeObject() returns
        /// and roots the new instance at localPath. Dispose on that instance disposes tfsServer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TfsRootedWorkspace GetWorkspaceForLocalPath(string localPath, TfsServer tfsServer)
        {
            var workspaceInfo = TfsUtil.Try(() => Workstation.Current.GetLocalWorkspaceInfo(localPath), "getting a workspace for the path " + localPath, null);
            if (workspaceInfo == null)
            {
                return null;
            }

            var collection = new TfsTeamProjectCollection(workspaceInfo.ServerUri, tfsServer.GetNativeObject());
            var versionControlServer = collection.GetService<VersionControlServer>();
            var workspace = versionControlServer.GetWorkspace(workspaceInfo);

            return new TfsRootedWorkspace(workspace, localPath, tfsServer);
        }

        /// <summary>
        /// A second call does nothing to the server, because Server is already null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if (Server != null)
            {
                Server.Dispose();
                Server = null;
            }

            _workspace = null;
        }

        /// <summary>
        /// Deletes the whole workspace through the wrapper, not only the mapping for this root.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete()
        {
            _workspace.Delete();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"{nameof(LocalPath)}: {_localPath}, {nameof(ServerPath)}: {_serverPath}";
        }

        /// <summary>
        /// Removes only the mapping for the local root and leaves the workspace itself in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveMapping()
        {
            _workspace.RemoveMapping(_localPath);
        }

        /// <summary>
        /// Defaults to a recursive search.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TfsItem> FindItems(string searchPattern)
        {
            return FindItems(searchPattern, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SourceControlStatusInfo GetSourceControlStatus(string path)
        {
            return _workspace.GetSourceControlStatus(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDictionary<string, SourceControlStatusInfo> GetSourceControlStatuses(IEnumerable<string> paths)
        {
            return _workspace.GetSourceControlStatuses(paths);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TfsItem> FindItems(string searchPattern, bool recurse)
        {
            return _rootProject.FindItems(VersionControlPath.MakeRelative($"{ServerPath}/{searchPattern}", _rootProject.ServerItem), recurse);
        }

        /// <summary>
        /// Edit and Delete take a CheckOut lock; any other change type takes no lock. The change is
        /// never recursive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, string path)
        {
            PendChange(changeType, path, false, changeType == ChangeType.Edit || changeType == ChangeType.Delete ? LockLevel.CheckOut : LockLevel.None);
        }

        /// <summary>
        /// A null path resolves to the root in GetFullPath, so the change applies to the whole
        /// root.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, bool isRecursive)
        {
            PendChange(changeType, (string)null, isRecursive);
        }

        /// <summary>
        /// Both paths go to the wrapper without passing through GetFullPath.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendRename(string oldPath, string newPath)
        {
            return _workspace.PendRename(oldPath, newPath, LockLevel.CheckOut);
        }

        /// <summary>
        /// The path is resolved by GetFullPath first, so a relative or blank path is accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, string path, bool isRecursive)
        {
            string fullPath = GetFullPath(path);
            _workspace.PendChange(changeType, fullPath, isRecursive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PendChange(ChangeType changeType, string path, bool isRecursive, LockLevel lockLevel)
        {
            string fullPath = GetFullPath(path);
            _workspace.PendChange(changeType, fullPath, isRecursive, lockLevel);
        }

        /// <summary>
        /// The file paths are passed through as given. The wrapper fills deletedFilePaths.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(string[] filePaths, string comment, out IEnumerable<string> deletedFilePaths)
        {
            return _workspace.CheckIn(filePaths, comment, out deletedFilePaths);
        }

        /// <summary>
        /// A null or empty array returns 0 without calling the wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Undo(string[] filePaths)
        {
            if (filePaths == null || filePaths.Length == 0)
            {
                return 0;
            }

            return _workspace.Undo(filePaths);
        }

        /// <summary>
        /// Limited to the root; excludedFiles are passed to the wrapper as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveUnversionFiles(IEnumerable<string> excludedFiles)
        {
            _workspace.RemoveUnversionedFiles(_rootPath, excludedFiles);
        }

        /// <summary>
        /// Checks in under the root path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(string comment)
        {
            return _workspace.CheckIn(_rootPath, comment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckIn(TfsPendingChangeCollection pendingChanges, string comment)
        {
            return _workspace.CheckIn(pendingChanges, comment);
        }

        /// <summary>
        /// Gets the pending changes under the root, as a collection that can check itself in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsPendingChangeCollection GetPendingChanges()
        {
            return _workspace.GetPendingChanges(_rootPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsPendingChangeCollection GetPendingChanges(IEnumerable<string> excludedItems)
        {
            return _workspace.GetPendingChanges(_rootPath, excludedItems);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendChange(ChangeType changeType, string[] paths)
        {
            return PendChange(changeType, paths, false);
        }

        /// <summary>
        /// Each path is resolved by GetFullPath. Unlike the single-path overload, no lock is taken
        /// for any change type. A null array throws ArgumentNullException from Select.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PendChange(ChangeType changeType, string[] paths, bool isRecursive)
        {
            var absolutePaths = paths.Select(GetFullPath).ToArray();
            return _workspace.PendChange(changeType, absolutePaths, isRecursive, LockLevel.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetLatest()
        {
            GetLatest(false);
        }

        /// <summary>
        /// These overloads default to no forced download and an empty exclusion list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer()
        {
            SynchronizeWithServer(false, Enumerable.Empty<string>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(bool forceRedownload)
        {
            SynchronizeWithServer(forceRedownload, Enumerable.Empty<string>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(IEnumerable<string> excludedFiles)
        {
            SynchronizeWithServer(false, excludedFiles);
        }

        /// <summary>
        /// preDeleteAction is handed to the wrapper, and the wrapper fills newFiles and
        /// modifiedFiles; forceRedownload is fixed at false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(IEnumerable<string> excludedFiles, Action<IEnumerable<string>> preDeleteAction, out IEnumerable<string> newFiles, out IEnumerable<string> modifiedFiles)
        {
            _workspace.SynchronizeWithServer(_rootPath, false, excludedFiles, preDeleteAction, out newFiles, out modifiedFiles);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SynchronizeWithServer(bool forceRedownload, IEnumerable<string> excludedFiles)
        {
            _workspace.SynchronizeWithServer(_rootPath, forceRedownload, excludedFiles);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetLatest(bool forceRedownload)
        {
            _workspace.GetLatest(_rootPath, forceRedownload);
        }

        /// <summary>
        /// Unlike PendChange, this passes the path to the wrapper without resolving it through
        /// GetFullPath.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetLatest(string path, bool forceRedownload = false)
        {
            _workspace.GetLatest(path, forceRedownload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> FindDeletedItems()
        {
            return _workspace.FindDeletedItems(_rootPath);
        }

        /// <summary>
        /// A null pattern is passed on to the wrapper for the root.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences()
        {
            return RetrieveTreeDifferences(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDifferenceResult RetrieveTreeDifferences(string searchPattern)
        {
            return _workspace.RetrieveTreeDifferences(_rootPath, searchPattern);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsInTfs(string path)
        {
            var fullPath = GetFullPath(path);
            return _workspace.ExistsInTfs(fullPath);
        }

        /// <summary>
        /// The path is passed unresolved, and the check is not recursive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLatestVersion(string path)
        {
            return IsLatestVersion(path, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLatestVersion(string path, bool isRecursive)
        {
            return _workspace.IsLatestVersion(path, isRecursive);
        }

        /// <summary>
        /// Flattens the pending sets under the given path, which need not be this root, into one
        /// pair per change: the local item as key and its owner's display name as value. A key can
        /// appear more than once, and a list of pairs allows that where a dictionary would not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<KeyValuePair<string, string>> GetPendingChangesForAllUsers(string rootPath)
        {
            var pendingchanges = new List<KeyValuePair<string, string>>();

            var pendingSets = _workspace.GetPendingSets(rootPath);
            foreach (var pendingSet in pendingSets)
            {
                //get the owner
                var ownerDisplayName = pendingSet.OwnerDisplayName;
                foreach (var pendingChange in pendingSet.PendingChanges)
                {
                    var localItemAndOwner = new KeyValuePair<string, string>(pendingChange.LocalItem, ownerDisplayName);
                    pendingchanges.Add(localItemAndOwner);
                }
            }

            return pendingchanges;
        }

        /// <summary>
        /// Checks run in this order: blank returns the server-form root; a rooted local path is
        /// kept; a relative local path is joined to _localPath and normalized, so ..\x collapses; a
        /// path starting with $ is kept; anything else is joined to _rootPath, so sub/b.cs becomes
        /// $/Proj/app/sub/b.cs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFullPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return _rootPath;
            }

            string fullPath;
            if (TfsPathUtil.IsLocalPath(path))
            {
                if (IOPath.IsPathRooted(path))
                {
                    fullPath = path;
                }
                else
                {
                    //Combine as windows
                    fullPath = IOPath.GetFullPath(IOPath.Combine(_localPath, path));
                }
            }
            else if (path.StartsWith("$"))
            {
                fullPath = path;
            }
            else
            {
                fullPath = VersionControlPath.Combine(_rootPath, path);
            }

            return fullPath;
        }
    }
}
