// Stand-in for Prism.Unity.UnityBootstrapper (Prism.Unity.Wpf): runs the start-up sequence of a Prism application on a
// Unity container - logger, container, default registrations, service locator, region adapters, default region
// behaviors, then the shell (given its region manager, its regions registered, and initialized).
using System;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Prism.Events;
using Prism.Logging;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    /// <summary>
    /// Unlike Prism's bootstrapper, this Run has no module catalog, registers no module services
    /// and initializes no modules, so initializing the shell is its last step.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }

        public IUnityContainer Container { get; protected set; }

        protected DependencyObject Shell { get; set; }

        public void Run() => Run(true);

        public virtual void Run(bool runWithDefaultConfiguration)
        {
            Logger = CreateLogger() ?? throw new InvalidOperationException("CreateLogger returned no logger.");
            Logger.Log("Logger was created successfully.", Category.Debug, Priority.Low);

            Logger.Log("Creating the Unity container.", Category.Debug, Priority.Low);
            Container = CreateContainer() ?? throw new InvalidOperationException("CreateContainer returned no container.");

            Logger.Log("Configuring the Unity container.", Category.Debug, Priority.Low);
            ConfigureContainer(runWithDefaultConfiguration);

            Logger.Log("Configuring the service locator.", Category.Debug, Priority.Low);
            ConfigureServiceLocator();

            Logger.Log("Configuring the region adapters.", Category.Debug, Priority.Low);
            ConfigureRegionAdapterMappings();

            Logger.Log("Configuring the default region behaviors.", Category.Debug, Priority.Low);
            ConfigureDefaultRegionBehaviors();

            Logger.Log("Creating the shell.", Category.Debug, Priority.Low);
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                Logger.Log("Initializing the shell.", Category.Debug, Priority.Low);
                InitializeShell();
            }

            Logger.Log("Bootstrapper sequence completed.", Category.Debug, Priority.Low);
        }

        /// <summary>
        /// Defaults to an EmptyLogger that drops every message, where Prism's bootstrapper defaults
        /// to a TextLogger.
        /// </summary>
        protected virtual ILoggerFacade CreateLogger() => new EmptyLogger();

        protected virtual IUnityContainer CreateContainer() => new UnityContainer();

        /// <summary>Registers the logger and, with the default configuration, every framework service not registered yet.</summary>
        protected virtual void ConfigureContainer(bool useDefaultConfiguration)
        {
            Container.RegisterInstance(Logger);
            if (!useDefaultConfiguration) return;

            RegisterTypeIfMissing(typeof(IServiceLocator), typeof(UnityServiceLocatorAdapter), true);
            RegisterTypeIfMissing(typeof(RegionAdapterMappings), typeof(RegionAdapterMappings), true);
            RegisterTypeIfMissing(typeof(IRegionManager), typeof(RegionManager), true);
            RegisterTypeIfMissing(typeof(IEventAggregator), typeof(EventAggregator), true);
            RegisterTypeIfMissing(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory), true);
            RegisterTypeIfMissing(typeof(IRegionNavigationJournalEntry), typeof(RegionNavigationJournalEntry), false);
            RegisterTypeIfMissing(typeof(IRegionNavigationService), typeof(RegionNavigationService), false);
            RegisterTypeIfMissing(typeof(IRegionNavigationContentLoader), typeof(RegionNavigationContentLoader), true);
        }

        protected virtual void ConfigureServiceLocator()
        {
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());
        }

        /// <summary>
        /// Maps only ContentControl, where Prism also maps Selector and ItemsControl to their
        /// adapters.
        /// </summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var regionAdapterMappings = Container.Resolve<RegionAdapterMappings>();
            regionAdapterMappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            return regionAdapterMappings;
        }

        /// <summary>
        /// Adds only RegionActiveAwareBehavior, where Prism's default list also adds others, such
        /// as auto-population and region-manager registration.
        /// </summary>
        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var regionBehaviorFactory = Container.Resolve<IRegionBehaviorFactory>();
            regionBehaviorFactory.AddIfMissing(RegionActiveAwareBehavior.BehaviorKey, typeof(RegionActiveAwareBehavior));
            return regionBehaviorFactory;
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected void RegisterTypeIfMissing(Type fromType, Type toType, bool registerAsSingleton)
        {
            if (Container.IsRegistered(fromType))
            {
                Logger.Log($"Type {fromType.Name} was already registered with the container.", Category.Debug, Priority.Low);
                return;
            }
            if (registerAsSingleton) Container.RegisterType(fromType, toType, new ContainerControlledLifetimeManager());
            else Container.RegisterType(fromType, toType);
        }
    }
}
