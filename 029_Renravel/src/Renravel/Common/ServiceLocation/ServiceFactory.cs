namespace Renravel.Common.ServiceLocation
{
    using Exception = System.Exception;
    using System;
    using System.Collections.Concurrent;

    using CommonServiceLocator;

    using Microsoft.Practices.ServiceLocation;

    using Unity;
    using Unity.Resolution;

    /// <summary>
    /// Factory object for creating services. Should be used to instantiate all services.
    /// </summary>
    public class ServiceFactory : IServiceFactory
    {
        /// <summary>
        /// Dictionary containing singleton objects that are maintained statically.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> Singletons = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// The current service factory.
        /// </summary>
        private static IServiceFactory current;

        /// <summary>
        /// Gets or sets the instance of the service factory. Setting <see langword="null"/> restores the default
        /// service factory. Setting it clears the cached singletons.
        /// </summary>
        public static IServiceFactory Current
        {
            get
            {
                return current;
            }

            set
            {
                // A null value never leaves Current unset; it falls back to a fresh default
                // factory, so callers can rely on Current never being null.
                current = value ?? new ServiceFactory();
                // Any cached singleton belongs to the factory being replaced, so the cache is
                // emptied; Singletons is static and shared, so this also drops instances handed
                // out under the previous factory.
                ServiceFactory.Singletons.Clear();
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="ServiceFactory" /> class.
        /// </summary>
        static ServiceFactory()
        {
            // Instantiate the default service factory.
            Current = new ServiceFactory();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="ServiceFactory"/> class from being created.
        /// </summary>
        private ServiceFactory()
        {
        }

        /// <summary>
        /// Create the singleton instance of the injected service.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <returns>The singleton of the service.</returns>
        public TService Create<TService>()
        {
            // Only interface types may be requested; a concrete type fails here before the locator
            // is consulted.
            if (!typeof(TService).IsInterface)
            {
                throw new InvalidOperationException("The type " + typeof(TService).Name + " must be an interface.");
            }

            try
            {
                // The lifetime of the returned object depends on how the type is registered in the
                // container; this method does not cache it.
                return ServiceLocator.Current.GetInstance<TService>();
            }
            catch (Exception)
            {
                // If the service is not registered then it is not available and should return default.
                if (!ServiceLocator.Current.GetInstance<IUnityContainer>().IsRegistered(typeof(TService)))
                {
                    // An unregistered interface yields default(TService), which is null for
                    // interfaces, instead of an exception; callers must check for null.
                    return default(TService);
                }

                // If the type is registered but resolution still failed, the original exception is
                // rethrown with its stack intact, so real construction errors are not hidden as
                // "not available".
                throw;
            }
        }

        /// <summary>
        /// Create the singleton instance of the injected service.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>
        /// The singleton of the service.
        /// </returns>
        public object Create(Type serviceType)
        {
            if (!serviceType.IsInterface)
            {
                throw new InvalidOperationException("The type " + serviceType.Name + " must be an interface.");
            }

            // Unlike the generic overload, a resolution failure here is not caught, so an
            // unregistered type throws instead of returning null.
            return ServiceLocator.Current.GetInstance(serviceType);
        }

        /// <summary>
        /// Create the singleton instance of injected service.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <typeparam name="TParam">The type of the parameter for the service.</typeparam>
        /// <param name="parameter">Object instance to instantiate service with.</param>
        /// <returns>
        /// The singleton of the service.
        /// </returns>
        public TService Create<TService, TParam>(TParam parameter)
        {
            if (!typeof(TService).IsInterface)
            {
                throw new InvalidOperationException("The type " + typeof(TService).Name + " must be an interface.");
            }

            // The parameter is passed to the resolve call; no null check is made on it here.
            return ServiceLocator.Current.ParameterizedResolve<TService, TParam>(parameter);
        }

        /// <summary>
        /// Determines if a specified <paramref name="type"/> exists as a registered type in service locator's container.
        /// </summary>
        /// <param name="type">Type to test.</param>
        /// <returns>True if type is registered; Otherwise false.</returns>
        public bool IsRegistered(Type type)
        {
            // This resolves the container through Create, so if IUnityContainer itself is not
            // registered, Create returns null and this line throws a NullReferenceException.
            return this.Create<IUnityContainer>().IsRegistered(type);
        }

        /// <summary>
        /// Create the singleton instance of injected service.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <typeparam name="TParam">The type of the parameter for the service.</typeparam>
        /// <typeparam name="TSecondaryParam">The type of the secondary parameter for the service.</typeparam>
        /// <param name="parameter">The parameter.</param>
        /// <param name="secondaryParameter">The secondary parameter.</param>
        /// <returns>
        /// The singleton of the service.
        /// </returns>
        public TService Create<TService, TParam, TSecondaryParam>(TParam parameter, TSecondaryParam secondaryParameter)
        {
            if (!typeof(TService).IsInterface)
            {
                throw new InvalidOperationException("The type " + typeof(TService).Name + " must be an interface.");
            }

            return ServiceLocator.Current.ParameterizedResolve<TService, TParam, TSecondaryParam>(parameter, secondaryParameter);
        }

        /// <summary>
        /// Creates the singleton instance per service type.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <returns>The singleton of the service.</returns>
        public TService GetSingleton<TService>()
        {
            object singletonInstance = default(TService);
            var serviceType = typeof(TService);

            // The interface check runs only on a cache miss, so a cached type skips it; lookup and
            // insert are separate steps, so two threads missing at once may each resolve an
            // instance and the later write wins.
            if (!ServiceFactory.Singletons.TryGetValue(serviceType, out singletonInstance))
            {
                // Check that the service type is an interface type.
                if (!serviceType.IsInterface)
                {
                    throw new InvalidOperationException(
                        string.Format("The type [{0}] must be an interface.", serviceType.Name));
                }

                singletonInstance = ServiceLocator.Current.GetInstance<TService>();
                // The indexer overwrites rather than adds, so a concurrent insert for the same
                // type never throws.
                ServiceFactory.Singletons[serviceType] = singletonInstance;
            }

            // The cast cannot fail for entries written here, because each key is the type of its
            // own value.
            return (TService)singletonInstance;
        }
    }
}
