/*
 * Converts between version-control server paths and local file-system paths, and compares or
 * combines them, through stateless static helpers built on VersionControlPath. Server paths use
 * '/', local paths use Path.DirectorySeparatorChar, so each translation swaps one separator for
 * the other. The two builders fall back to the root "$/" when no base is given.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
using System.Collections.Generic;
using System.IO;

namespace Renravel.Utility.TeamFoundation.Utility
{
    /// <summary>
    /// Utility Class to configure/compare TFS path.
    /// </summary>
    public static class TfsPathUtil
    {
        public static string ResolveServerPath(string basePath)
        {
            // A null, empty or whitespace base becomes the server root, and GetFullPath then
            // normalizes it.
            if (string.IsNullOrWhiteSpace(basePath))
            {
                basePath = "$/";
            }

            // When working with VersionControlPath folders does not need to end in a slash.
            return VersionControlPath.GetFullPath(basePath);
        }

        public static string BuildAbsoluteServerPath(string basePath, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(basePath))
            {
                basePath = "$/";
            }

            // Leading slashes are stripped so the second part is joined as relative, e.g. "$/Proj"
            // with "/src/a.cs" gives "$/Proj/src/a.cs".
            return VersionControlPath.Combine(basePath, relativePath.TrimStart('/', '\\'));
        }
        public static string TranslateServerPath(string serverItem, IEnumerable<WorkingFolder> workingFolders)
        {
            foreach (WorkingFolder workingFolder in workingFolders)
            {
                // A prefix only counts on a folder boundary: "$/Proj" matches "$/Proj/a.cs" but
                // not "$/Project/a.cs", whose next character is 'e'. The first matching folder in
                // enumeration order wins.
                if (serverItem.StartsWith(workingFolder.ServerItem)
                    && (serverItem.Length == workingFolder.ServerItem.Length
                        || workingFolder.ServerItem.EndsWith("/")
                        || serverItem[workingFolder.ServerItem.Length] == '/'))
                {
                    string relativeServerPath = VersionControlPath.MakeRelative(serverItem, workingFolder.ServerItem);

                    // For example, folder "$/Proj" mapped to "C:\w" turns "$/Proj/src/a.cs" into
                    // "C:\w\src\a.cs" on Windows.
                    return Path.Combine(workingFolder.LocalItem, relativeServerPath.Replace('/', Path.DirectorySeparatorChar));
                }
            }

            // Returned when no working folder covers the server item.
            return null;
        }

        public static string TranslateServerPath(string serverItem, string serverBasePath, string localPath)
        {
            string relativeServerPath = VersionControlPath.MakeRelative(serverItem, serverBasePath);
            return Path.Combine(localPath, relativeServerPath.Replace('/', Path.DirectorySeparatorChar));
        }

        public static string TranslateLocalPath(string localItem, string localBasePath, string serverPath)
        {
            // Local separators become '/' so MakeRelative can work on them. For example,
            // "C:\w\src\a.cs" under "C:\w" with "$/Proj" gives "src/a.cs" and then
            // "$/Proj/src/a.cs".
            string formattedLocalItem = localItem.Replace(Path.DirectorySeparatorChar, '/');
            string formattedLocalBasePath = localBasePath.Replace(Path.DirectorySeparatorChar, '/');

            string relativeLocalPath = VersionControlPath.MakeRelative(formattedLocalItem, formattedLocalBasePath);

            return Path.Combine(serverPath, relativeLocalPath).Replace(Path.DirectorySeparatorChar, '/');
        }

        public static bool AreLocalPathsEquivalent(string path1, string path2)
        {
            // Also true when both are null.
            if (path1 == path2)
            {
                return true;
            }

            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return false;
            }

            // Make everything lower case, and eliminate trailing slash
            path1 = path1.ToLower().TrimEnd(Path.DirectorySeparatorChar);
            // The comparison ignores case and any number of trailing separators, so "C:\W\" equals
            // "c:\w".
            path2 = path2.ToLower().TrimEnd(Path.DirectorySeparatorChar);

            return path1 == path2;
        }

        public static bool IsLocalPath(string path)
        {
            // Server items are ruled out first; anything else counts as local only when rooted.
            if (VersionControlPath.IsServerItem(path))
            {
                return false;
            }

            return Path.IsPathRooted(path);
        }

        public static string Combine(string basePath, params string[] names)
        {
            // With no names, the base path is returned unchanged.
            string value = basePath;
            
            foreach (string name in names)
            {
                value = VersionControlPath.Combine(value, name);
            }

            return value;
        }
    }
}
