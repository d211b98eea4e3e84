// Stand-in for Microsoft.TeamFoundation.VersionControl.Common.VersionControlPath: server paths look like "$/Project/Folder/File"
// and compare without regard to case.
using System;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Common
{
    /// <summary>
    /// The stub keeps "." and ".." segments as they are, while the client's GetFullPath resolves
    /// them.
    /// </summary>
    public static class VersionControlPath
    {
        public static bool IsServerItem(string path) => path != null && path.StartsWith("$");

        /// <summary>Normalises separators and removes empty and trailing segments: "$\\A//B/" gives "$/A/B".</summary>
        public static string GetFullPath(string item)
        {
            var parts = (item ?? string.Empty).Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0] != "$")
                throw new ArgumentException("Not a server path: " + item, nameof(item));
            return parts.Length == 1 ? "$/" : string.Join("/", parts);
        }

        public static string Combine(string parent, string relative)
            => IsServerItem(relative) ? GetFullPath(relative) : GetFullPath(parent + "/" + relative);

        /// <summary>The part of item below root, "" for root itself; an item outside root is returned unchanged.</summary>
        public static string MakeRelative(string item, string root)
        {
            if (string.Equals(item, root, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            var prefix = root.EndsWith("/") ? root : root + "/";
            return item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? item.Substring(prefix.Length) : item;
        }

        public static string GetFolderName(string item)
        {
            var full = GetFullPath(item);
            var index = full.LastIndexOf('/');
            return index <= 1 ? "$/" : full.Substring(0, index);
        }

        public static string GetFileName(string item)
        {
            var full = GetFullPath(item);
            return full == "$/" ? string.Empty : full.Substring(full.LastIndexOf('/') + 1);
        }

        public static int GetFolderDepth(string item)
        {
            var full = GetFullPath(item);
            return full == "$/" ? 0 : full.Count(c => c == '/');
        }

        internal static bool IsSubItem(string item, string parent)
            => string.Equals(item, parent, StringComparison.OrdinalIgnoreCase) || MakeRelative(item, parent) != item;
    }
}
