using System;
using System.Collections.Generic;
using static System.Environment;
using System.Linq;
using Renravel.Utility.TeamFoundation.Exceptions;
using Renravel.Utility.TeamFoundation.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// A TFS Collection
    /// </summary>
    /// <remarks>
    /// A server contains a collection of Team Projects and Workspaces
    /// For example server might be Prod, and project collection might be DefaultCollection
    /// </remarks>
    public partial class TfsCollection : TfsVersionControlContainer, IDisposable
    {
        private readonly string _serverItem;
        private TfsTeamProjectCollection _teamProjectCollection;
        private TeamProject[] _projects;

        /// <inheritdoc />
        public override string ServerItem => _serverItem;

        /// <summary>
        /// The project list is fetched once and cached for the life of this object; projects added
        /// on the server later are not seen. If the fetch throws, nothing is cached and the next
        /// access retries.
        /// </summary>
        private IEnumerable<TeamProject> Projects => _projects ?? (_projects = TfsUtil.Try(() => _teamProjectCollection.GetService<VersionControlServer>().GetAllTeamProjects(true), "getting a list of available team projects", this));

        /// <summary>
        /// Creates TfsCollection
        /// </summary>
        /// <param name="teamProjectCollection">The project collection to look at</param>
        /// <param name="tfsServer">The server to use</param>
        internal TfsCollection(TfsTeamProjectCollection teamProjectCollection, TfsServer tfsServer)
            : this(teamProjectCollection, tfsServer, "$\\")
        {
        }

        /// <summary>
        /// Creates TfsCollection rooted at the given server path.
        /// </summary>
        /// <param name="teamProjectCollection">The project collection to look at</param>
        /// <param name="tfsServer">The server to use</param>
        /// <param name="baseServerPath">The server path the collection's items are found under</param>
        internal TfsCollection(TfsTeamProjectCollection teamProjectCollection, TfsServer tfsServer, string baseServerPath)
            : base(tfsServer, TfsController.GetController(teamProjectCollection.GetService<VersionControlServer>(), tfsServer))
        {
            _teamProjectCollection = teamProjectCollection;
            _serverItem = TfsPathUtil.ResolveServerPath(baseServerPath);
        }

        private TfsController VersionControl => GetVersionControlServer();

        /// <summary>
        /// Disposes the TFS project collection.
        /// </summary>
        public void Dispose()
        {
            // Dispose may be called more than once: the field is nulled after disposal. Any later
            // call that reaches the collection then fails with a null reference.
            if (_teamProjectCollection != null)
            {
                _teamProjectCollection.Dispose();
                _teamProjectCollection = null;
            }
        }

        /// <summary>
        /// Enumerates the Project Names in this Server.
        /// </summary>
        public List<string> GetProjectNames()
        {
            return Projects.Select(teamProject => teamProject.Name).ToList();
        }

        /// <summary>
        /// Gets the Source Control Workspaces On This Computer.
        /// </summary>
        public IEnumerable<TfsWorkspace> GetWorkspaces()
        {
            // Only workspaces owned by the current owner on this machine are returned. The Select
            // is deferred, so TfsWorkspace objects are built when the caller enumerates, outside
            // the Try wrapper.
            return TfsUtil.Try(
                () => _teamProjectCollection.GetService<VersionControlServer>().QueryWorkspaces(null, VersionControl.AuthorizedUser, MachineName)
                                      .Select(o => new TfsWorkspace(o, Server))
                , "getting a list of available workspaces"
                , this);
        }

        /// <summary>
        /// Gets a workspace by its name.
        /// </summary>
        /// <param name="workspaceName">The name of the workspace to find</param>
        /// <returns>The workspace, or null if none has that name.</returns>
        public TfsWorkspace FindWorkspaceByName(string workspaceName)
        {
            // Unlike GetWorkspaces, FirstOrDefault runs inside the Try, so query errors are
            // wrapped here and a missing name yields null rather than throwing.
            return TfsUtil.Try(
                () => _teamProjectCollection.GetService<VersionControlServer>()
                                  .QueryWorkspaces(workspaceName, VersionControl.AuthorizedUser, MachineName)
                                  .Select(workspace => new TfsWorkspace(workspace, Server)).FirstOrDefault()
                    , "finding workspace with name " + workspaceName
                    , this);
        }

        /// <summary>
        /// Updates the local workstation cache to make sure it is synced with TFS.
        /// </summary>
        public void UpdateWorkstationCache()
        {
            VersionControl.CacheWorkspaceInfo();
        }

        /// <summary>
        /// Creates a workspace for this server and owner.
        /// </summary>
        /// <param name="workspaceName">The workspace name to create.</param>
        public TfsWorkspace CreateWorkspace(string workspaceName)
        {
            // No existence check is made; use TryCreateWorkspace when the name may already be
            // taken on this machine.
            return new TfsWorkspace(TfsUtil.Try(() => _teamProjectCollection.GetService<VersionControlServer>().CreateWorkspace(workspaceName), "creating workspace " + workspaceName, this), Server);
        }

        /// <summary>
        /// Attempts to create a workspace with a given name. 
        /// If the workspace already exists we return false with the workspace that already exists.
        /// </summary>
        /// <param name="workspaceName">Workspace name</param>
        /// <param name="workspace">Resulting workspace</param>
        /// <returns>True if the workspace was created, false if it already existed and is returned as an out param.</returns>
        public bool TryCreateWorkspace(string workspaceName, out TfsWorkspace workspace)
        {
            // Find and create are two separate server calls, so a workspace created elsewhere in
            // between still reaches CreateWorkspace.
            var currentWorkspace = FindWorkspaceByName(workspaceName);

            if (currentWorkspace != null)
            {
                workspace = currentWorkspace;
                return false;
            }

            workspace = CreateWorkspace(workspaceName);
            return true;
        }

        /// <summary>
        /// Finds a project by name
        /// </summary>
        /// <param name="projectName">Project name to search for.</param>
        /// <exception cref="InvalidProjectNameException">Thrown when project name is invalid.</exception>
        public TfsProject FindProjectByName(string projectName)
        {
            // Name matching is an exact, case-sensitive string comparison against the cached
            // project list.
            var project = TfsUtil.Try(() => Projects.Where(teamProject => teamProject.Name == projectName).Select(teamProject => teamProject).FirstOrDefault(), "locating project " + projectName, this);
            
            // A missing project is reported by exception rather than null, unlike
            // FindWorkspaceByName.
            if (project == null)
            {
                throw new InvalidProjectNameException("Invalid project name, " + projectName);
            }

            return new TfsProject(project, Server);
        }
        
        /// <summary>
        /// Determines if this tfs Server in this project contains the given server item.
        /// </summary>
        /// <param name="serverItemPath">The server item to check for.</param>
        public bool ServerItemExists(string serverItemPath)
        {
            return VersionControl.ServerItemExists(serverItemPath);
        }

        /// <summary>
        /// Determines if this path exists in tfs
        /// </summary>
        /// <param name="path">The absolute path to check. File or folder.</param>
        /// <returns>True if the path exists, false otherwise</returns>
        public bool ExistsInTfs(string path)
        {
            // The local path must map to a workspace before the server is queried; an unmapped
            // path returns false without a server round trip.
            return TfsUtil.Try(() => (TfsRootedWorkspace.GetWorkspaceForLocalPath(path, Server) != null && VersionControl.GetItems(path, RecursionType.None).Items.Any()), "determining if " + path + " exists on the server", this);
        }
    }
}
