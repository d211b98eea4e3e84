// Stand-in for Prism.Unity.UnityServiceLocatorAdapter (Prism.Unity.Wpf): the common service locator over a Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Hands single, keyed and all-instance lookups straight to the wrapped Unity container.
    /// </summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _unityContainer;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        protected override object DoGetInstance(Type serviceType, string key) => _unityContainer.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _unityContainer.ResolveAll(serviceType);
    }
}
