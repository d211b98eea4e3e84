/*
 * Supplies the installers that AssemblyInstaller finds through RunInstaller(true). One installer
 * sets the service to run as LocalSystem. The other registers the service's name, display text and
 * automatic start, then starts it right after installation.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Renravel.LocalAuthorizationService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.AddRange(new Installer[]
            {
                new LocalAuthorizationWindowsServiceProcessInstaller(),
                new LocalAuthorizationWindowsServiceInstaller()
            });
        }
    }

    public sealed class LocalAuthorizationWindowsServiceProcessInstaller : ServiceProcessInstaller
    {
        public LocalAuthorizationWindowsServiceProcessInstaller()
        {
            Account = ServiceAccount.LocalSystem;
        }
    }

    public sealed class LocalAuthorizationWindowsServiceInstaller : ServiceInstaller
    {
        public LocalAuthorizationWindowsServiceInstaller()
        {
            Description = "VelroLor service facilitating seamless local deployment. Disabling this service will cause local deployments to fail.";
            DisplayName = "VelroLor Local Authorization Service";
            // Must match the name that Program and LocalAuthorizationWindowsService use, or the
            // install checks and controller lookups will not find the service.
            ServiceName = "VelroLorLocalAuthorizationService";
            StartType = ServiceStartMode.Automatic;
            // Automatic start only takes effect at boot, so the service is started here if it is
            // stopped after installing.
            AfterInstall += (sender, args) =>
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        controller.Start();
                    }
                }
            };
        }
    }
}
