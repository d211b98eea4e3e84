using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Common.Events;
using Renravel.Infrastructure.Utility;
using Prism.Regions;
using Renravel.Infrastructure.Navigation;
using Unity;
using System;
using System.Runtime.CompilerServices;

namespace Renravel.Infrastructure
{
    /// <summary>
    /// This class is called by the main application AssemblyInitializer.
    /// It is used to register all types defined in this assembly with the application's Unity container.
    /// </summary>
    public class AssemblyInitializer : IAssemblyInitializer
    {
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]        
        public AssemblyInitializer(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        /// <summary>
        /// This function is called by the main application AssemblyInitializer and is used to register all types in this assembly with Prism Unity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]        
        public void Initialize()
        {
            try
            {
                // Maps unregistered types in this assembly first, then pairs each interface
                // assembly with its implementation assembly for events and region navigation.
                _unityContainer.AutoMapUnregisteredTypes();
                _unityContainer.AutoMapUnregisteredTypes(typeof(IEventManager).Assembly, typeof(EventManager).Assembly);
                // Passes Navigation.RegionNavigationJournal explicitly so this assembly's journal
                // is used rather than the one in Prism.Regions.
                _unityContainer.AutoMapUnregisteredTypes(typeof(IRegionNavigationJournal).Assembly, typeof(Navigation.RegionNavigationJournal).Assembly);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so a broken registration stops container
                // setup.
                ExceptionLogger.LogException(ex, "initializing assembly initializer");
                throw;
            }
        }
    }
}
