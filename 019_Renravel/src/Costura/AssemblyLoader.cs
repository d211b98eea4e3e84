/*
 * Loads assemblies for the current AppDomain from resources embedded in the executing assembly
 * whenever normal loading fails. Attach hooks ResolveAssembly into AssemblyResolve once per
 * process. Each request is then checked in order: the cache of names that failed before,
 * assemblies already loaded that match by name and culture, and finally the embedded resource map.
 * Entries whose resource name ends in ".compressed" are inflated from Deflate into memory before
 * Assembly.Load. A name that finds nothing is cached so later requests return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;


namespace Costura
{
    #pragma warning disable 1591
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards only nullCache; assemblyNames and symbolNames are written solely in the static
        /// constructor, so they are read without locking.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full display name from the resolve event, so each requested version or
        /// culture of a name is cached separately.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lower-case assembly name, prefixed with a culture name for satellite assemblies,
        /// to its manifest resource name.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// The static constructor adds no entries here, so symbol lookups find nothing and
        /// assemblies load without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("microsoft.web.administration", "costura.microsoft.web.administration.dll.compressed");
        }

        /// <summary>
        /// Maps a null culture to "", the same name the invariant culture has, so both compare
        /// equal as neutral.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name and culture only, ignoring case, version and public key token, so
        /// any loaded version satisfies the request; the first match in GetAssemblies order wins.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var currentAssembly in currentAssemblies)
            {
                var testName = currentAssembly.GetName();

                if (string.Equals(testName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(testName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return currentAssembly;
                }
            }
            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            // The resource and Deflate streams are disposed here; the decompressed copy lives on
            // in the MemoryStream, rewound to 0 so callers read from the start.
            if (fullName.EndsWith(".compressed"))
            {
                using (var arch = thisAssembly.GetManifestResourceStream(fullName))
                using (var archive = new DeflateStream(arch, CompressionMode.Decompress))
                {
                    var stream = new MemoryStream();
                    CopyTo(archive, stream);
                    stream.Position = 0;
                    return stream;
                }
            }
            // Uncompressed resources are returned as the raw manifest stream, which is null when
            // no resource has that name.
            return thisAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from Length and fills it with a single Read, so the stream must
            // support Length.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key, e.g. "Foo.Bar" with no culture gives "foo.bar"; with culture
            // "de-DE" it gives "de-DE.foo.bar", since the culture part is not lower-cased.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The lock is released before the lookups, so two threads may resolve the same name at
            // the same time.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // With no embedded copy, a retargetable name is passed to the normal loader; a
                // later request for the same name returns null from the cache before reaching this
                // point.
                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Holds 0 until the first Attach and 1 afterwards.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Exchange sets the flag and returns the old value in one step, so the handler is
            // added at most once even when Attach runs on several threads.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
    #pragma warning restore 1591
}
