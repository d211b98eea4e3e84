/*
 * Server side of the named-pipe build service, plus the plumbing and contracts both sides share.
 * LocalAuthorizationServiceHost wraps a ServiceHostRegistry and lets a caller host one
 * ILocalBuildManagementService implementation. The registry both hosts services and hands out
 * client channels. It derives each endpoint address from the contract's type name under one fixed
 * base address, so host and client meet without configuration.
 */
namespace Renravel.LocalAuthorizationService.Api
{
    #region Using Directives

    using System;
    using System.ServiceModel;


    #endregion

    public class LocalAuthorizationServiceHost
        : IDisposable
    {
        #region Fields

        private readonly ServiceHosting.ServiceHostRegistry serviceHostRegistry;

        #endregion

        #region Properties

        /// <summary>
        /// Set only after HostService returns, so a failed open leaves this instance free to try
        /// again.
        /// </summary>
        private bool isHostCreated
        {
            get;
            set;
        }

        private bool isDisposed
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public LocalAuthorizationServiceHost()
        {
            serviceHostRegistry = new ServiceHosting.ServiceHostRegistry();
        }

        public void Dispose()
        {
            isDisposed = true;
            serviceHostRegistry.Dispose();
        }

        #endregion

        #region Methods

        public void CreateBuildManagementHost<TServiceImpl>()
            where TServiceImpl : ILocalBuildManagementService
        {
            // Creation is one-shot per instance: a second call throws here rather than replacing
            // the running host through the registry.
            if (isHostCreated)
            {
                throw new InvalidOperationException("Cannot create host; already created");
            }

            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            serviceHostRegistry.HostService<ILocalBuildManagementService, TServiceImpl>();

            isHostCreated = true;
        }

        #endregion
    }
}
namespace ServiceHosting
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;


    #endregion

    /// <summary>
    /// Owns every ServiceHost and ChannelFactory it creates and closes those still Opened on
    /// Dispose. Hosts are keyed by implementation type, factories by contract type.
    /// </summary>
    internal class ServiceHostRegistry
        : IDisposable
    {
        #region Fields

        private readonly Dictionary<Type, ServiceHost> serviceHosts;

        private readonly Dictionary<Type, ChannelFactory> channelFactories;

        #endregion

        #region Properties

        /// <summary>
        /// A new Uri is built on each read. It ends in a slash, so combining it with a relative
        /// contract name appends a segment rather than replacing the last one.
        /// </summary>
        private Uri BaseAddress
        {
            get
            {
                return new Uri("net.pipe://localhost/EvtaBex/Renravel/");
            }
        }

        private bool isDisposed
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public ServiceHostRegistry()
        {
            serviceHosts = new Dictionary<Type, ServiceHost>();
            channelFactories = new Dictionary<Type, ChannelFactory>();
        }

        public void Dispose()
        {
            // Marking this disposed first makes later HostService and GetChannel calls throw. The
            // dictionaries themselves are not cleared.
            isDisposed = true;

            if (serviceHosts.Count > 0)
            {
                foreach (var serviceHost in serviceHosts.Values)
                {
                    // Only Opened objects are closed, each within 5 seconds. A faulted-object
                    // exception during close is ignored, so the loop goes on to the rest.
                    if (serviceHost.State == CommunicationState.Opened)
                    {
                        try
                        {
                            serviceHost.Close(TimeSpan.FromSeconds(5));
                        }
                        catch (CommunicationObjectFaultedException)
                        {
                        }
                    }
                }
            }

            if (channelFactories.Count > 0)
            {
                foreach (var channelFactory in channelFactories.Values)
                {
                    if (channelFactory.State == CommunicationState.Opened)
                    {
                        try
                        {
                            channelFactory.Close(TimeSpan.FromSeconds(5));
                        }
                        catch (CommunicationObjectFaultedException)
                        {
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods

        public void HostService<TContract, TImplementation>()
            where TImplementation : TContract
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Hosting the same implementation again closes and drops the old host first, since
            // both would listen on the same pipe address.
            if (serviceHosts.TryGetValue(typeof(TImplementation), out ServiceHost serviceHost))
            {
                serviceHost.Close();
                serviceHosts.Remove(typeof(TImplementation));
            }

            serviceHost = new ServiceHost(typeof(TImplementation), BaseAddress);
            // The endpoint's relative address is the contract's type name, e.g.
            // ILocalBuildManagementService, the same name GetChannel appends, which is how host
            // and client find each other.
            serviceHost.AddServiceEndpoint(typeof(TContract), CreateBinding(), typeof(TContract).Name);
            // Open blocks for up to 5 seconds, and if it throws, the new host is never stored.
            serviceHost.Open(TimeSpan.FromSeconds(5));

            serviceHosts[typeof(TImplementation)] = serviceHost;
        }

        public TChannel GetChannel<TChannel>()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            var address = new Uri(BaseAddress, typeof(TChannel).Name);

            // One factory per contract type is created lazily and reused, but each call still
            // creates and opens a new channel.
            if (!channelFactories.TryGetValue(typeof(TChannel), out ChannelFactory channelFactory))
            {
                channelFactory = new ChannelFactory<TChannel>(CreateBinding(), new EndpointAddress(address));
                channelFactories[typeof(TChannel)] = channelFactory;
            }

            var result = ((ChannelFactory<TChannel>)channelFactory).CreateChannel();

            var channel = (IChannel)result;

            try
            {
                // Waits on the handle for the binding's OpenTimeout, 5 seconds from CreateBinding,
                // so an absent server fails with a TimeoutException after that wait.
                var asyncResult = channel.BeginOpen(null, null);
                if (!asyncResult.AsyncWaitHandle.WaitOne(channelFactory.Endpoint.Binding.OpenTimeout, true))
                {
                    throw new TimeoutException("Service is not available");
                }
                channel.EndOpen(asyncResult);
            }
            catch (EndpointNotFoundException)
            {
                // The not-found error is replaced by one with a service-specific message, and the
                // original exception is not attached.
                throw new EndpointNotFoundException("Unable to locate Renravel Local Authorization Service");
            }

            return result;
        }

        /// <summary>
        /// Host and client both build their binding here, so their settings match: opening may take
        /// 5 seconds, and a send may take 5 minutes.
        /// </summary>
        private static Binding CreateBinding()
        {
            return new NetNamedPipeBinding
            {
                OpenTimeout = TimeSpan.FromSeconds(5),
                SendTimeout = TimeSpan.FromMinutes(5),
            };
        }

        #endregion
    }
}
namespace Renravel.LocalAuthorizationService.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;


    #endregion

    /// <summary>
    /// Result of BuildProject: a success flag plus an error list. The list is not initialized here,
    /// so it stays null unless set or deserialized.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProjectBuildResult
    {
        #region Fields

        private bool buildSuccessful;

        private List<CSharpErrorMessage> buildErrors;

        #endregion

        #region Properties

        [DataMember]
        public bool BuildSuccessful
        {
            get { return buildSuccessful; }
            set { buildSuccessful = value; }
        }

        [DataMember]
        public List<CSharpErrorMessage> BuildErrors
        {
            get { return buildErrors; }
            set { buildErrors = value; }
        }

        #endregion
    }
}
namespace Renravel.LocalAuthorizationService.Api
{
    #region Constants Definition

    public static class Constants
    {
        #region Constants

        public const string WINDOWS_SERVICE_NAME = "VelroLorLocalAuthorizationService";

        #endregion
    }

    #endregion
}

namespace Renravel.LocalAuthorizationService.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    #endregion

    /// <summary>
    /// Contract exposed over the named pipe. Its type name is also the endpoint's relative address,
    /// so renaming it moves the endpoint on both sides.
    /// </summary>
    [ServiceContract]
    public interface ILocalBuildManagementService
    {
        #region Methods

        [OperationContract]
        ProjectBuildResult BuildProject(string projectFile, string target, string configuration);

        [OperationContract]
        bool CreateWebSite(string webServer, string websiteName, string projectPath, string subject, string password);

        [OperationContract]
        int? RetrieveWebsitePortNumber(string webServer, string websiteName);

        [OperationContract]
        string RetrieveWebsiteUrl(string webServer, string websiteName);

        [OperationContract]
        void PurgeDirectoryContents(string path);

        #endregion
    }
}
