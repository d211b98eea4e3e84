/*
 * Entry point for the service executable. MSBuild is registered first. When run interactively or
 * with arguments, the joined arguments select install, reinstall, uninstall or in-process console
 * hosting. Otherwise the process is assumed to be started by the service control manager and runs
 * the Windows service. Install and uninstall go through AssemblyInstaller, which picks up the
 * RunInstaller-marked ProjectInstaller from the target executable.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Renravel.LocalAuthorizationService.Utility;
using Renravel.LocalAuthorizationService.WindowsService;

namespace Renravel.LocalAuthorizationService
{
    public static class Program
    {
        static void Main(string[] args)
        {
            // Runs before any build code is reached; repeat calls from the service and the build
            // proxy do nothing once a registration exists.
            MsBuildWrapperUtil.RegisterMsBuild();

            if (Environment.UserInteractive || args.Length > 0)
            {
                // Arguments are joined with no separator, so only a single flag matches, e.g.
                // "--install --console" becomes "--install--console" and falls through. An
                // interactive start with no arguments gives "" and Main just returns.
                switch (string.Concat(args))
                {
                    case "--install":
                        PerformServiceInstall();
                        return;
                    case "--reinstall":
                        // Uninstalling first makes the "not yet registered" check in
                        // PerformServiceInstall pass.
                        PerformServiceUninstall();
                        PerformServiceInstall();
                        return;
                    case "--uninstall":
                        PerformServiceUninstall();
                        return;
                    case "--console":
                        // Hosts the same service in this process until Enter is pressed; the
                        // finally block stops the host even when RunService throws.
                        var service = new LocalAuthorizationWindowsService();
                        try
                        {
                            service.RunService();
                            Console.ReadLine();
                        }
                        finally
                        {
                            service.StopService();
                        }
                        return;
                }
            }
            else
            {
                // A non-interactive start with no arguments is treated as a start by the service
                // control manager.
                ServiceBase.Run(new LocalAuthorizationWindowsService());
            }
        }

        private static void PerformServiceUninstall()
        {
            if (ServiceController.GetServices().Any(service => service.ServiceName == "VelroLorLocalAuthorizationService"))
            {
                // Uses the executable registered for the service, not this one, so the installed
                // binary's installers perform the uninstall.
                PerformInstallAction(GetPathForService("VelroLorLocalAuthorizationService"), (installer, state) => { installer.Uninstall(state); });
            }
        }

        private static void PerformServiceInstall()
        {
            if (!ServiceController.GetServices().Any(service => service.ServiceName == "VelroLorLocalAuthorizationService"))
            {
                // Runs Install and then Commit on this executable, and only when no service with
                // that name exists yet.
                PerformInstallAction(Assembly.GetExecutingAssembly().Location, (installer, state) =>
                {
                    installer.Install(state);
                    installer.Commit(state);
                });
            }
        }

        private static string GetPathForService(string serviceName)
        {
            var serviceExecutablePath = Assembly.GetExecutingAssembly().Location;
            // Escapes backslashes and single quotes for the WQL string literal, e.g. O'Hara
            // becomes O\'Hara.
            var escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            using (var serviceSearcher = new System.Management.ManagementObjectSearcher("SELECT PathName FROM Win32_Service WHERE Name = '" + escapedServiceName + "'"))
            {
                foreach (var queryResult in serviceSearcher.Get())
                {
                    var service = (System.Management.ManagementObject)queryResult;
                    // Strips quotes from the registered path, e.g. "C:\svc\a.exe" in quotes
                    // becomes C:\svc\a.exe; the last row wins, and with no rows this executable's
                    // path is kept.
                    serviceExecutablePath = service["PathName"].ToString().Replace("\"", string.Empty);
                }
            }

            return serviceExecutablePath;
        }

        private static void PerformInstallAction(string assemblyPath, Action<Installer, IDictionary> action)
        {
            try
            {
                // Turns off console logging and gives an empty log file name.
                using (var installer = new AssemblyInstaller(assemblyPath, new [] { "/LogToConsole=false", "/LogFile=" }))
                {
                    IDictionary stateSaver = new Hashtable();
                    try
                    {
                        action(installer, stateSaver);
                    }
                    catch
                    {
                        try
                        {
                            // The rollback reuses the state filled by the failed action; errors
                            // during rollback are dropped so the original exception is the one
                            // rethrown.
                            installer.Rollback(stateSaver);
                        }
                        catch
                        {
                            // Ignored
                        }

                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every install failure ends here as a message on standard error, so none
                // propagates out of Main.
                Console.Error.WriteLine(ex.Message);
            }
        }
    }
}
