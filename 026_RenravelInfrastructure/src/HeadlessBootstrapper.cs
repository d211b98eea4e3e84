using CommonServiceLocator;
using Prism.Logging;
using Prism.Unity;
using System.Windows;
using Unity;
using RegionManager = Prism.Regions.RegionManager;
using System.Runtime.CompilerServices;

namespace Renravel.Infrastructure
{
    /// <summary>
    /// Provides a base implementation of the <see cref="UnityBootstrapper"/> class for a Prism application
    /// that runs without a visual shell (e.g., command-line tools or utilities).
    /// </summary>
    public class HeadlessBootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// Creates the <see cref="ILoggerFacade"/> instance used by the bootstrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ILoggerFacade CreateLogger()
        {
            // Returns a logger that discards bootstrapper messages, since there is no window to
            // report to.
            return new EmptyLogger();
        }

        /// <summary>
        /// Create the <see cref="DependencyObject"/> that will be the root visual of your application. No shell is created here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DependencyObject CreateShell()
        {
            // Returning null means Prism creates and shows no window.
            return null;
        }
        /// <summary>
        /// Create a UnityContainer for use within the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IUnityContainer CreateContainer()
        {
            var container = base.CreateContainer();
            // Lets the operating system choose the TLS protocol versions for outgoing connections
            // from this process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
            // The service locator is set before the initializers run, so anything they resolve
            // through ServiceLocator sees this container.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            container.RegisterInstance<Renravel.Common.ServiceLocation.IServiceFactory>(Renravel.Common.ServiceLocation.ServiceFactory.Current);
            // The initializers run in a fixed order: infrastructure, common, model, then data
            // access. Later assemblies may rely on mappings made by earlier ones.
            container.Resolve<Renravel.Infrastructure.AssemblyInitializer>().Initialize();
            container.Resolve<Common.AssemblyInitializer>().Initialize();
            container.Resolve<MiriRa.AssemblyInitializer>().Initialize();
            container.Resolve<Dal.AssemblyInitializer>().Initialize();
            return container;
        }
    }
}
