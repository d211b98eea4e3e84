/*
 * Runs the local authorization service under the Windows service control manager. Start creates a
 * LocalAuthorizationServiceHost and registers LocalBuildManagementService as its build-management
 * host, and stop disposes that host. Program calls RunService and StopService directly when
 * hosting in console mode.
 */
using System.ComponentModel;
using System.ServiceProcess;
using Renravel.LocalAuthorizationService.Api;
using Renravel.LocalAuthorizationService.Utility;

namespace Renravel.LocalAuthorizationService.WindowsService
{
    public class LocalAuthorizationWindowsService : ServiceBase
    {
        private LocalAuthorizationServiceHost _serviceHost;
        private IContainer components;

        public LocalAuthorizationWindowsService()
        {
            InitializeComponent();

            // Must equal the name the installer registers.
            ServiceName = "VelroLorLocalAuthorizationService";
        }



        internal void RunService()
        {
            MsBuildWrapperUtil.RegisterMsBuild();
           _serviceHost = new LocalAuthorizationServiceHost();
           _serviceHost.CreateBuildManagementHost<LocalBuildManagementService>();
        }

        internal void StopService()
        {
            // The null check lets a stop before any start finish without error.
            _serviceHost?.Dispose();
        }

        protected override void OnStart(string[] args)
        {
            RunService();
        }

        protected override void OnStop()
        {
            StopService();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "VelroLorLocalAuthorizationService";
        }
    }
}
