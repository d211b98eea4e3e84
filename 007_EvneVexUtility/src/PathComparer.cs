using System;
using System.Collections.Generic;

namespace EvneVex.Utility
{
    /// <summary>
    /// Performs a path-sensitive comparison of two paths on the disk, correctly altering comparison behavior between URIs and absolute paths.
    /// </summary>
    public class PathComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// Compares two paths to see if they represent the same path on the disk.
        /// </summary>
        /// <param name="x">a path on the disk.</param>
        /// <param name="y">a path on the disk.</param>
        /// <returns>true if the two paths represent the same path on the disk; otherwise, false.</returns>
        public bool Equals(string x, string y)
        {
            // Equality follows IsSamePath: two null or empty strings are equal, relative paths are
            // never equal to anything, and file URIs compare their local paths ignoring case.
            return PathUtilities.IsSamePath(x, y);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The object for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        /// <exception cref="ArgumentNullException">The type of obj is a reference type and obj is null.</exception>
        public int GetHashCode(string obj)
        {
            // Unlike Equals, a null argument throws here, so a set using this comparer cannot hold
            // null.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            Uri uri;
            // Relative strings hash by their text; since IsSamePath never treats relative paths as
            // equal, their hash need not match any other string's.
            if (!Uri.TryCreate(obj, UriKind.Absolute, out uri))
            {
                // Not an absolute URI; must be a path relative to somewhere.
                return obj.GetHashCode();
            }

            // Write absolute paths to the disk in Uri string format, which is compatible with all Uri-based operations.
            return uri.GetHashCode();
        }
    }
}
