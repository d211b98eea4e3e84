namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.Linq;
    using global::System.Reflection;

    /// <summary>
    ///     This type holds methods that are commonly useful for accessing a type's members using reflection.
    /// </summary>
    /// <remarks>
    /// <para>
    ///     Note that accessing members through reflection should be minimized to as few cases as is possible.  
    ///     The reason is that reflection takes more computers processing cycles and therefore takes more wall-clock 
    ///     time than directly calling a method on a type.
    /// </para>
    /// </remarks>
    public static class ReflectionHelper
    {
        #region Constants

        /// <summary>
        ///     This constant is the instance defaults for reflection calls to access class members.
        /// </summary>
        private const BindingFlags InstanceAndPublicBindingFlags = BindingFlags.Instance | BindingFlags.Public;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the instance defaults for reflection calls to access class members.
        /// </summary>
        public static BindingFlags DefaultBindingFlags
        {
            get
            {
                return InstanceAndPublicBindingFlags;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     This method just returns the type instance for a type named by a string parameter.
        /// </summary>
        /// <param name="typeName">
        ///     The name of the type.
        /// </param>
        /// <returns>
        ///     The type instance for a type named by a parameter.
        /// </returns>
        public static Type GetType(string typeName)
        {
            // Passing true makes an unknown type name throw instead of returning null, so callers
            // never get a null Type back.
            return Type.GetType(typeName, true);
        }

        /// <summary>
        ///     This method just returns the type instance for a type named by a string parameter and 
        ///     in  a named assembly.
        /// </summary>
        /// <param name="typeName">
        ///     The name of the type.
        /// </param>
        /// <param name="assemblyName">
        ///     The name of the assembly containing the type.
        /// <returns>
        ///     The type instance for the named type.
        /// </returns>
        /// </param>
        public static Type GetType(string typeName, string assemblyName)
        {
            // This builds an assembly-qualified name such as "Namespace.Type, AssemblyName". It
            // throws if the type or the assembly cannot be resolved.
            return Type.GetType(typeName + ", " + assemblyName, true);
        }

        /// <summary>
        ///     Activates a type instance using a parameterless constructor;
        /// </summary>
        /// <param name="type">
        ///     The type to be activated.
        /// <returns>
        ///     The activated instance of the type.
        /// </returns>
        /// </param>
        public static object InvokeParameterlessConstructor(Type type)
        {
            // The empty member name combined with CreateInstance selects the public instance
            // constructor. With null args, only a parameterless constructor can match, and a type
            // without one throws.
            return type.InvokeMember(
                /*name: */ string.Empty, 
                /*invokeAttr: */ BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, 
                /*binder: */ null, 
                /*target: */ null, 
                /*args: */ null);
        }

        /// <summary>
        ///     This method returns the value of a named property.  It is assumed to represent a public 
        ///     instance property.
        /// </summary>
        /// <param name="instance">
        ///     The particular instance from which the property value must be fetched.
        /// </param>
        /// <param name="propertyName">
        ///     The property name.
        /// </param>
        /// <returns>
        ///     The property's value.
        /// </returns>
        public static object GetPropertyValue(object instance, string propertyName)
        {
            // This uses the public instance flags, so static or non-public properties are not
            // found.
            return GetPropertyValue(instance, propertyName, DefaultBindingFlags);
        }

        /// <summary>
        ///     This method returns the value of a named property.  It is assumed to represent a public 
        ///     instance property.
        /// </summary>
        /// <param name="instance">
        ///     The particular instance from which the property value must be fetched.
        /// </param>
        /// <param name="propertyName">
        ///     The property name.
        /// </param>
        /// <param name="binding">
        ///     The property's modifiers, such as public and static.
        /// </param>
        /// <returns>
        ///     The property's value.
        /// </returns>
        public static object GetPropertyValue(object instance, string propertyName, BindingFlags binding)
        {
            // GetProperty is always added to the caller's flags, so binding only needs to describe
            // visibility and whether the member is static or instance. A null instance throws
            // before any lookup.
            return instance.GetType().InvokeMember(propertyName, binding | BindingFlags.GetProperty, null, instance, null);
        }

        /// <summary>
        ///     This method invokes a method on an instance of the given type.  The parameters it requires are 
        ///     considered public and instance members.
        /// </summary>
        /// <param name="instance">
        ///     The type instance on which the named method will be invoked.
        /// <returns>
        ///     The return value of the invoked method.
        /// </returns>
        /// <param name="methodName">
        ///     The name of the method to be invoked.
        /// </param>
        /// <param name="parameters">
        ///     The paramenters used to invoke the method.
        /// </param>
        public static object InvokeMethod(object instance, string methodName, object[] parameters)
        {
            // This uses the public instance flags, so static or non-public methods are not found.
            return InvokeMethod(instance, methodName, parameters, DefaultBindingFlags);
        }

        /// <summary>
        ///     This method invokes a method on an instance of the given type.  
        /// </summary>
        /// <param name="instance">
        ///     The type instance on which the named method will be invoked.
        /// <returns>
        ///     The return value of the invoked method.
        /// </returns>
        /// <param name="methodName">
        ///     The name of the method to be invoked.
        /// </param>
        /// <param name="parameters">
        ///     The paramenters used to invoke the method.
        /// </param>
        /// <param name="binding">
        ///     The modifiers of the method being invoked, such as public static, etc.
        /// </param>
        public static object InvokeMethod(object instance, string methodName, object[] parameters, BindingFlags binding)
        {
            // InvokeMethod is always added to the caller's flags. The parameters array is used to
            // choose the overload, so its element types must match one signature.
            return instance.GetType().InvokeMember(methodName, binding | BindingFlags.InvokeMethod, null, instance, parameters);
        }
        #endregion
    }
}
