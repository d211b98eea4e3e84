using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Dal.Interface;
using System;
using System.Runtime.CompilerServices;
using Unity;

namespace Renravel.Dal
{
    /// <summary>
    /// Performing assembly initialization work such as registering inversion of control type mappings.
    /// </summary>
    public class AssemblyInitializer : IAssemblyInitializer
    {
        /// <summary>
        /// Set once by the constructor; Initialize maps types through this container, so it must be
        /// live when Initialize runs.
        /// </summary>
        private readonly IUnityContainer _unityContainer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblyInitializer(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            try
            {
                // Auto-maps the unregistered data access interfaces (declared with ILocationDao) to
                // their implementations in this assembly.
                _unityContainer.AutoMapUnregisteredTypes(typeof(ILocationDao).Assembly, typeof(AssemblyInitializer).Assembly);
            }
            catch (Exception ex)
            {
                ex.LogException("initializing assemblies");
                // Rethrown after logging so a failed registration stops startup instead of leaving
                // a half-built container.
                throw;
            }
        }
    }
}
