/*
 * Sets up this assembly in the given Unity container: each interface extending IViewModel gets a
 * view registration, then unregistered types are auto-mapped. Any failure is logged with the
 * assembly name and rethrown.
 */
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Infrastructure.Composition;
using System;
using System.Reflection;
using Unity;

namespace Renravel.DataManagement.Common
{
	public class AssemblyInitializer : IAssemblyInitializer
	{
		private readonly IUnityContainer _unityContainer;

		public AssemblyInitializer(IUnityContainer unityContainer)
		{
			_unityContainer = unityContainer;
		}

		public void Initialize()
		{
			try
			{
				RegisterViews(_unityContainer);
				_unityContainer.AutoMapUnregisteredTypes();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "initializing assembly " + Assembly.GetExecutingAssembly().FullName);
				// Rethrowing after logging still passes the initialization failure up to the
				// caller.
				throw;
			}
		}

		private static void RegisterViews(IUnityContainer unityContainer)
		{
			foreach (var viewModelType in Assembly.GetExecutingAssembly().GetInterfacesExtending<IViewModel>())
			{
				// Skipping registered interfaces keeps existing container registrations rather
				// than replacing them.
				if (!unityContainer.IsRegistered(viewModelType))
				{
					unityContainer.RegisterView(viewModelType);
				}
			}
		}
	}
}
