// Stand-in for Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer and Workstation. A team project
// collection is a local folder: its "$" sub-folder holds the latest version of every item ("$/P/a.txt" is
// <collection>/$/P/a.txt; a top-level folder is a team project) and state.xml holds what else the server knows:
// changeset numbers, deleted items, and the workspaces with their mappings and pending changes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Common;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class ServerState
    {
        public int LastChangeset;
        public List<ItemVersion> Versions = new List<ItemVersion>();
        public List<WorkspaceState> Workspaces = new List<WorkspaceState>();
    }

    public class ItemVersion
    {
        public string ServerItem;
        public bool IsFolder;
        public int ChangesetId;
        public int DeletionId;
    }

    public class WorkspaceState
    {
        public string Name;
        public string Owner;
        public string Computer;
        public List<WorkingFolder> Folders = new List<WorkingFolder>();
        public List<PendingChange> Changes = new List<PendingChange>();
    }

    public class VersionControlServer
    {
        private static readonly ConcurrentDictionary<string, VersionControlServer> s_Servers = new ConcurrentDictionary<string, VersionControlServer>(StringComparer.OrdinalIgnoreCase);
        private static readonly XmlSerializer s_Serializer = new XmlSerializer(typeof(ServerState));
        private static int s_LastOperationId;
        private readonly object m_Sync = new object();

        private VersionControlServer(Uri uri)
        {
            Uri = uri;
            Folder = uri.LocalPath;
        }

        public event EventHandler<GettingEventArgs> Getting;
        public event EventHandler<WorkspaceEventArgs> GetCompleted;
        public event EventHandler<OperationEventArgs> OperationStarting;
        public event EventHandler<OperationEventArgs> OperationFinished;
        public event EventHandler<ExceptionEventArgs> NonFatalError;

        public Uri Uri { get; }

        internal string Folder { get; }

        /// <summary>
        /// This stub reports the local user name without any domain, while the client reports the
        /// identity the server authenticated.
        /// </summary>
        public string AuthorizedUser => Environment.UserName;

        /// <summary>Set to stop the running get; the get then throws OperationCanceledException and clears it.</summary>
        public bool Canceled { get; set; }

        /// <summary>One instance per collection folder, as the client keeps one per collection.</summary>
        internal static VersionControlServer For(Uri uri) => s_Servers.GetOrAdd(Path.GetFullPath(uri.LocalPath), folder => new VersionControlServer(uri));

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public ItemSet GetItems(string itemSpec, RecursionType recursion)
            => GetItems(itemSpec, VersionSpec.Latest, recursion, DeletedState.NonDeleted, ItemType.Any, false);

        /// <summary>
        /// The version and generateDownloadUrls are ignored in this stub, so items always come from
        /// the latest state. The client returns the items as of the given version.
        /// </summary>
        public ItemSet GetItems(string itemSpec, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType, bool generateDownloadUrls)
        {
            var serverItem = VersionControlPath.IsServerItem(itemSpec) ? itemSpec : GetWorkspace(Workstation.Current.GetLocalWorkspaceInfo(itemSpec)
                ?? throw new InvalidOperationException("There is no working folder mapping for " + itemSpec + ".")).GetServerItemForLocalItem(itemSpec);
            return new ItemSet(Use(false, state => Query(state, serverItem, recursion, deletedState, itemType)));
        }

        public bool ServerItemExists(string path, ItemType itemType)
            => GetItems(path, VersionSpec.Latest, RecursionType.None, DeletedState.NonDeleted, itemType, false).Items.Length > 0;

        /// <summary>
        /// The refresh flag is ignored in this stub, and every call reads the team projects again
        /// from the "$" folder.
        /// </summary>
        public TeamProject[] GetAllTeamProjects(bool refresh)
            => GetItems("$/*", VersionSpec.Latest, RecursionType.OneLevel, DeletedState.NonDeleted, ItemType.Folder, false).Items
                .Select(item => new TeamProject(this, VersionControlPath.GetFileName(item.ServerItem))).ToArray();

        /// <summary>Only "Read" where the server's copy is read-only; "Read", "PendChange" and "Checkin" otherwise.</summary>
        public string[] GetEffectivePermissions(string identityName, string item)
        {
            var serverItem = VersionControlPath.IsServerItem(item) ? item : GetItems(item, RecursionType.None).Items.FirstOrDefault()?.ServerItem;
            if (serverItem == null || !Exists(serverItem))
                return new string[0];
            var disk = DiskPath(serverItem);
            return File.Exists(disk) && new FileInfo(disk).IsReadOnly ? new[] { "Read" } : new[] { "Read", "PendChange", "Checkin" };
        }

        public Workspace CreateWorkspace(string name)
        {
            Use(true, state =>
            {
                if (state.Workspaces.Any(workspace => Same(workspace.Name, name) && Same(workspace.Owner, AuthorizedUser)))
                    throw new InvalidOperationException("The workspace " + name + " already exists.");
                state.Workspaces.Add(new WorkspaceState { Name = name, Owner = AuthorizedUser, Computer = Environment.MachineName });
                return state;
            });
            Workstation.Current.EnsureUpdateWorkspaceInfoCache(this, AuthorizedUser);
            return new Workspace(this, name, AuthorizedUser, Environment.MachineName);
        }

        /// <summary>A null argument matches any workspace name, owner or computer.</summary>
        public Workspace[] QueryWorkspaces(string workspaceName, string ownerName, string computer)
            => Use(false, state => state.Workspaces
                .Where(workspace => (workspaceName == null || Same(workspace.Name, workspaceName)) && (ownerName == null || Same(workspace.Owner, ownerName)) && (computer == null || Same(workspace.Computer, computer)))
                .Select(workspace => new Workspace(this, workspace.Name, workspace.Owner, workspace.Computer)).ToArray());

        public Workspace GetWorkspace(WorkspaceInfo workspaceInfo)
            => QueryWorkspaces(workspaceInfo.Workspace.Name, workspaceInfo.Workspace.OwnerDisplayName, workspaceInfo.Workspace.Computer).FirstOrDefault()
               ?? throw new InvalidOperationException("The workspace " + workspaceInfo.DisplayName + " does not exist.");

        internal string DiskPath(string serverItem) => Path.Combine(Folder, Path.Combine(VersionControlPath.GetFullPath(serverItem).Split('/')));

        internal bool Exists(string serverItem) => File.Exists(DiskPath(serverItem)) || Directory.Exists(DiskPath(serverItem));

        /// <summary>Loads the server's state, runs the action on it and, if asked, stores it again; one caller at a time.</summary>
        internal T Use<T>(bool save, Func<ServerState, T> action)
        {
            lock (m_Sync)
            {
                var statePath = Path.Combine(Folder, "state.xml");
                ServerState state;
                if (File.Exists(statePath))
                    using (var stream = File.OpenRead(statePath))
                        state = (ServerState)s_Serializer.Deserialize(stream);
                else
                    state = new ServerState();
                var result = action(state);
                if (save)
                    using (var stream = File.Create(statePath))
                        s_Serializer.Serialize(stream, state);
                return result;
            }
        }

        /// <summary>
        /// An existing folder (or, without recursion, an existing item) gives itself and the items below it as far as
        /// the recursion reaches. Otherwise the last segment is a name pattern (* and ?) matched in the parent folder,
        /// and with full recursion in every folder below the parent.
        /// </summary>
        internal Item[] Query(ServerState state, string serverPath, RecursionType recursion, DeletedState deletedState, ItemType itemType)
        {
            var root = DiskPath("$/");
            var versions = state.Versions.Where(version => version.DeletionId == 0).GroupBy(version => version.ServerItem, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.Last().ChangesetId, StringComparer.OrdinalIgnoreCase);
            var live = deletedState == DeletedState.Deleted || !Directory.Exists(root) ? Enumerable.Empty<Item>() : new[] { root }.Concat(Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories)).Select(disk =>
            {
                var item = VersionControlPath.GetFullPath("$/" + disk.Substring(root.Length));
                return new Item(this, item, Directory.Exists(disk) ? ItemType.Folder : ItemType.File, versions.TryGetValue(item, out var changesetId) ? changesetId : 1, 0, disk);
            });
            var deleted = deletedState == DeletedState.NonDeleted ? Enumerable.Empty<Item>() : state.Versions.Where(version => version.DeletionId != 0)
                .Select(version => new Item(this, version.ServerItem, version.IsFolder ? ItemType.Folder : ItemType.File, version.ChangesetId, version.DeletionId, DiskPath(version.ServerItem)));
            var all = live.Concat(deleted).ToList();

            var path = VersionControlPath.GetFullPath(serverPath);
            var exact = all.FirstOrDefault(item => item.DeletionId == 0 && Same(item.ServerItem, path));
            Func<Item, bool> match;
            if (exact != null && (exact.ItemType == ItemType.Folder || recursion == RecursionType.None))
            {
                match = item => Same(item.ServerItem, path)
                                || recursion == RecursionType.Full && VersionControlPath.IsSubItem(item.ServerItem, path)
                                || recursion == RecursionType.OneLevel && item.ServerItem != "$/" && Same(VersionControlPath.GetFolderName(item.ServerItem), path);
            }
            else
            {
                var parent = VersionControlPath.GetFolderName(path);
                var pattern = new Regex("^" + Regex.Escape(VersionControlPath.GetFileName(path)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                match = item => item.ServerItem != "$/" && pattern.IsMatch(VersionControlPath.GetFileName(item.ServerItem))
                                && (recursion == RecursionType.Full ? VersionControlPath.IsSubItem(item.ServerItem, parent) : Same(VersionControlPath.GetFolderName(item.ServerItem), parent));
            }

            return all.Where(match).Where(item => itemType == ItemType.Any || item.ItemType == itemType).OrderBy(item => item.ServerItem, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        internal T Operation<T>(string type, Func<T> action)
        {
            var eventArgs = new OperationEventArgs(type, Interlocked.Increment(ref s_LastOperationId));
            OperationStarting?.Invoke(this, eventArgs);
            try
            {
                return action();
            }
            finally
            {
                OperationFinished?.Invoke(this, eventArgs);
            }
        }

        internal void RaiseFailures(IEnumerable<Failure> failures)
        {
            foreach (var failure in failures)
                NonFatalError?.Invoke(this, new ExceptionEventArgs(new InvalidOperationException(failure.GetFormattedMessage()), failure));
        }

        internal void RaiseGetting(GetOperation operation) => Getting?.Invoke(this, new GettingEventArgs(operation));

        internal void RaiseGetCompleted(Workspace workspace) => GetCompleted?.Invoke(this, new WorkspaceEventArgs(workspace));
    }

    /// <summary>The workspaces of this process's user on this computer, on every collection the process has used.</summary>
    public sealed class Workstation
    {
        private readonly ConcurrentDictionary<VersionControlServer, string> m_Servers = new ConcurrentDictionary<VersionControlServer, string>();

        public static Workstation Current { get; } = new Workstation();

        /// <summary>
        /// This only records the server and owner for later queries. Nothing is read from the
        /// server or kept in a local workspace cache, as the client does.
        /// </summary>
        public void EnsureUpdateWorkspaceInfoCache(VersionControlServer server, string ownerName)
        {
            m_Servers[server] = ownerName;
        }

        public WorkspaceInfo[] GetAllLocalWorkspaceInfo()
            => m_Servers.SelectMany(server => server.Key.QueryWorkspaces(null, server.Value, Environment.MachineName)).Select(workspace => new WorkspaceInfo(workspace)).ToArray();

        /// <summary>Null when no workspace maps the path.</summary>
        public WorkspaceInfo GetLocalWorkspaceInfo(string localPath)
            => GetAllLocalWorkspaceInfo().FirstOrDefault(info => info.Workspace.IsLocalPathMapped(localPath));
    }

    public sealed class WorkspaceInfo
    {
        internal WorkspaceInfo(Workspace workspace)
        {
            Workspace = workspace;
        }

        internal Workspace Workspace { get; }

        public Uri ServerUri => Workspace.VersionControlServer.Uri;

        public string DisplayName => Workspace.DisplayName;

        public Workspace GetWorkspace(TfsTeamProjectCollection collection) => collection.GetService<VersionControlServer>().GetWorkspace(this);
    }
}
