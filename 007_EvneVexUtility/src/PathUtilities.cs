using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace EvneVex.Utility
{

    /// <summary>
    /// Utility library for working with paths.
    /// </summary>
    public static class PathUtilities
    {
        /// <summary>
        /// Combines the given current folder path with a relative path and returns the absolute path.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="currentFolder">The current folder path.</param>
        /// <returns>the absolute path that is represented by the relative path.</returns>
        public static string AbsolutePathFromRelativePath(string relativePath, string currentFolder)
        {
            if (relativePath == null)
            {
                throw new ArgumentNullException("relativePath");
            }

            if (currentFolder == null)
            {
                throw new ArgumentNullException("currentFolder");
            }

            // GetFullPath also collapses "." and ".." segments; a rooted relativePath makes
            // Combine ignore currentFolder entirely.
            return Path.GetFullPath(Path.Combine(currentFolder, relativePath));
        }

        /// <summary>
        /// Starting with a full path name, if the given file does not exist in the starting directory,
        /// navigates up the directory structure toward the root of the drive, searching for a file
        /// with the same name. If the file exists in the given path, the given file name is returned.
        /// This method can be used to find the "closest" available copy of a file, assuming the file
        /// is named the same in all cases and ancestor folders apply to child folders.
        /// </summary>
        /// <param name="startingFullPath">The full path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// The absolute path to the directory containing the closest copy of the file;
        /// otherwise the empty string if the file was not found in the given folder or any of its parents.
        /// </returns>
        public static string GetDirectoryNameOfFileAbove(string startingFullPath, string fileName)
        {
            // Only rootedness is checked, so a null path throws from Path.IsPathRooted rather than
            // from this method.
            if (!Path.IsPathRooted(startingFullPath))
            {
                throw new ArgumentException("Absolute path must be specified.", "startingFullPath");
            }

            string directory = startingFullPath;
            // Path.GetDirectoryName returns null at the root, which ends the walk; for "C:\a\b"
            // the folders tried are "C:\a\b", "C:\a", "C:\".
            do
            {
                // keep walking up until we find the location of the file we want
                if (File.Exists(Path.Combine(directory, fileName)))
                {
                    return directory;
                }

                directory = Path.GetDirectoryName(directory);
            } while (directory != null);

            return String.Empty;
        }

        /// <summary>
        /// Starting with a full path name, if the given file does not exist in the starting directory,
        /// navigates up the directory structure toward the root of the drive, searching for a file
        /// with the same name. If the file exists in the given path, the given file name is returned.
        /// This method can be used to find the "closest" available copy of a file, assuming the file
        /// is named the same in all cases and ancestor folders apply to child folders.
        /// </summary>
        /// <param name="file">Name of the file.</param>
        /// <param name="startingFullPath">The full path.</param>
        /// <returns>A full or relative file path to the file's location; otherwise the empty string if the file was not found in the
        /// given folder or any of its parents.</returns>
        public static string GetPathOfFileAbove(string file, string startingFullPath)
        {
            // Only a bare file name is accepted; a separator would let Combine reach into other
            // folders instead of searching the same name upward.
            if (file.Any(i => i.Equals(Path.DirectorySeparatorChar) || i.Equals(Path.AltDirectorySeparatorChar)))
            {
                throw new ArgumentException("A path cannot be specified.", "file");
            }

            string directory = GetDirectoryNameOfFileAbove(startingFullPath, file);

            if (!String.IsNullOrEmpty(directory))
            {
                return Path.Combine(directory, file);
            }
            
            return String.Empty;                       
        }

        /// <summary>
        /// Determines if the given path references a read-only file or folder.
        /// </summary>
        /// <param name="path">The path of the file/folder in the local file system.</param>
        /// <returns>True if path is read-only; false if path is write-able.</returns>
        /// <exception cref="ArgumentNullException">Path parameter is null.</exception>
        /// <exception cref="ArgumentException">Path parameter is empty.</exception>
        public static bool IsReadOnly(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // A path that does not exist reports false, as if writable.
            if (path.Length == 0)
            {
                throw new ArgumentException("Path is empty", "path");
            }

            bool isReadOnly = false;
            FileInfo pathInfo = new FileInfo(path);

            if (pathInfo.Exists && (pathInfo.Attributes & FileAttributes.ReadOnly) != 0)
            {
                isReadOnly = true;
            }

            return isReadOnly;
        }

        /// <summary>
        /// Ensures that the given file path is not read-only.
        /// </summary>
        /// <param name="path">The path of the file/folder in the local file system.</param>
        /// <exception cref="ArgumentNullException">Path parameter is null.</exception>
        /// <exception cref="ArgumentException">Path parameter is empty.</exception>
        public static void MakeWritable(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("Path is empty", "path");
            }

            // Clears only the read-only flag and keeps every other attribute; a missing path
            // throws from File.GetAttributes.
            File.SetAttributes(path, File.GetAttributes(path) & ~System.IO.FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Computes a relative path from the first (from) path to the second (to) path.
        /// </summary>
        /// <param name="fromFolderPath">The folder based path from where to compute.</param>
        /// <param name="toFolderPath">The folder based path to where to compute.</param>
        /// <returns>The relative path from one folder based path to another.</returns>
        /// <exception cref="ArgumentNullException">fromFolderPath parameter is null.</exception>
        /// <exception cref="ArgumentNullException">toFolderPath parameter is null.</exception>
        /// <exception cref="ArgumentException">fromFolderPath parameter is empty.</exception>
        /// <exception cref="ArgumentException">toFolderPath parameter is empty.</exception>
        public static string FolderRelativeToFolder(string fromFolderPath, string toFolderPath)
        {
            if (fromFolderPath == null)
            {
                throw new ArgumentNullException("fromFolderPath");
            }

            if (fromFolderPath.Length == 0)
            {
                throw new ArgumentException("Path is empty", "fromFolderPath");
            }

            if (toFolderPath == null)
            {
                throw new ArgumentNullException("toFolderPath");
            }

            if (toFolderPath.Length == 0)
            {
                throw new ArgumentException("Path is empty", "toFolderPath");
            }

            // The native call assumes a buffer of at least MAX_PATH characters; 1024 leaves room
            // above that.
            StringBuilder buffer = new StringBuilder(1024);

            // The return value is ignored; when the paths share no common prefix, for example on
            // different drives, the buffer stays empty and an empty string is returned.
            NativeMethods.PathRelativePathTo(buffer, fromFolderPath, NativeMethods.DirectoryAttribute, toFolderPath, NativeMethods.DirectoryAttribute);

            return CleanRelativePath(buffer.ToString());
        }

        /// <summary>
        /// Computes a relative path from a folder to a file.
        /// </summary>
        /// <param name="fromFolderPath">The folder based path from where to compute.</param>
        /// <param name="toFilePath">The file based path to where to compute.</param>
        /// <returns>The relative path from one folder based path to a file.</returns>
        /// <exception cref="ArgumentNullException">fromFolderPath parameter is null.</exception>
        /// <exception cref="ArgumentException">fromFolderPath parameter is empty.</exception>
        /// <exception cref="ArgumentNullException">toFilePath parameter is null.</exception>
        public static string PathRelativeToFolder(string fromFolderPath, string toFilePath)
        {
            if (fromFolderPath == null)
            {
                throw new ArgumentNullException("fromFolderPath");
            }

            if (fromFolderPath.Length == 0)
            {
                throw new ArgumentException("Path is empty", "fromFolderPath");
            }

            if (toFilePath == null)
            {
                throw new ArgumentNullException("toFilePath");
            }

            // An empty target yields an empty result instead of throwing, unlike the
            // folder-to-folder method.
            if (toFilePath.Length == 0)
            {
                return String.Empty;
            }

            StringBuilder buffer = new StringBuilder(1024);

            NativeMethods.PathRelativePathTo(buffer, fromFolderPath, NativeMethods.DirectoryAttribute, toFilePath, 0);

            return CleanRelativePath(buffer.ToString());
        }

        /// <summary>
        /// Determines if a file name matches one of the given patterns.
        /// </summary>
        /// <param name="fileName">The file name without a path to match against the patterns.</param>
        /// <param name="patterns">An array of file name match patterns that may use '?' to match a single
        /// character and '*' to match from 0-? characters.</param>
        /// <returns>True if the file name matches one of the patterns; otherwise false.</returns>
        public static bool FileMatchesOneOf(string fileName, string[] patterns)
        {
            // A file name that matches one of the patterns returns true; a null entry inside
            // patterns throws when it is trimmed.
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if (patterns == null)
            {
                throw new ArgumentNullException("patterns");
            }

            fileName = fileName.Trim();

            foreach (string pattern in patterns)
            {
                string regexPattern = pattern.Trim();

                // The dot is escaped before '*' becomes ".*", otherwise the dot added by that
                // replacement would be escaped too; other regex characters in a pattern, such as
                // '+', keep their regex meaning.
                regexPattern = regexPattern.Replace(".", "\\.");
                regexPattern = regexPattern.Replace("*", ".*");
                regexPattern = regexPattern.Replace("?", ".");

                Match match = Regex.Match(fileName, regexPattern, RegexOptions.IgnoreCase);
                // The match must cover the whole name; "*.cs" finds "a.cs" inside "a.csx", but the
                // length check rejects it.
                bool isMatch = match.Success && (match.Value.Length == fileName.Length);

                if (isMatch)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the paths of all files present in a given folder path in alpha-sorted order.
        /// </summary>
        /// <param name="folderPath">The path to a folder to search for files.</param>
        /// <returns>All file paths in the folder in alph-sorted order.</returns>
        public static IEnumerable<string> GetAllFiles(string folderPath)
        {
            // Files of one folder come first, ordered by file name, then each subfolder in path
            // order, depth first; the ordering uses the current culture.
            foreach (string filePath in Directory.GetFiles(folderPath).OrderBy(path => Path.GetFileName(path)))
            {
                yield return filePath;
            }

            foreach (string subfolderPath in Directory.GetDirectories(folderPath).OrderBy(path => path))
            {
                foreach (string filePath in GetAllFiles(subfolderPath))
                {
                    yield return filePath;
                }
            }
        }

        /// <summary>
        /// Compares two paths to see if they represent the same path.
        /// </summary>
        /// <param name="file1">a path.</param>
        /// <param name="file2">a path.</param>
        /// <returns>true if the two paths represent the same path; otherwise, false.</returns>
        public static bool IsSamePath(string file1, string file2)
        {
            // Null and empty count as the same path, so two empty inputs are equal.
            if (file1 == null || file1.Length == 0)
            {
                return (file2 == null || file2.Length == 0);
            }

            try
            {
                Uri firstUri, secondUri;
                // Both must parse as absolute URIs; any relative path gives false, even when the
                // two strings are identical.
                if (!Uri.TryCreate(file1, UriKind.Absolute, out firstUri) || !Uri.TryCreate(file2, UriKind.Absolute, out secondUri))
                {
                    // Can't compare relative file paths.
                    return false;
                }

                // file:///c:/foo/bar.txt is not equal to file:///C:/Foo/BAR.txt
                if (firstUri != null && firstUri.IsFile && secondUri != null && secondUri.IsFile)
                {
                    return String.Compare(firstUri.LocalPath, secondUri.LocalPath, StringComparison.OrdinalIgnoreCase) == 0;
                }
                else
                {
                    // Non-file URIs, such as http addresses, compare by their original text with
                    // case.
                    return file1 == file2;
                }
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets whether a folder is equal to or a direct/in-direct child of another folder.
        /// </summary>
        /// <param name="parentFolder">The suspected parent folder.</param>
        /// <param name="childFolder">The sispected child folder.</param>
        /// <returns>True if the child folder is equal to or is a sub-folder of the parent folder; otherwise false.</returns>
        /// <example>
        /// IsFolderSubFolder("c:\temp", "c:\temp\foo") // returns true since the child folder path is under the parent folder path.
        /// IsFolderSubFolder("c:\temp", "c:\temp\foo\..") // returns true since the child folder path is under the parent folder path.
        /// IsFolderSubFolder("c:\temp", "c:\Program Files") // returns false since the child folder path is not under the parent folder path.
        /// IsFolderSubFolder("c:\temp", "c:\Program Files\..\temp") // returns true since the child folder path is under the parent folder path.
        /// IsFolderSubFolder("c:\temp", "c:\temp") // returns true since the child folder path is equal to the parent folder path.
        /// </example>
        public static bool IsFolderSubFolder(string parentFolder, string childFolder)
        {
            string relativePath = FolderRelativeToFolder(parentFolder, childFolder);
            // Equal folders give "." from the native call, which is non-empty and does not start
            // with "..", so they count as a subfolder; an empty result means no relative path
            // exists, for example across drives.
            return relativePath.Length > 0 && !relativePath.StartsWith("..");
        }

        /// <summary>
        /// Appends a trailing DirectorySeparatorChar if missing.
        /// </summary>
        /// <param name="path">The path to normalize.</param>
        /// <returns>The normalized path.</returns>
        public static string Normalize(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            else if (path.Length == 0)
            {
                return String.Empty;
            }

            // Only the primary separator is checked, so a path ending in '/' gets a '\' added
            // after it.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar)
            {
                path = path + Path.DirectorySeparatorChar;
            }

            return path;
        }

        /// <summary>
        /// Analyzes each folder name in a folder path and applies a callback method to each folder name for subsequent processing.
        /// If the path to analyze is not fully qualified, the root is assumed.
        /// </summary>
        /// <param name="folderPathRoot">The (optional) absolute path to the root of the folder path to analyze.</param>
        /// <param name="folderPath">The folder path to analyze. May be absolute or relative; if relative then it is assumed to be relative to the current working directory.</param>
        /// <param name="folderNameHandler">The callback method to receive the folder names one by one.</param>
        /// <exception cref="ArgumentNullException">folderPathRoot, folderPath, or folderNameHandler are null.</exception>
        public static void ProcessFolderPath(string folderPathRoot, string folderPath, Action<string> folderNameHandler)
        {
            // Wraps the action so it always returns true, and every segment is visited.
            ProcessFolderPath(folderPathRoot, folderPath, (string dir) =>
            {
                folderNameHandler(dir);
                return true;
            });
        }

        /// <summary>
        /// Analyzes each folder name in a folder path and applies a callback method to each folder name for subsequent processing.
        /// If the path to analyze is not fully qualified, the root is assumed.
        /// </summary>
        /// <param name="folderPathRoot">The (optional) absolute path to the root of the folder path to analyze.</param>
        /// <param name="folderPath">The folder path to analyze. May be absolute or relative; if relative then it is assumed to be relative to the current working directory.</param>
        /// <param name="folderNameHandler">The callback method to receive the folder names one by one. If the callack returns false, stop processing the folderPath.</param>
        /// <exception cref="ArgumentNullException">folderPathRoot, folderPath, or folderNameHandler are null.</exception>
        public static void ProcessFolderPath(string folderPathRoot, string folderPath, Func<string, bool> folderNameHandler)
        {
            if (folderPathRoot == null)
            {
                throw new ArgumentNullException("folderPathRoot");
            }

            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            if (folderNameHandler == null)
            {
                throw new ArgumentNullException("folderNameHandler");
            }

            // Both paths get a trailing separator so the prefix test below works on whole folder
            // names; "C:\a" becomes "C:\a\".
            folderPathRoot = Normalize(folderPathRoot);
            folderPath = Normalize(folderPath);

            // An empty root is taken from the path itself; for a relative path GetPathRoot gives
            // "", and the path is then split as it stands.
            if (String.IsNullOrEmpty(folderPathRoot))
            {
                folderPathRoot = Path.GetPathRoot(folderPath);
            }

            // When the root matches, it is cut off so only the folders below it are passed on; for
            // root "C:\src\" and "C:\src\a\b" the handler gets "a", then "b".
            if (folderPath.StartsWith(folderPathRoot, StringComparison.OrdinalIgnoreCase))
            {
                folderPath = folderPath.Substring(folderPathRoot.Length).Trim(Path.DirectorySeparatorChar);
            }

            // Empty entries are dropped, so doubled separators produce no empty folder names.
            string[] folderSegments = folderPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < folderSegments.Length; ++i)
            {
                if (!folderNameHandler(folderSegments[i]))
                {
                    break;
                }
            }
        }

        private static string CleanRelativePath(string path)
        {
            // The native call prefixes ".\" when the target is below the start folder; it is
            // removed so "foo" comes back rather than ".\foo".
            if (path.StartsWith(@".\"))
            {
                return path.Substring(2);
            }

            return path;
        }

        /// <summary>
        /// This is used to support WiXProj isolated first-time restore, where 
        /// everything found must be within the current project.
        /// Replace a value in the current path with the given MSBuild property
        /// </summary>
        /// <param name="sourcePath">The path to replace.</param>
        /// <param name="propertyName">The MSBuild name of the property; i.e. $(ArtifactsPath).</param>
        /// <param name="propertyValue">The MSBuild value of the property.</param>
        /// <returns>A string representation of the path value.</returns>
        public static string ReplacePathWithBuildProperty(string sourcePath, string propertyName, string propertyValue)
        {
            if (String.IsNullOrEmpty(sourcePath))
            {
                return String.Empty;
            }

            // The value is only substituted when it names an existing file or folder; otherwise
            // the path is returned unchanged.
            if (Directory.Exists(propertyValue) || File.Exists(propertyValue))
            {
                FileInfo sourceFile = new FileInfo(sourcePath);
                FileInfo compareFile = new FileInfo(propertyValue);
                // This is a plain text prefix test, so "C:\src2\x" also matches a value of
                // "C:\src".
                if (sourceFile.FullName.StartsWith(compareFile.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    // For value "C:\src" and path "C:\src\a\b.txt" the remainder is "a\b.txt",
                    // giving "$(Name)\a\b.txt".
                    string substitutedPath = sourceFile.FullName.Substring(compareFile.FullName.Length).TrimStart(Path.DirectorySeparatorChar);
                    return Path.Combine(propertyName, substitutedPath);
                }
            }

            return sourcePath;
        }

        /// <summary>
        /// This is used to support WiXProj isolated first-time restore, where 
        /// everything found must be within the current project.
        /// Replace a MSBuild property value in the current path with the resolved path.
        /// </summary>
        /// <param name="sourcePath">The path to replace.</param>
        /// <param name="propertyName">The MSBuild name of the property; i.e. $(ArtifactsPath).</param>
        /// <param name="propertyValue">The MSBuild value of the property.</param>
        /// <returns>A string representation of the path value.</returns>
        public static string ReplaceBuildPropertyWithPath(string sourcePath, string propertyName, string propertyValue)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                return String.Empty;
            }

            string newValue = sourcePath;

            // The inverse of ReplacePathWithBuildProperty: "$(Name)\a\b.txt" with value "C:\src"
            // becomes "C:\src\a\b.txt".
            if (sourcePath.StartsWith(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                newValue = sourcePath.Substring(propertyName.Length).TrimStart(Path.DirectorySeparatorChar);
                newValue = Path.Combine(propertyValue, newValue);
            }

            return newValue;
        }

        /// <summary>
        /// Native methods and constants from shlwapi.dll.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Passed as the attribute flag to mark a path as a folder; zero marks it as a file.
            /// </summary>
            internal const uint DirectoryAttribute = 0x00000010; // directory

            [DllImport("shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern bool PathRelativePathTo(StringBuilder pszPath, string from, uint fromAttr, string to, uint toAttr);
        }
    }
}
