/*
 * Formats an assembly's public key token as lowercase hexadecimal text, two digits per byte.
 */
using System;
using System.Linq;
using System.Reflection;

namespace EvneVex.Utility
{
    public static class AssemblyExtensions
    {
        public static string GetPublicKeyTokenText(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // An empty token array produces an empty string.
            return assembly.GetName().GetPublicKeyToken().Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));
        }
    }
}
