/*
 * Extends a Unity container with registration by convention and with resolution that supplies
 * values by type. The AutoMapUnregisteredTypes overloads walk an assembly's interfaces. Each
 * interface with exactly one implementation and no existing registration is registered in one of
 * three ways, depending on the implementation's attributes: as a single instance per container, as
 * a single instance that a startup action resolves before the shell initializes, or as a plain
 * mapping. The ParameterizedResolve overloads wrap each argument in a DependencyOverride keyed by
 * its generic type parameter and pass them all to Resolve.
 */
namespace Renravel.Common.Extension
{
    using Renravel.Common.Attribute;
    using Renravel.Common.ServiceLocation;
    using System;
    using System.Linq;
    using System.Reflection;
    using Unity;
    using Unity.Injection;
    using Unity.Lifetime;
    using Unity.Resolution;

    public static class ContainerExtensions
    {
        #region Public Methods

        /// <summary>
        /// Maps the interfaces of whichever assembly calls this method to their implementations in
        /// that same assembly.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "These objects are contained by the service locator and are disposed when the service locator is shuts down")]
        public static void AutoMapUnregisteredTypes(this IUnityContainer container)
        {
            // GetCallingAssembly looks at the immediate caller, so routing this call through a
            // helper method in another assembly would scan that helper's assembly instead.
            var callingAssembly = Assembly.GetCallingAssembly();

            foreach (var interfaceType in callingAssembly.GetInterfaces())
            {
                // Interfaces with zero implementations, or with several, are skipped and must be
                // registered by hand.
                var implementationTypes = callingAssembly.GetImplementationsOfInterface(interfaceType).ToList();

                // only auto map if one solid instance of a type is found
                if (implementationTypes.Count == 1)
                {
                    foreach (var implementationType in implementationTypes)
                    {
                        // only auto map if the interface is not yet registered
                        if (!container.IsRegistered(interfaceType))
                        {
                            // if the type should be registered as a singleton
                            if (implementationType.GetCustomAttributes(typeof(SingletonAttribute), true).Any())
                            {
                                // ContainerControlledLifetimeManager keeps one instance per
                                // container. The attribute lookup includes inherited attributes,
                                // so a subclass of a type marked SingletonAttribute is registered
                                // this way too.
                                container.RegisterType(interfaceType, implementationType, new ContainerControlledLifetimeManager());
                            }
                            else
                            {
                                // if the type should created when registered
                                if (implementationType.GetCustomAttributes(typeof(AutoLoadedServiceAttribute), true).Any())
                                {
                                    container.RegisterType(interfaceType, implementationType, new ContainerControlledLifetimeManager());

                                    // The startup action resolves the interface during
                                    // PreInitializeShell, so the instance is created at startup
                                    // rather than on first use. Each loop iteration captures its
                                    // own interfaceType.
                                    ApplicationStartupActionRegistry.RegisterInitAction(InitializationPoint.PreInitializeShell, () => container.Resolve(interfaceType));
                                }
                                else
                                {
                                    // if the type is not a singleton
                                    container.RegisterType(interfaceType, implementationType);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the overload above, except that interfaces come from
        /// interfaceAssembly and implementations are looked up in implementationAssembly, so
        /// contracts and their implementations can live in different assemblies.
        /// </summary>
        public static void AutoMapUnregisteredTypes(this IUnityContainer container, Assembly interfaceAssembly, Assembly implementationAssembly)
        {
            foreach (var interfaceType in interfaceAssembly.GetInterfaces())
            {
                var implementationTypes = implementationAssembly.GetImplementationsOfInterface(interfaceType).ToList();

                // only auto map if one solid instance of a type is found
                if (implementationTypes.Count == 1)
                {
                    foreach (var implementationType in implementationTypes)
                    {
                        // only auto map if the interface is not yet registered
                        if (!container.IsRegistered(interfaceType))
                        {
                            // if the type should be registered as a singleton
                            if (implementationType.GetCustomAttributes(typeof(SingletonAttribute), true).Any())
                            {
                                container.RegisterType(interfaceType, implementationType, new ContainerControlledLifetimeManager());
                            }
                            else
                            {
                                // if the type should created when registered
                                if (implementationType.GetCustomAttributes(typeof(AutoLoadedServiceAttribute), true).Any())
                                {
                                    container.RegisterType(interfaceType, implementationType, new ContainerControlledLifetimeManager());

                                    ApplicationStartupActionRegistry.RegisterInitAction(InitializationPoint.PreInitializeShell, () => container.Resolve(interfaceType));
                                }
                                else
                                {
                                    // if the type is not a singleton
                                    container.RegisterType(interfaceType, implementationType);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves with no overrides, the same as a plain Resolve.
        /// </summary>
        public static TType ParameterizedResolve<TType>(this IUnityContainer container)
        {
            return container.Resolve<TType>();
        }

        public static TType ParameterizedResolve<TType, TParam>(this IUnityContainer container, TParam parameter)
        {
            // The override is keyed by typeof(TParam), not by the argument's runtime type. Every
            // dependency of exactly that declared type in the resolved object graph receives the
            // given value. For example, ParameterizedResolve<IFoo, string>("x") supplies "x" to
            // each string dependency.
            return container.Resolve<TType>(new DependencyOverride(typeof(TParam), parameter));
        }

        public static object ParameterizedResolve<TParam>(this IUnityContainer container, Type typeToResolve, TParam parameter)
        {
            // Non-generic target variant, for when the type to build is only known at run time.
            // The override works as in the overload above.
            return container.Resolve(typeToResolve, new DependencyOverride(typeof(TParam), parameter));
        }

        public static TType ParameterizedResolve<TType, TParam1, TParam2>(this IUnityContainer container, TParam1 parameter1, TParam2 parameter2)
        {
            return container.Resolve<TType>(new DependencyOverride(typeof(TParam1), parameter1), new DependencyOverride(typeof(TParam2), parameter2));
        }

        public static TType ParameterizedResolve<TType, TParam1, TParam2, TParam3>(
            this IUnityContainer container,
            TParam1 parameter1,
            TParam2 parameter2,
            TParam3 parameter3)
        {
            // Each argument becomes its own DependencyOverride. The order of the type parameters
            // does not decide which constructor parameter receives which value; only their types
            // do.
            var param1 = new DependencyOverride(typeof(TParam1), parameter1);
            var param2 = new DependencyOverride(typeof(TParam2), parameter2);
            var param3 = new DependencyOverride(typeof(TParam3), parameter3);

            return container.Resolve<TType>(param1, param2, param3);
        }

        public static TType ParameterizedResolve<TType, TParam1, TParam2, TParam3, TParam4>(
            this IUnityContainer container,
            TParam1 param1,
            TParam2 param2,
            TParam3 param3,
            TParam4 param4)
        {
            var dependencyOverride1 = new DependencyOverride(typeof(TParam1), param1);
            var dependencyOverride2 = new DependencyOverride(typeof(TParam2), param2);
            var dependencyOverride3 = new DependencyOverride(typeof(TParam3), param3);
            var dependencyOverride4 = new DependencyOverride(typeof(TParam4), param4);

            return container.Resolve<TType>(dependencyOverride1, dependencyOverride2, dependencyOverride3, dependencyOverride4);
        }

        #endregion
    }
}
