#region Using

using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

#endregion

namespace System.Reflection
{
    /// <summary>
    /// Extensions classes for System.Reflection types.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Gets all interface types that are found in a given assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public static IEnumerable<Type> GetInterfaces(this Assembly assembly)
        {
            //// Guard.
            Guard.NullArgument(assembly);
            // GetTypes runs right away and throws ReflectionTypeLoadException if any type in the
            // assembly cannot be loaded. The interface filter is deferred and runs on each
            // enumeration.
            return assembly.GetTypes().Where(type => type.IsInterface);
        }

        /// <summary>
        /// Gets the instance properties on a Type of a given type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public static IEnumerable<PropertyInfo> GetPropertiesOfType<TProperty>(this Type sourceType)
        {
            // Public instance properties, inherited ones included. GetProperty only matters to
            // InvokeMember and has no effect on GetProperties.
            return GetPropertiesOfType<TProperty>(sourceType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
        }

        /// <summary>
        /// Gets the instance properties on a Type of a given type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public static IEnumerable<PropertyInfo> GetPropertiesOfType<TProperty>(this Type sourceType, BindingFlags bindingFlags)
        {
            //// Guard.
            Guard.NullArgument(sourceType, "sourceType");
            // Only the declared property type is checked. A property declared as a wider type is
            // skipped even when its current value is a TProperty.
            return sourceType.GetProperties(bindingFlags).Where(property => property.PropertyType.ImplementsOrDerivesFrom<TProperty>());
        }

        /// <summary>
        /// Gets the values of the instance properties on an object of a given type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public static IEnumerable<TProperty> GetPropertyValuesOfType<TProperty>(this object instance)
        {
            return GetPropertyValuesOfType<TProperty>(instance, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
        }

        /// <summary>
        /// Gets the values of the instance properties on an object of a given type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public static IEnumerable<TProperty> GetPropertyValuesOfType<TProperty>(this object instance, BindingFlags bindingFlags)
        {
            //// Guard.
            Guard.NullArgument(instance, "instance");
            // Getters are called lazily, again on each enumeration. Null values are dropped, so
            // there can be fewer results than matching properties. An indexed property would throw
            // here, because GetValue is called with no index arguments.
            return instance.GetType().GetPropertiesOfType<TProperty>(bindingFlags).Select(property => (TProperty)property.GetValue(instance, null)).Where(propertyValue => propertyValue != null);
        }

        /// <summary>
        /// Gets all interface types that are found in a given assembly and extend a given base type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetInterfacesExtending<TBaseType>(this Assembly assembly)
        {
            //// Guard.
            Guard.NullArgument(assembly);
            var parentInterfaceType = typeof (TBaseType);
            Guard.State(!parentInterfaceType.IsInterface, "The given interface type must be an interface.");
            // IsAssignableFrom is also true for TBaseType itself, so it is returned too when it is
            // declared in this assembly.
            return assembly.GetTypes().Where(type => type.IsInterface && parentInterfaceType.IsAssignableFrom(type));
        }

        /// <summary>
        /// Gets all implementation types of a given interface contained in a given assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetImplementationsOfInterface(this Assembly assembly, Type interfaceType)
        {
            //// Guard.
            Guard.NullArgument(assembly);
            Guard.NullArgument(interfaceType);
            Guard.State(!interfaceType.IsInterface, "The given interface type must be an interface.");
            // Interfaces and abstract classes are excluded, so every returned type is a concrete
            // class.
            return assembly.GetTypes().Where(type => !type.IsInterface && !type.IsAbstract && interfaceType.IsAssignableFrom(type));
        }

        /// <summary>
        /// Gets all implementation types of a given interface contained in a given assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetImplementationsOfInterface<TType>(this Assembly assembly)
        {
            //// Guard.
            Guard.NullArgument(assembly);
            return assembly.GetImplementationsOfInterface(typeof(TType));
        }
    }
}
