/*
 * Copies a directory's files into a target directory, creating the target when missing, then, if
 * asked, repeats the same copy for each subdirectory by recursion so the whole tree is mirrored
 * under the target.
 */
using System;
using VelroLor.Framework.Application;

namespace VelroLor.Framework.IO
{
    using IO = System.IO;

    /// <summary>
    /// Helper static class related to directories.
    /// </summary>
    public static class DirectoryHelper
    {
        public static void DirectoryCopy(string sourcePath, string destinationPath, 
            bool overwrite, bool includeSubdirectories)
        {
            Guard.DirectoryExists(sourcePath, "sourcePath");
            if (!IO.Directory.Exists(destinationPath))
            {
                // CreateDirectory also creates any missing parent directories.
                IO.Directory.CreateDirectory(destinationPath);
            }

            foreach (string file in IO.Directory.GetFiles(sourcePath))
            {
                string sourceFilePath = file;
                string sourceFileName = IO.Path.GetFileName(sourceFilePath);
                if (sourceFileName == null)
                {
                    throw new ApplicationException($"File name is not found in path '{sourceFilePath}'.");
                }

                string destinationFilePath = IO.Path.Combine(destinationPath, sourceFileName);
                // With overwrite false, File.Copy throws IOException when the target file already
                // exists, which stops the copy partway with earlier files already written.
                IO.File.Copy(sourceFilePath, destinationFilePath, overwrite);
            }

            if (!includeSubdirectories)
            {
                return;
            }

            foreach (string subFolder in IO.Directory.GetDirectories(sourcePath))
            {
                string sourceFolderPath = subFolder;
                string sourceFolderName = IO.Path.GetFileName(sourceFolderPath);
                if (sourceFolderName == null)
                {
                    throw new ApplicationException($"Subdirectory name is not found in path '{sourceFolderPath}'.");
                }

                string destinationFolderPath = IO.Path.Combine(destinationPath, sourceFolderName);
                // The recursive call passes true, so every nested level is copied, not just the
                // first; at each level the files are copied before its subdirectories.
                DirectoryCopy(sourceFolderPath, destinationFolderPath, overwrite, true);
            }
        }
    }
}
