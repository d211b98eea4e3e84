// Stand-in for Microsoft.Web.Administration (IIS management). There is no IIS on this machine: sites and
// application pools are kept in memory for the life of the process, so what one ServerManager commits the next
// one opened on the same server name sees. Only the members the project calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated
    }

    public sealed class ServerManager : IDisposable
    {
        private static readonly Dictionary<string, ServerManager> Servers = new Dictionary<string, ServerManager>(StringComparer.OrdinalIgnoreCase);

        private ServerManager()
        {
            Sites = new SiteCollection();
            ApplicationPools = new ApplicationPoolCollection();
        }

        public SiteCollection Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        public static ServerManager OpenRemote(string serverName)
        {
            lock (Servers)
            {
                if (!Servers.TryGetValue(serverName ?? string.Empty, out var server))
                {
                    Servers[serverName ?? string.Empty] = server = new ServerManager();
                }

                return server;
            }
        }

        /// <summary>
        /// Empty in this stub, so edits to the shared instance show at once whether or not this is
        /// called, whereas the real ServerManager writes its changes to the IIS configuration only
        /// here.
        /// </summary>
        public void CommitChanges()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class SiteCollection : List<Site>
    {
        public Site this[string name] => this.FirstOrDefault(site => string.Equals(site.Name, name, StringComparison.OrdinalIgnoreCase));

        public Site Add(string name, string physicalPath, int port)
        {
            var site = new Site(name, physicalPath);
            site.Bindings.Add(new Binding("http", new IPEndPoint(IPAddress.Any, port), null, null));
            Add(site);
            return site;
        }
    }

    public sealed class Site
    {
        internal Site(string name, string physicalPath)
        {
            Name = name;
            PhysicalPath = physicalPath;
        }

        public string Name { get; }

        public string PhysicalPath { get; }

        public BindingCollection Bindings { get; } = new BindingCollection();

        public ApplicationDefaults ApplicationDefaults { get; } = new ApplicationDefaults();
    }

    public sealed class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    public sealed class Binding
    {
        internal Binding(string protocol, IPEndPoint endPoint, byte[] certificateHash, string certificateStoreName)
        {
            Protocol = protocol;
            EndPoint = endPoint;
            CertificateHash = certificateHash;
            CertificateStoreName = certificateStoreName;
        }

        public string Protocol { get; }

        public IPEndPoint EndPoint { get; }

        public byte[] CertificateHash { get; }

        public string CertificateStoreName { get; }
    }

    public sealed class BindingCollection : List<Binding>
    {
        /// <summary>Adds an https binding from "address:port:host" information.</summary>
        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            // Only the address and port are read, and the host name after the second colon is
            // dropped, unlike IIS, which keeps it as the binding's host.
            var parts = bindingInformation.Split(':');
            var address = parts[0] == "*" || parts[0].Length == 0 ? IPAddress.Any : IPAddress.Parse(parts[0]);
            var binding = new Binding("https", new IPEndPoint(address, int.Parse(parts[1])), certificateHash, certificateStoreName);
            Add(binding);
            return binding;
        }
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string ManagedRuntimeVersion { get; set; }

        public ManagedPipelineMode ManagedPipelineMode { get; set; }
    }

    public sealed class ApplicationPoolCollection : List<ApplicationPool>
    {
        public ApplicationPool this[string name] => this.FirstOrDefault(pool => string.Equals(pool.Name, name, StringComparison.OrdinalIgnoreCase));

        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool(name);
            Add(pool);
            return pool;
        }
    }
}
