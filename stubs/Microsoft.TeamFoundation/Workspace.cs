// Stand-in for Microsoft.TeamFoundation.VersionControl.Client.Workspace: a named set of mappings from server folders
// to local folders, with the changes pended in it, kept in the collection's state (see VersionControlServer). Files
// fetched or checked in are made read-only locally; pending an edit makes them writable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.TeamFoundation.VersionControl.Common;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Workspace
    {
        internal Workspace(VersionControlServer server, string name, string owner, string computer)
        {
            VersionControlServer = server;
            Name = name;
            OwnerDisplayName = owner;
            Computer = computer;
        }

        public VersionControlServer VersionControlServer { get; }
        public string Name { get; }
        public string OwnerDisplayName { get; }
        public string DisplayName => Name;
        public string Computer { get; }

        public WorkingFolder[] Folders => Use(false, (state, workspace) => workspace.Folders.ToArray());

        public void Delete() => Use(true, (state, workspace) => state.Workspaces.Remove(workspace));

        /// <summary>A local folder can be mapped by one workspace on a computer only.</summary>
        public void CreateMapping(WorkingFolder folder) => Use(true, (state, workspace) =>
        {
            var localItem = Local(folder.LocalItem);
            if (state.Workspaces.Any(other => Same(other.Computer, Computer) && other.Folders.Any(mapped => Same(mapped.LocalItem, localItem))))
                throw new InvalidOperationException("The path " + localItem + " is already mapped in a workspace.");
            workspace.Folders.Add(new WorkingFolder(VersionControlPath.GetFullPath(folder.ServerItem), localItem));
            return 0;
        });

        public void DeleteMapping(WorkingFolder folder) => Use(true, (state, workspace) => workspace.Folders.RemoveAll(mapped => Same(mapped.LocalItem, Local(folder.LocalItem))));

        public bool IsLocalPathMapped(string localPath) => Use(false, (state, workspace) => ToServer(workspace, localPath) != null);

        public bool IsServerPathMapped(string serverPath) => Use(false, (state, workspace) => ToLocal(workspace, serverPath) != null);

        public string GetServerItemForLocalItem(string localItem)
            => Use(false, (state, workspace) => ToServer(workspace, localItem)) ?? throw new InvalidOperationException("There is no working folder mapping for " + localItem + ".");

        public string GetLocalItemForServerItem(string serverItem)
            => Use(false, (state, workspace) => ToLocal(workspace, serverItem)) ?? throw new InvalidOperationException("There is no working folder mapping for " + serverItem + ".");

        /// <summary>The team project is the top-level server folder the path maps into.</summary>
        public TeamProject GetTeamProjectForLocalPath(string localPath)
        {
            var serverItem = GetServerItemForLocalItem(localPath);
            return serverItem == "$/" ? null : new TeamProject(VersionControlServer, serverItem.Split('/')[1]);
        }

        public PendingChange[] GetPendingChanges(string item, RecursionType recursion) => GetPendingChanges(new[] { item }, recursion);

        public PendingChange[] GetPendingChanges(string[] items, RecursionType recursion)
            => Use(false, (state, workspace) => Pending(workspace, workspace, items, recursion));

        public IEnumerable<PendingChange> GetPendingChangesEnumerable(string item, RecursionType recursion) => GetPendingChanges(item, recursion);

        /// <summary>The changes of every workspace (or the named one, or one user's) on the items; local paths are read through this workspace's mappings.</summary>
        public PendingSet[] QueryPendingSets(string[] items, RecursionType recursion, string queryWorkspaceName, string queryUserName, bool includeDownloadInfo)
            => Use(false, (state, workspace) => state.Workspaces
                .Where(other => (queryWorkspaceName == null || Same(other.Name, queryWorkspaceName)) && (queryUserName == null || Same(other.Owner, queryUserName)))
                .Select(other => new PendingSet(other.Owner, Pending(workspace, other, items, recursion)))
                .Where(pendingSet => pendingSet.PendingChanges.Length > 0).ToArray());

        /// <summary>
        /// fileType is ignored in this stub.
        /// </summary>
        public int PendAdd(string[] paths, bool recursive, string fileType, LockLevel lockLevel) => PendAll((state, workspace, failures) =>
        {
            var count = 0;
            foreach (var path in paths)
            {
                var localItem = VersionControlPath.IsServerItem(path) ? ToLocal(workspace, path) : Local(path);
                var entries = localItem != null && recursive && Directory.Exists(localItem) ? Directory.EnumerateFileSystemEntries(localItem, "*", SearchOption.AllDirectories) : Enumerable.Empty<string>();
                foreach (var entry in new[] { localItem }.Concat(entries))
                {
                    var serverItem = entry == null ? null : ToServer(workspace, entry);
                    if (serverItem == null || !File.Exists(entry) && !Directory.Exists(entry))
                        failures.Add(new Failure("ItemNotFound", "The item " + (entry ?? path) + " does not exist or is not mapped."));
                    else if (!VersionControlServer.Exists(serverItem) && !workspace.Changes.Any(change => Same(change.ServerItem, serverItem)) && Pend(state, workspace, serverItem, entry, ChangeType.Add, lockLevel, failures))
                        count++;
                }
            }

            return count;
        });

        /// <summary>
        /// fileType is ignored in this stub.
        /// </summary>
        public int PendEdit(string[] paths, RecursionType recursion, string fileType, LockLevel lockLevel) => PendAll((state, workspace, failures) =>
        {
            var count = 0;
            foreach (var path in paths)
            {
                var serverItem = ServerOf(workspace, path);
                var items = serverItem == null ? new Item[0] : VersionControlServer.Query(state, serverItem, recursion, DeletedState.NonDeleted, ItemType.File);
                if (items.Length == 0 && !workspace.Changes.Any(change => change.IsAdd && Same(change.ServerItem, serverItem)))
                    failures.Add(new Failure("ItemNotFound", "The item " + path + " does not exist on the server or is not mapped."));
                foreach (var item in items)
                {
                    var localItem = ToLocal(workspace, item.ServerItem);
                    if (localItem == null || !Pend(state, workspace, item.ServerItem, localItem, ChangeType.Edit, lockLevel, failures))
                        continue;
                    count++;
                    if (File.Exists(localItem))
                        File.SetAttributes(localItem, File.GetAttributes(localItem) & ~FileAttributes.ReadOnly);
                }
            }

            return count;
        });

        /// <summary>Deleting an item whose add is still pending undoes the add; the local copy is removed only with deleteLocalItem.</summary>
        public int PendDelete(string[] paths, RecursionType recursion, LockLevel lockLevel, bool deleteLocalItem) => PendAll((state, workspace, failures) =>
        {
            var count = 0;
            foreach (var path in paths)
            {
                var serverItem = ServerOf(workspace, path);
                var localItem = serverItem == null ? null : ToLocal(workspace, serverItem);
                if (serverItem != null && workspace.Changes.RemoveAll(change => change.IsAdd && VersionControlPath.IsSubItem(change.ServerItem, serverItem)) > 0)
                    count++;
                else if (localItem == null || !VersionControlServer.Exists(serverItem))
                    failures.Add(new Failure("ItemNotFound", "The item " + path + " does not exist on the server or is not mapped."));
                else if (Pend(state, workspace, serverItem, localItem, ChangeType.Delete, lockLevel, failures))
                {
                    count++;
                    if (deleteLocalItem && File.Exists(localItem))
                        File.Delete(localItem);
                }
            }

            return count;
        });

        /// <summary>
        /// detectPendingChanges is ignored in this stub.
        /// </summary>
        public int PendRename(string oldPath, string newPath, LockLevel lockLevel, bool updateDisk, bool detectPendingChanges) => PendAll((state, workspace, failures) =>
        {
            var oldItem = ServerOf(workspace, oldPath);
            var newItem = ServerOf(workspace, newPath);
            var change = workspace.Changes.FirstOrDefault(pending => Same(pending.ServerItem, oldItem));
            if (oldItem == null || newItem == null || change == null && !VersionControlServer.Exists(oldItem))
            {
                failures.Add(new Failure("ItemNotFound", "The item " + oldPath + " does not exist on the server or is not mapped."));
                return 0;
            }

            var oldLocalItem = ToLocal(workspace, oldItem);
            if (change == null && !Pend(state, workspace, oldItem, oldLocalItem, ChangeType.Rename, lockLevel, failures))
                return 0;
            change = change ?? workspace.Changes.Last();
            if (!change.IsAdd)
            {
                change.ChangeType |= ChangeType.Rename;
                change.SourceServerItem = change.SourceServerItem ?? oldItem;
            }

            change.ServerItem = newItem;
            change.LocalItem = ToLocal(workspace, newItem);
            if (updateDisk && File.Exists(oldLocalItem) && !File.Exists(change.LocalItem))
                File.Move(oldLocalItem, change.LocalItem);
            return 1;
        });

        /// <summary>Applies the changes to the server's copy as one new changeset and returns its number.</summary>
        public int CheckIn(PendingChange[] changes, string comment) => VersionControlServer.Operation("CheckIn", () => Use(true, (state, workspace) =>
        {
            var pending = changes.Select(change => workspace.Changes.FirstOrDefault(stored => Same(stored.ServerItem, change.ServerItem))
                                                    ?? throw new InvalidOperationException("There is no pending change on " + change.ServerItem + ".")).ToList();
            var missing = pending.FirstOrDefault(change => !change.IsDelete && change.ItemType == ItemType.File && !File.Exists(change.LocalItem));
            if (missing != null)
                throw new FileNotFoundException("The local file of " + missing.ServerItem + " is missing.", missing.LocalItem);

            var changesetId = ++state.LastChangeset;
            foreach (var change in pending.OrderBy(change => change.ServerItem.Length))
            {
                var disk = VersionControlServer.DiskPath(change.ServerItem);
                if (change.IsDelete)
                {
                    foreach (var item in VersionControlServer.Query(state, change.ServerItem, RecursionType.Full, DeletedState.NonDeleted, ItemType.Any))
                        SetVersion(state, item.ServerItem, item.ItemType == ItemType.Folder, changesetId, changesetId);
                    if (Directory.Exists(disk))
                        Directory.Delete(disk, true);
                    else
                        File.Delete(disk);
                }
                else
                {
                    var sourceDisk = change.SourceServerItem == null ? null : VersionControlServer.DiskPath(change.SourceServerItem);
                    Directory.CreateDirectory(Path.GetDirectoryName(disk));
                    if (File.Exists(sourceDisk))
                        File.Move(sourceDisk, disk);
                    if (change.SourceServerItem != null)
                        SetVersion(state, change.SourceServerItem, change.ItemType == ItemType.Folder, changesetId, changesetId);
                    if (change.ItemType == ItemType.Folder)
                        Directory.CreateDirectory(disk);
                    else
                    {
                        File.Copy(change.LocalItem, disk, true);
                        File.SetAttributes(change.LocalItem, FileAttributes.ReadOnly);
                    }

                    SetVersion(state, change.ServerItem, change.ItemType == ItemType.Folder, changesetId, 0);
                }

                workspace.Changes.Remove(change);
            }

            return changesetId;
        }));

        /// <summary>An undone add leaves its local file unversioned; other changes get the server's copy back.</summary>
        public int Undo(PendingChange[] changes) => Use(true, (state, workspace) =>
        {
            var count = 0;
            foreach (var change in changes)
            {
                var stored = workspace.Changes.FirstOrDefault(pending => Same(pending.ServerItem, change.ServerItem));
                if (stored == null || !workspace.Changes.Remove(stored))
                    continue;
                count++;
                var serverItem = stored.SourceServerItem ?? stored.ServerItem;
                var localItem = ToLocal(workspace, serverItem);
                if (stored.IsAdd || localItem == null)
                    continue;
                if (stored.SourceServerItem != null && File.Exists(stored.LocalItem) && !File.Exists(localItem))
                    File.Move(stored.LocalItem, localItem);
                if (File.Exists(VersionControlServer.DiskPath(serverItem)))
                    Download(serverItem, localItem);
            }

            return count;
        });

        /// <summary>
        /// The version is ignored in this stub, because GetRequest's version never reaches the
        /// query, so every get brings the latest version. The client gets the version asked for.
        /// </summary>
        public GetStatus Get(string[] items, VersionSpec version, RecursionType recursion, GetOptions options)
            => Get(items.Select(item => new GetRequest(item, recursion, version)).ToArray(), options, null, null);

        public GetStatus Get(GetRequest request, GetOptions options) => Get(new[] { request }, options, null, null);

        /// <summary>
        /// Brings the local copies of the requested items to the server's latest version: missing or different files
        /// are fetched, local copies of items deleted on the server are removed; items with a pending change are left
        /// alone. With Preview the operations are only counted and handed to the callback.
        /// </summary>
        public GetStatus Get(GetRequest[] requests, GetOptions options, GetOperationsCallback callback, object userData)
        {
            var operations = Use(false, (state, workspace) => requests.SelectMany(request =>
            {
                var serverItem = ServerOf(workspace, request.ItemSpec.Item);
                var items = serverItem == null ? new Item[0] : VersionControlServer.Query(state, serverItem, request.ItemSpec.RecursionType, DeletedState.Any, ItemType.Any);
                return items.Where(item => !workspace.Changes.Any(change => Same(change.ServerItem, item.ServerItem)))
                            .Select(item => GetOperationFor(item, ToLocal(workspace, item.ServerItem), options));
            }).Where(operation => operation != null).ToList());

            callback?.Invoke(this, operations.ToArray(), userData);
            if (!options.HasFlag(GetOptions.Preview))
            {
                VersionControlServer.Operation("Get", () =>
                {
                    foreach (var operation in operations)
                    {
                        if (VersionControlServer.Canceled)
                        {
                            VersionControlServer.Canceled = false;
                            throw new OperationCanceledException();
                        }

                        if (operation.IsDelete && Directory.Exists(operation.SourceLocalItem))
                            Directory.Delete(operation.SourceLocalItem, true);
                        else if (operation.IsDelete)
                        {
                            File.SetAttributes(operation.SourceLocalItem, FileAttributes.Normal);
                            File.Delete(operation.SourceLocalItem);
                        }
                        else if (operation.ItemType == ItemType.Folder)
                            Directory.CreateDirectory(operation.TargetLocalItem);
                        else
                            Download(operation.ServerItem, operation.TargetLocalItem);
                        VersionControlServer.RaiseGetting(operation);
                    }

                    return operations.Count;
                });
                VersionControlServer.RaiseGetCompleted(this);
            }

            return new GetStatus(operations.Count);
        }

        private static GetOperation GetOperationFor(Item item, string localItem, GetOptions options)
        {
            var exists = File.Exists(localItem) || Directory.Exists(localItem);
            if (localItem == null || item.DeletionId != 0 && !exists || item.ItemType == ItemType.Folder && item.DeletionId == 0 && exists)
                return null;
            // A writable local file whose content differs is overwritten in this stub even without
            // GetOptions.Overwrite. The client reports a conflict for such a file instead.
            if (item.DeletionId == 0 && exists && !options.HasFlag(GetOptions.GetAll))
            {
                using (var stream = File.OpenRead(localItem))
                    if (MD5.Create().ComputeHash(stream).SequenceEqual(item.HashValue))
                        return null;
            }

            return new GetOperation
            {
                ServerItem = item.ServerItem,
                ItemType = item.ItemType,
                DeletionId = item.DeletionId,
                SourceLocalItem = exists ? localItem : null,
                TargetLocalItem = item.DeletionId != 0 ? null : localItem
            };
        }

        private void Download(string serverItem, string localItem)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localItem));
            if (File.Exists(localItem))
                File.SetAttributes(localItem, FileAttributes.Normal);
            File.Copy(VersionControlServer.DiskPath(serverItem), localItem, true);
            File.SetAttributes(localItem, FileAttributes.ReadOnly);
        }

        /// <summary>Records one pending change, merged into one already pended on the item. Another workspace's lock or a read-only server copy refuses it.</summary>
        private bool Pend(ServerState state, WorkspaceState workspace, string serverItem, string localItem, ChangeType changeType, LockLevel lockLevel, List<Failure> failures)
        {
            // In this stub any lock held by another workspace refuses every change, and any lock
            // level other than None is stored as one Lock flag. The client refuses a pend only
            // under a check-out lock, while a check-in lock blocks only the other workspace's
            // check-in.
            var locker = state.Workspaces.FirstOrDefault(other => other != workspace && other.Changes.Any(change => change.IsLock && Same(change.ServerItem, serverItem)));
            var disk = VersionControlServer.DiskPath(serverItem);
            if (locker != null)
                failures.Add(new Failure("ItemLocked", "The item " + serverItem + " is locked for check-out by " + locker.Owner + " in workspace " + locker.Name + "."));
            else if (changeType != ChangeType.Add && File.Exists(disk) && new FileInfo(disk).IsReadOnly)
                failures.Add(new Failure("PermissionDenied", "You do not have permission to change " + serverItem + "."));
            else
            {
                var change = workspace.Changes.FirstOrDefault(pending => Same(pending.ServerItem, serverItem));
                if (change == null)
                    workspace.Changes.Add(change = new PendingChange { ServerItem = serverItem, LocalItem = localItem, ItemType = Directory.Exists(disk) || Directory.Exists(localItem) ? ItemType.Folder : ItemType.File });
                change.ChangeType |= changeType | (lockLevel == LockLevel.None ? ChangeType.None : ChangeType.Lock);
                return true;
            }

            return false;
        }

        private int PendAll(Func<ServerState, WorkspaceState, List<Failure>, int> action)
        {
            var failures = new List<Failure>();
            var count = Use(true, (state, workspace) => action(state, workspace, failures));
            VersionControlServer.RaiseFailures(failures);
            return count;
        }

        private static void SetVersion(ServerState state, string serverItem, bool isFolder, int changesetId, int deletionId)
        {
            state.Versions.RemoveAll(version => Same(version.ServerItem, serverItem));
            state.Versions.Add(new ItemVersion { ServerItem = serverItem, IsFolder = isFolder, ChangesetId = changesetId, DeletionId = deletionId });
        }

        private T Use<T>(bool save, Func<ServerState, WorkspaceState, T> action)
            => VersionControlServer.Use(save, state => action(state, state.Workspaces.FirstOrDefault(workspace => Same(workspace.Name, Name) && Same(workspace.Owner, OwnerDisplayName))
                                                                    ?? throw new InvalidOperationException("The workspace " + Name + " does not exist.")));

        private static PendingChange[] Pending(WorkspaceState mappings, WorkspaceState workspace, string[] items, RecursionType recursion)
        {
            var serverItems = items.Select(item => ServerOf(mappings, item)).Where(serverItem => serverItem != null).ToList();
            return workspace.Changes.Where(change => serverItems.Any(serverItem => Same(change.ServerItem, serverItem)
                || recursion == RecursionType.Full && VersionControlPath.IsSubItem(change.ServerItem, serverItem)
                || recursion == RecursionType.OneLevel && Same(VersionControlPath.GetFolderName(change.ServerItem), serverItem))).ToArray();
        }

        private static bool Same(string a, string b) => VersionControlServer.Same(a, b);

        private static string Local(string path)
        {
            var full = Path.GetFullPath(path);
            return full.Length > Path.GetPathRoot(full).Length ? full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : full;
        }

        private static string ServerOf(WorkspaceState workspace, string item)
            => VersionControlPath.IsServerItem(item) ? VersionControlPath.GetFullPath(item) : ToServer(workspace, item);

        /// <summary>The server item a local path maps to through the deepest mapping that holds it, or null.</summary>
        private static string ToServer(WorkspaceState workspace, string localPath)
        {
            var localItem = Local(localPath);
            var folder = workspace.Folders.Where(mapped => Same(localItem, mapped.LocalItem) || localItem.StartsWith(mapped.LocalItem.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                          .OrderByDescending(mapped => mapped.LocalItem.Length).FirstOrDefault();
            return folder == null ? null : VersionControlPath.GetFullPath(folder.ServerItem + "/" + localItem.Substring(folder.LocalItem.Length).Replace('\\', '/'));
        }

        /// <summary>The local path a server item maps to through the deepest mapping that holds it, or null.</summary>
        private static string ToLocal(WorkspaceState workspace, string serverPath)
        {
            var serverItem = VersionControlPath.GetFullPath(serverPath);
            var folder = workspace.Folders.Where(mapped => VersionControlPath.IsSubItem(serverItem, mapped.ServerItem)).OrderByDescending(mapped => mapped.ServerItem.Length).FirstOrDefault();
            var relative = folder == null ? null : VersionControlPath.MakeRelative(serverItem, folder.ServerItem);
            return relative == null ? null : relative.Length == 0 ? folder.LocalItem : Path.Combine(folder.LocalItem, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
