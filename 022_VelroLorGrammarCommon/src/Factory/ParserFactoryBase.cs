using System;
using System.Reflection;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Parser;

namespace VelroLor.Grammar.Common.Factory
{
    /// <summary>
    /// Provides a factory pattern implementation for the parser
    /// </summary>
    public class ParserFactoryBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// Creates a parser base instance from the appropriate name and assembly names
        /// </summary>
        /// <param name="typeName">The object's fully qualified type name</param>
        /// <param name="assemblyName">The object's assembly name</param>
        /// <returns>An object from the passed in parameters</returns>
        /// <exception cref="ApplicationException">If the creation failed</exception>
        public static ParserBase<TSourceCodeContext> CreateParserBase(string typeName, string assemblyName) => (ParserBase<TSourceCodeContext>)CreateObject(typeName, assemblyName);

        /// <summary>
        /// Creates an object from the appropriate type and assembly names
        /// </summary>
        /// <param name="typeName">The object's fully qualified type name</param>
        /// <param name="assemblyName">The object's assembly name</param>
        /// <returns>An object from the passed in parameters</returns>
        /// <exception cref="ApplicationException">If the creation failed</exception>
        public static object CreateObject(string typeName, string assemblyName)
        {
            // Type.GetType resolves only names that are in the calling or core assemblies or that
            // are assembly-qualified; anything else falls through to loading the named assembly.
            var type = Type.GetType(typeName);

            if (type == null)
            {
                // Assembly.Load throws if the assembly cannot be found, rather than returning
                // null, so that failure does not reach the ApplicationException below.
                Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));

                if (assembly != null)
                {
                    type = assembly.GetType(typeName);
                }
            }

            if (type == null)
            {
                // This is reached when the type is in neither the loaded assemblies nor the named
                // one.
                throw new ApplicationException($"Could not load parser. Type: {typeName}, Assembly: {assemblyName}");
            }

            // The type must have a public parameterless constructor, and CreateParserBase then
            // casts the result, which throws if the type is not a ParserBase.
            return Activator.CreateInstance(type);
        }
    }
}
