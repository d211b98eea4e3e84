/*
 * Reflection helpers that turn enum fields into name-to-value dictionaries, read an assembly's
 * attributes into a name-to-string dictionary, and read, set or compare public properties by name.
 * For an assembly given as a file path, the file is loaded reflection-only inside a separate
 * AppDomain through a proxy, so the current domain does not load it. That domain and its proxy are
 * kept in shared static state guarded by one lock. A one-shot timer unloads them after 60 seconds
 * without a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Renravel.Common.Utility
{
    public static class ReflectionUtil
    {
        /// <summary>
        /// Reads each public static field of TEnum and unboxes its value to int, keyed by the
        /// field's name.
        /// </summary>
        public static IDictionary<string, int> EnumMembers<TEnum>()
        {
            return typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static)
                                .ToDictionary(fieldInfo => fieldInfo.Name, fieldInfo => (int)fieldInfo.GetValue(null));
        }

        /// <summary>
        /// Each call goes through GetInlineAssembly, which pushes the idle unload back another 60
        /// seconds. The lock keeps the timer callback from unloading the domain between getting the
        /// proxy and calling it.
        /// </summary>
        public static IDictionary<string, string> GetAssemblyMetadata(string assemblyFilePath)
        {
            lock (sync)
            {
                // Every time this is called we need to recycle the timer
                var inlineType = GetInlineAssembly();

                return inlineType.Item1.ReflectionGetAssemblyMetadata(assemblyFilePath);
            }
        }

        /// <summary>
        /// Guards inlineReflectionContext and timer for GetAssemblyMetadata, GetInlineAssembly and
        /// the timer's Destroy callback.
        /// </summary>
        static readonly Object sync = new object();

        public static Tuple<TProxy, AppDomain> CreateProxyInAppDomain<TProxy>()
            where TProxy : MarshalByRefObject, new()
        {
            return CreateProxyInAppDomain<TProxy>(false);
        }

        /// <summary>
        /// The new domain copies the current domain's base path, config file and name so it can
        /// resolve TProxy's assembly. Shadow copying is turned on. The caller receives the
        /// AppDomain and is responsible for unloading it.
        /// </summary>
        public static Tuple<TProxy, AppDomain> CreateProxyInAppDomain<TProxy>(bool setShadowCopyDirectories)
            where TProxy : MarshalByRefObject, new()
        {
            var name = typeof(TProxy).FullName;

            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                ApplicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName,
                LoaderOptimization = LoaderOptimization.MultiDomainHost,
                ShadowCopyFiles = "true"
            };

            if (setShadowCopyDirectories)
                setup.ShadowCopyDirectories = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // Create the second AppDomain.
            var newAppDomain = AppDomain.CreateDomain("TempDomain_" + name, null, setup);
            // The object is built inside the new domain, and what comes back is a proxy to it, so
            // calls on it run there.
            var extProxy = (TProxy)newAppDomain.CreateInstanceAndUnwrap(typeof(TProxy).Assembly.FullName, typeof(TProxy).FullName);

            return new Tuple<TProxy, AppDomain>(extProxy, newAppDomain);
        }

        /// <summary>
        /// The cached proxy and its domain, or null when none exists or after the timer has
        /// unloaded it.
        /// </summary>
        private static Tuple<ReflectionProxy, AppDomain> inlineReflectionContext;
        private static System.Threading.Timer timer;

        /// <summary>
        /// Restarts the idle timer on every call and returns the cached context, creating it on
        /// first use or after an unload. Callers must hold or take sync, and this method takes it
        /// itself.
        /// </summary>
        private static Tuple<ReflectionProxy, AppDomain> GetInlineAssembly()
        {
            lock (sync)
            {
                // Runs on a timer thread. It checks the context again under the lock because a
                // call may have replaced or cleared it while the callback waited. It clears the
                // field before unloading so that the next call builds a fresh domain.
                void Destroy(object o)
                {
                    if (inlineReflectionContext != null)
                    {
                        lock (sync)
                        {
                            if (inlineReflectionContext != null)
                            {
                                var domainToDestroy = inlineReflectionContext.Item2;
                                inlineReflectionContext = null;

                                // Kill ourselves off
                                if (timer != null)
                                {
                                    timer.Dispose();
                                    timer = null;
                                }

                                // Kill the AppDomain off
                                AppDomain.Unload(domainToDestroy);
                            }
                        }
                    }
                }

                // Disposing the previous timer means only the latest call's 60-second countdown
                // can fire.
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }

                // One-shot timer, due once after 60000 ms (Timeout.Infinite as the period turns
                // off repeats).
                timer = new Timer(Destroy, null, 60000, Timeout.Infinite);

                if (inlineReflectionContext != null)
                    return inlineReflectionContext;

                return inlineReflectionContext = CreateProxyInAppDomain<ReflectionProxy>();
            }
        }

        private class ReflectionProxy : MarshalByRefObject
        {
            /// <summary>
            /// Keyed by the exact path string, so two spellings of one file load twice. Entries
            /// live as long as the proxy's domain.
            /// </summary>
            private readonly Dictionary<string, Assembly> _reflectionOnlyAssemblyCache;

            public IDictionary<string, string> ReflectionGetAssemblyMetadata(string file)
            {
                // Dependencies that the attribute data needs are loaded reflection-only by name.
                // The handler is attached only for this call and detached in the finally block,
                // even if loading throws.
                ResolveEventHandler resolver = (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += resolver;

                try
                {
                    if (!_reflectionOnlyAssemblyCache.TryGetValue(file, out var assembly))
                    {
                        assembly = Assembly.ReflectionOnlyLoadFrom(file);
                        _reflectionOnlyAssemblyCache[file] = assembly;
                    }

                    return ReflectionProxy.GetAssemblyAttributes(assembly);
                }
                finally
                {
                    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= resolver;
                }
            }

            /// <summary>
            /// Same mapping as the public GetAssemblyMetadata(Assembly), run inside the proxy's
            /// domain.
            /// </summary>
            private static IDictionary<string, string> GetAssemblyAttributes(Assembly assembly)
            {
                var dictionary = new Dictionary<string, string>();

                foreach (var attributeData in assembly.GetCustomAttributesData())
                {
                    // Keyed by the attribute type's name after RemoveAll("Attribute"). A repeated
                    // attribute type keeps the last one's value. The value is the first
                    // constructor argument as a string, or null when there are none.
                    dictionary[attributeData.Constructor.ReflectedType.Name.RemoveAll("Attribute")] =
                        attributeData.ConstructorArguments.Select(argument => Convert.ToString(argument.Value)).FirstOrDefault();
                }

                // Written after the loop, so it overrides any attribute that maps to the same key.
                dictionary["AssemblyVersion"] = Convert.ToString(assembly.GetName().Version);

                return dictionary;
            }

            public ReflectionProxy()
            {
                _reflectionOnlyAssemblyCache = new Dictionary<string, Assembly>();
            }
        }

        /// <summary>
        /// Works on an assembly already loaded in the current domain, with no AppDomain or timer
        /// involved.
        /// </summary>
        public static IDictionary<string, string> GetAssemblyMetadata(Assembly assembly)
        {
            var dictionary = new Dictionary<string, string>();

            foreach (var attributeData in assembly.GetCustomAttributesData())
            {
                dictionary[attributeData.Constructor.ReflectedType.Name.RemoveAll("Attribute")] =
                    attributeData.ConstructorArguments.Select(argument => Convert.ToString(argument.Value)).FirstOrDefault();
            }

            dictionary["AssemblyVersion"] = Convert.ToString(assembly.GetName().Version);

            return dictionary;
        }

        public static Dictionary<string, int> EnumMembers<TEnum>(Func<FieldInfo, bool> predicate)
        {
            return typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(predicate)
                .ToDictionary(fieldInfo => fieldInfo.Name, fieldInfo => (int)fieldInfo.GetValue(null));
        }

        /// <summary>
        /// nameResolver supplies the keys. If it returns the same name for two kept fields,
        /// ToDictionary throws ArgumentException.
        /// </summary>
        public static Dictionary<string, int> EnumMembers<TEnum>(Func<FieldInfo, string> nameResolver, Func<FieldInfo, bool> predicate)
        {
            return typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(predicate)
                .ToDictionary(nameResolver, fieldInfo => (int)fieldInfo.GetValue(null));
        }

        /// <summary>
        /// Returns null both for a missing property and for a property whose value is null, so
        /// callers cannot tell these apart.
        /// </summary>
        public static object RetrieveProperty(object instance, string propertyName)
        {
            if (instance == null || string.IsNullOrEmpty(propertyName))
                return null;

            var property = instance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);

            return property != null ? property.GetValue(instance, null) : null;
        }

        /// <summary>
        /// Returns false only for null or empty input or a missing public instance property. Errors
        /// from SetValue, such as a value of the wrong type, are thrown.
        /// </summary>
        public static bool TrySetProperty(object instance, string propertyName, object value)
        {
            if (instance == null || string.IsNullOrEmpty(propertyName))
                return false;

            var property = instance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);

            if (property != null)
            {
                property.SetValue(instance, value, null);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: an int property holding 5 and value "5". Equals fails, but both sides are
        /// IConvertible, and ChangeType("5", int) gives 5, so the result is true. A value such as
        /// "abc" makes ChangeType throw.
        /// </summary>
        public static bool PropertyMatches(object instance, string propertyName, object value, bool throwOnMissing)
        {
            if (instance == null || string.IsNullOrEmpty(propertyName))
                return false;

            var property = instance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);

            if (property == null)
            {
                if (throwOnMissing)
                    throw new ArgumentException("The property " + propertyName + " is not found on the type " + instance.GetType().Name, "propertyName");

                return false;
            }

            var retrieveProperty = property.GetValue(instance, null);

            if (retrieveProperty != null)
            {
                if (retrieveProperty.Equals(value))
                    return true;

                // Converts value to the property's declared type and compares it with the
                // property's current value.
                if (typeof (IConvertible).IsAssignableFrom(property.PropertyType) && value is IConvertible)
                    return retrieveProperty.Equals(Convert.ChangeType(value, property.PropertyType));
            }
            else
                return value == null;

            return false;
        }
    }
}
