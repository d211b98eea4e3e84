/*
 * File system helpers: a recursive folder copy, on-demand creation of a folder or of a file's
 * parent folder, an emptiness test, and a single-file copy. Copy relies on EnsureExists to create
 * each child folder before recursing, and CopyFile relies on EnsureContainingFolderExists the same
 * way.
 */
using System.IO;

namespace EvneVex.Utility
{
    public static class FolderUtilities
    {
        public static void Copy(string sourceFolder, string targetFolder)
        {
            if (sourceFolder == null) throw new System.ArgumentNullException("sourceFolder");
            if (targetFolder == null) throw new System.ArgumentNullException("targetFolder");

            // Each file is read fully into memory and written out, overwriting any same-named
            // target. The top-level target folder must already exist.
            foreach (string file in Directory.GetFiles(sourceFolder))
            {
                File.WriteAllBytes(Path.Combine(targetFolder, Path.GetFileName(file)), File.ReadAllBytes(file));
            }

            // Now recursively copy all the sub-folders.
            foreach (string sourceChildFolder in Directory.GetDirectories(sourceFolder))
            {
                string targetChildFolder = Path.Combine(targetFolder, Path.GetFileName(sourceChildFolder));
                // The child folder is created first because the recursive call writes files into
                // it without creating it.
                EnsureExists(targetChildFolder);
                Copy(sourceChildFolder, targetChildFolder);
            }
        }

        public static void EnsureContainingFolderExists(string filePath)
        {
            if (filePath == null) throw new System.ArgumentNullException("filePath");

            // A path with no folder part gives null or an empty string here, which makes the call
            // throw.
            EnsureExists(Path.GetDirectoryName(filePath));
        }

        public static void EnsureExists(string folderPath)
        {
            if (folderPath == null) throw new System.ArgumentNullException("folderPath");

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }
        
        /// <summary>
        /// Returns true if folderPath is empty.
        /// </summary>
        public static bool IsEmpty(string folderPath)
        {
            // Both files and subfolders count, so a folder holding only empty subfolders is not
            // empty. A missing folder throws.
            return (0 == Directory.GetFiles(folderPath).Length && 0 == Directory.GetDirectories(folderPath).Length);
        }

        public static void CopyFile(string sourceFilePath, string targetFilePath, bool overwrite)
        {
            // Create target folder if it doesn't exist so copy doesn't fail.
            FolderUtilities.EnsureContainingFolderExists(targetFilePath);

            // Ensure we can write into the file we are about to copy.
            FileInfo fileInfo = new FileInfo(sourceFilePath);
            // Setting Normal on the new copy clears attributes such as read-only carried over from
            // the source, so the target can later be written or overwritten.
            fileInfo.CopyTo(targetFilePath, overwrite).Attributes = FileAttributes.Normal;
        }
    }
}
