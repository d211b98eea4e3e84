/*
 * Path helpers and MD5-based content checks over the file system. ResolvePath expands environment
 * variables and anchors relative paths to a base directory. MakeRelativePath strips a shared
 * directory prefix. The two hash methods read whole files into MD5, either to fingerprint a
 * directory tree or to compare two files.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Renravel.Common.Utility
{
    public static class FileSystemUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResolvePath(this string path)
        {
            // The extension form uses the process's current directory as the base, so the result
            // changes if the working directory changes.
            return ResolvePath(path, Environment.CurrentDirectory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResolvePath(string relativePath, string basePath)
        {
            // Expansion comes first, so a value such as %TEMP%\logs becomes rooted and skips the
            // base directory. A relative input like data\x.txt with base C:\app yields
            // C:\app\data\x.txt, and GetFullPath also collapses any .. segments.
            var result = Environment.ExpandEnvironmentVariables(relativePath);
            if (Path.IsPathRooted(result))
            {
                return Path.GetFullPath(result);
            }

            return Path.GetFullPath(Path.Combine(basePath, result));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateChecksumForFiles(string path, params string[] fileExtensions)
        {
            var fileNames =
                Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                    .Where(pathName => fileExtensions.Contains(Path.GetExtension(pathName).TrimStart('.'), StringComparer.CurrentCultureIgnoreCase))
                    .OrderBy(pathName => pathName)
                    .ToList();

            if (fileNames.Count == 0)
            {
                return string.Empty;
            }

            using var md5 = MD5.Create();
            for (var i = 0; i < fileNames.Count; i++)
            {
                var buffer = File.ReadAllBytes(fileNames[i]);
                // All files feed one MD5 stream as if concatenated, and only the last one
                // finalizes it; md5.Hash is valid only after TransformFinalBlock.
                if (i < fileNames.Count - 1)
                {
                    md5.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
                }
                else
                {
                    md5.TransformFinalBlock(buffer, 0, buffer.Length);
                }
            }

            return BitConverter.ToString(md5.Hash).RemoveAll("-");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            fromPath = fromPath.Replace('/', Path.DirectorySeparatorChar);
            toPath = toPath.Replace('/', Path.DirectorySeparatorChar);
            var relativePath = toPath;
            if (!fromPath.EndsWith($"{Path.DirectorySeparatorChar}"))
            {
                fromPath += Path.DirectorySeparatorChar;
            }

            // Only a target under fromPath becomes relative: C:\a and C:\a\b\c.txt give b\c.txt.
            // Any other target comes back unchanged apart from separators. Both paths must be
            // absolute for the Uri constructors.
            if (toPath.StartsWith(fromPath))
            {
                var fromUri = new Uri(fromPath);
                var toUri = new Uri(toPath);
                relativePath = Uri.UnescapeDataString(Convert.ToString(fromUri.MakeRelativeUri(toUri)));
            }

            return relativePath.Replace('/', Path.DirectorySeparatorChar);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AreFilesEqual(string filePath1, string filePath2)
        {
            using var file1 = File.OpenRead(filePath1);
            var firstFileHash = MD5.Create().ComputeHash(file1);
            using var file2 = File.OpenRead(filePath2);
            var secondFileHash = MD5.Create().ComputeHash(file2);
            return secondFileHash.SequenceEqual(firstFileHash);
        }
    }
}
