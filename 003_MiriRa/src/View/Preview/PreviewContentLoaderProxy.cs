using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.View.Preview
{
    /// <summary>
    /// Loads a compiled assembly and every other DLL in its folder, then creates a named model
    /// class and returns its JSON serialization. Deriving from MarshalByRefObject lets callers in
    /// another AppDomain use this object through a proxy. LoadAllAssemblies must run before
    /// LoadClass, because dependencies are resolved from _loadedAssemblies through the
    /// AssemblyResolve handler.
    /// </summary>
    [Serializable]
    public class PreviewContentLoaderProxy : MarshalByRefObject
    {
        [NonSerialized]
        private readonly Dictionary<string, Assembly> _loadedAssemblies;

        public string LoadContent(string className, string assemblyFilePath)
        {
            try
            {
                Guard.EmptyArgument(className, "className");
                Guard.EmptyArgument(assemblyFilePath, "assemblyFilePath");

                var assembly = LoadAllAssemblies(assemblyFilePath);           
                if(assembly == null)
                {
                    throw new InvalidOperationException("Unable to load assembly: " + assemblyFilePath);
                }

                return LoadClass(className, assembly);
            }
            catch (Exception e)
            {
                 ExceptionLogger.LogException(e, "loading content for class" + className);
                throw;
            }
        }

        /// <summary>
        /// The last segment is moved under a Model namespace: "A.B.Widget" becomes
        /// "A.B.Model.Widget". A name with no dot gives -1 and Substring throws.
        /// Activator.CreateInstance requires a public parameterless constructor.
        /// </summary>
        private string LoadClass(string className, Assembly assembly)
        {
            var lastIndexOfTypeName = className.LastIndexOf('.');
           
            var classLocation = className.Substring(0, lastIndexOfTypeName) + ".Model" + className.Substring(lastIndexOfTypeName);
            var type = assembly.GetType(classLocation);
            if (type == null)
            {
                throw new InvalidOperationException("Class does not exist " + className);
            }

            var contentInstance = Activator.CreateInstance(type);
            var content = JsonUtil.SerializeToJson(contentInstance);

            var parentType = contentInstance.GetType().BaseType;
            // Content from a type whose base type name contains ElementPack is wrapped as
            // {"Content": ...}.
            if (parentType != null && parentType.Name.Contains("ElementPack"))
            {
                content = "{\"Content\":" + content + "}";
            }

            return content;
        }

        private Assembly LoadAllAssemblies(string pathToRoot)
        {
            // This subscribes the handler on every call, before any load, so dependency lookups
            // can be served while the files load.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            Assembly returnAssembly = null;

            foreach (var file in System.IO.Directory.EnumerateFiles(System.IO.Path.GetDirectoryName(pathToRoot), "*.dll"))
            {
                // Only an exact, case-insensitive string match with the given path marks the
                // result. A path written differently matches nothing, the method returns null, and
                // LoadContent throws.
                if(file.Equals(pathToRoot, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnAssembly = Assembly.LoadFrom(file);
                }
                else
                {
                    var newAssembly = Assembly.LoadFrom(file);
                    // A later file with the same full name overwrites the earlier entry.
                    _loadedAssemblies[newAssembly.FullName] = newAssembly;
                }
            }

            return returnAssembly;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (_loadedAssemblies.ContainsKey(args.Name))
                return _loadedAssemblies[args.Name];

            // Returning null lets the runtime continue its normal resolution, which may fail.
            return null;
        }

        public PreviewContentLoaderProxy()
        {
            _loadedAssemblies = new Dictionary<string, Assembly>();
        }
    }
}
