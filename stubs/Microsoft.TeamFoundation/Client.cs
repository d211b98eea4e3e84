// Stand-in for the connection classes of the Team Foundation client (Microsoft.TeamFoundation.Client and
// Microsoft.TeamFoundation.Framework.*). A configuration server is a local folder named by a file: URI; each
// sub-folder is a team project collection. The folder being there is what "reachable and signed in" means, and
// the connection keeps the credentials it is given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsClientCredentials
    {
        public TfsClientCredentials(WindowsCredential windowsCredential)
        {
            WindowsCredential = windowsCredential;
        }

        public WindowsCredential WindowsCredential { get; }

        public bool AllowInteractive { get; set; }
    }

    public class WindowsCredential
    {
        public WindowsCredential(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; }
    }

    public class TfsConfigurationServer : IDisposable
    {
        public TfsConfigurationServer(Uri uri, TfsClientCredentials credentials)
        {
            Uri = uri;
            Folder = uri.IsFile ? uri.LocalPath : null;
            Credentials = credentials.WindowsCredential.Credentials;
            CatalogNode = new CatalogNode(this, null);
        }

        public Uri Uri { get; }

        internal string Folder { get; }

        public bool HasAuthenticated { get; private set; }

        public ICredentials Credentials { get; }

        public CatalogNode CatalogNode { get; }

        public void Connect(ConnectOptions options)
        {
            EnsureAuthenticated();
        }

        public void EnsureAuthenticated()
        {
            HasAuthenticated = Directory.Exists(Folder);
        }

        public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId)
        {
            var node = CatalogNode.QueryChildren(new[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None)
                .FirstOrDefault(child => child.Resource.Properties["InstanceId"] == collectionId.ToString());
            if (node == null)
                throw new ArgumentException("No team project collection has the id " + collectionId, nameof(collectionId));
            return new TfsTeamProjectCollection(new Uri(Path.Combine(Folder, node.Resource.DisplayName)), this);
        }

        public void Dispose()
        {
        }
    }

    public class TfsTeamProjectCollection : IDisposable
    {
        public TfsTeamProjectCollection(Uri uri)
        {
            Uri = uri;
        }

        public TfsTeamProjectCollection(Uri uri, TfsConfigurationServer configurationServer)
            : this(uri)
        {
        }

        public Uri Uri { get; }

        public T GetService<T>()
        {
            // Whatever T is, this stub returns the version control server for the collection's URI
            // cast to T, while the library looks the service up by the requested type.
            return (T)(object)VersionControlServer.For(Uri);
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum ConnectOptions
    {
        None
    }

    public static class CatalogResourceTypes
    {
        public static readonly Guid ProjectCollection = new Guid("26338d9e-d437-44aa-91f2-55880a328b54");
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    using Microsoft.TeamFoundation.Client;

    public enum CatalogQueryOptions
    {
        None
    }

    public class CatalogResource
    {
        public string DisplayName { get; internal set; }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class CatalogNode
    {
        private readonly TfsConfigurationServer m_Server;

        internal CatalogNode(TfsConfigurationServer server, CatalogResource resource)
        {
            m_Server = server;
            Resource = resource;
        }

        public CatalogResource Resource { get; }

        /// <summary>The collections are the sub-folders of the server folder; a collection's id is derived from its name.</summary>
        public ReadOnlyCollection<CatalogNode> QueryChildren(Guid[] resourceTypes, bool recurse, CatalogQueryOptions options)
        {
            var children = resourceTypes.Contains(CatalogResourceTypes.ProjectCollection)
                ? new DirectoryInfo(m_Server.Folder ?? throw new WebException("The server " + m_Server.Uri + " cannot be reached.")).GetDirectories()
                : new DirectoryInfo[0];
            return children.OrderBy(folder => folder.Name).Select(folder =>
            {
                var resource = new CatalogResource { DisplayName = folder.Name };
                // The id is an MD5 hash of the folder name in upper case, so it stays the same
                // from run to run and is shared by names that differ only in case; the library's
                // catalog ids are assigned by the server.
                var id = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(folder.Name.ToUpperInvariant())));
                resource.Properties["InstanceId"] = id.ToString();
                return new CatalogNode(m_Server, resource);
            }).ToList().AsReadOnly();
        }
    }
}
