/*
 * Builds pack URIs that name the assembly of T by simple name, version and public key token. The
 * static constructor computes that prefix once for each T, and CreateUri appends a relative path
 * to it.
 */
using System;
using System.IO.Packaging;
using System.Reflection;
using EvneVex.Utility;

namespace EvneVex.UI
{
    public class VersionedPackUri<T>
    {
        static VersionedPackUri()
        {
            FullAssemblyName = typeof(T).Assembly.GetName();
            AssemblySimpleName = FullAssemblyName.Name;
            Version = FullAssemblyName.Version.ToString();
            PublicKeyToken = typeof(T).Assembly.GetPublicKeyTokenText();

            AssemblyPart = $"pack://application:,,,/{AssemblySimpleName};v{Version};{PublicKeyToken};";

            // We want to instruct the UriParser so it can
            // parse pack Uri Scheme correctly.
            GC.KeepAlive(PackUriHelper.UriSchemePack);
        }

        private static AssemblyName FullAssemblyName { get; }

        private static string AssemblySimpleName { get; }

        private static string Version { get; }

        private static string PublicKeyToken { get; }

        private static string AssemblyPart { get; }

        public static Uri CreateUri(string relativePath)
        {
            // The relative path is appended directly after the prefix's trailing semicolon, so it
            // starts with "component/" as in the derived classes.
            return new Uri($"{AssemblyPart}{relativePath}");
        }
    }
}
