#region Using

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Extension;
using Unity;

#endregion

namespace Renravel.Common
{
    /// <summary>
    /// Class responsible for initializing the Core assembly in the system.
    /// </summary>
    public class AssemblyInitializer : IAssemblyInitializer
    {
        private readonly IUnityContainer mUnityContainer;

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInitializer"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblyInitializer(IUnityContainer unityContainer)
        {
            mUnityContainer = unityContainer;
        }

        /// <summary>
        /// Initializes the assembly and all required components.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Interfaces are auto-mapped before anything is resolved through the container.
            // Without this, resolution fails because the injection constructors need concrete
            // types.
            try {
                //// Adding some mapping required for correct resolutions of interfaces.
                //// Not explicitly registering these results in an exception because the injection constructor requires concrete types.
                mUnityContainer.AutoMapUnregisteredTypes();
            } catch (System.Exception exception) {
                // The failure is logged with this assembly's name, then rethrown with a bare
                // throw, so the caller still fails and keeps the original stack trace.
                ExceptionLogger.LogException(exception, string.Format("initializing assembly {0}", Assembly.GetExecutingAssembly().FullName));
                throw;
            }
        }

        #endregion
    }
}
