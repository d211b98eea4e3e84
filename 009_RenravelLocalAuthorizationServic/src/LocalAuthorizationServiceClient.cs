/*
 * Client side of the local build service. Constructing it first tries to start the Windows
 * service, then creates a registry that builds named-pipe channels on demand. The first read of
 * LocalBuildManagementService opens a channel and caches it, so later reads reuse that same proxy
 * until Dispose closes the registry.
 */
namespace Renravel.LocalAuthorizationService.Api
{
    #region Using Directives

    using System;
    using System.ServiceProcess;


    #endregion

    public class LocalAuthorizationServiceClient
        : IDisposable
    {
        #region Fields

        private readonly ServiceHosting.ServiceHostRegistry serviceHostRegistry;

        #endregion

        #region Properties

        private bool isDisposed
        {
            get;
            set;
        }

        private ILocalBuildManagementService localBuildManagementService;

        public ILocalBuildManagementService LocalBuildManagementService
        {
            get
            {
                // Checked before the cache, so even a proxy that was already created can no longer
                // be reached after Dispose.
                if (isDisposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return localBuildManagementService ??
                       (localBuildManagementService = serviceHostRegistry.GetChannel<ILocalBuildManagementService>());
            }
        }

        #endregion

        #region Constructors

        public LocalAuthorizationServiceClient()
        {
            EnsureWindowsServiceRunning();

            serviceHostRegistry = new ServiceHosting.ServiceHostRegistry();
        }

        public void Dispose()
        {
            isDisposed = true;

            serviceHostRegistry.Dispose();
        }

        #endregion

        #region Methods

        private static void EnsureWindowsServiceRunning()
        {
            // Any failure to look up or start the service is swallowed, and Start does not wait
            // for Running, so an unreachable service only shows up when the channel open fails or
            // times out.
            try
            {
                using (var serviceController = new ServiceController(Constants.WINDOWS_SERVICE_NAME))
                {
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
