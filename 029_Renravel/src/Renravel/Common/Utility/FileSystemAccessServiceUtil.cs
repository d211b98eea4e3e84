namespace Renravel.Common.Utility
{
    using Exception = System.Exception;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Utility class that provides all native file system access operations.
    /// </summary>
    public class FileSystemAccessServiceUtil
    {
        /// <summary>
        /// Determines whether the specified directory path exists on the local machine.
        /// </summary>
        /// <param name="path">
        /// The specified file directory that needs to be validated.
        /// </param>
        /// <returns>
        /// True if the directory exists, otherwise False.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DirectoryExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether directory [{0}] exists", path);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified file is in read-only mode.
        /// </summary>
        /// <param name="path">
        /// The specified file.
        /// </param>
        /// <returns>
        /// True if the file is in read-only mode; otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The path is null.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The file name is empty, contains only white spaces, or contains invalid characters.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum length. For example, for
        /// <para>
        /// on Windows-based platforms, paths must be less than 248 characters, and file names must be less than
        /// </para>
        /// <para>
        /// 260 characters.
        ///
        /// </para>
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// path refers to a non-file device, such as
        /// <para>
        /// "con:", "com1:", "lpt1:", etc. in an NTFS environment.
        ///
        /// </para>
        /// </exception>
        /// <exception cref="IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// The specified path is invalid, such as being on an unmapped drive.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// The file cannot be found.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsReadOnly(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    // A missing file reports false instead of throwing.
                    return false;
                }

                var fileInfo = new FileInfo(path);
                return fileInfo.IsReadOnly;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether file [{0}] is read only", path);
                throw;
            }
        }

        /// <summary>
        /// Moves an existing file to a new file/directory. Optional flag will overwrite existing file if same file already exists.
        /// </summary>
        /// <exception cref="ArgumentException" try="path0" />
        /// <exception cref="ArgumentNullException" try="path0" />
        /// <exception cref="ArgumentNullException" try="path1" />
        /// <exception cref="ArgumentException" try="path1" />
        /// <exception cref="UnauthorizedAccessException" try="path0" />
        /// <exception cref="UnauthorizedAccessException" try="path1" />
        /// <exception cref="DirectoryNotFoundException">
        /// path0 was not found.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// path1 is invalid (for example, it is on an unmapped drive).
        /// </exception>
        /// <exception cref="IOException">
        /// An I/O error has occurred.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MoveFile(string sourcePath, string destinationPath, bool overwriteExistingFile = false)
        {
            try
            {
                // Check if the Source file exists
                Guard.State(!FileExists(sourcePath), "The source path cannot be found.");

                // To move a file or folder to a new location:
                CreateDirectory(Path.GetDirectoryName(destinationPath));

                // The read-only flag is cleared before deleting, because File.Move cannot replace
                // a file and File.Delete fails on read-only files.
                if (overwriteExistingFile && FileExists(destinationPath))
                {
                    RemoveReadOnlyFlag(destinationPath);
                    DeleteFile(destinationPath);
                }

                // Without overwriteExistingFile, an existing destination makes File.Move throw
                // IOException.
                File.Move(sourcePath, destinationPath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "moving file from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// Writes the specified contents to the designated file path.
        /// </summary>
        /// <param name="pathName">
        /// The specified file path to write content to.
        /// </param>
        /// <param name="contents">
        /// The contents that needs to be written.
        /// </param>
        /// <exception cref="ArgumentException" try="path" />
        /// <exception cref="ArgumentNullException" try="path" />
        /// <exception cref="ArgumentNullException" try="contents" />
        /// <exception cref="IOException">
        /// An I/O error has occurred.
        /// </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">
        /// The specified path is invalid (for example, it is on an unmapped drive).
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(string pathName, Stream contents)
        {
            try
            {
                using (FileStream fileStream = File.Create(pathName))
                {
                    // This copies from the stream's current position, not from its start. The
                    // caller keeps ownership of contents, and File.Create truncates any existing
                    // file.
                    contents.CopyTo(fileStream);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing stream to file [{0}]", pathName);
                throw;
            }
        }

        /// <summary>
        /// Creates all the directories in the specified string provided they don't exist.
        /// </summary>
        /// <param name="path">
        /// The specified string.
        /// </param>
        /// <exception cref="DirectoryNotFoundException">
        /// The specified path is invalid (for example, it is on an unmapped drive).
        /// </exception>
        /// <exception cref="IOException">
        /// The directory specified by path is a file or the network name is not known.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// path is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// path is an empty string (""), contains only white spaces, contains one or more invalid characters.
        /// <para>
        /// -or-
        ///
        /// </para>
        /// <para>
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
        ///
        /// </para>
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// path refers to a non-file device.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum length. For example, for
        /// <para>
        /// on Windows-based platforms, paths must be less than 248 characters, and file names must be less than
        /// </para>
        /// <para>
        /// 260 characters.
        ///
        /// </para>
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating directory [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Copies the content of the source files and directories into the destination folder. If a source item already exists in the destination folder, it is replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFiles(string sourcePath, string destinationPath)
        {
            try
            {
                CopyFiles(sourcePath, destinationPath, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// Copies the content of the source files and directories into the destination folder. If a source item already exists in the destination folder, it is replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable)
        {
            try
            {
                CopyFiles(sourcePath, destinationPath, makeWriteable, null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// Copies the content of the source files and directories into the destination folder. If a source item already exists in the destination folder, it is replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable, Func<string, bool> inclusionFilter)
        {
            try
            {
                // Check if the Source file exists
                Guard.State(!DirectoryExists(sourcePath), "The source path cannot be found.");
                // Guard.State throws when its condition is true, so each check is negated. The
                // IsDirectory test repeats the existence check just above it.
                Guard.State(!IsDirectory(sourcePath), "The source path must be a directory.");

                if (!DirectoryExists(destinationPath))
                {
                    CreateDirectory(destinationPath);
                }
                else
                {
                    Guard.State(!IsDirectory(destinationPath), "The destination path must be a directory.");
                }

                // The filter receives absolute source paths. This differs from SynchronizeFolders,
                // whose filter receives relative paths.
                IEnumerable<string> allFilePaths = inclusionFilter == null
                    ? Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                    : Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories).Where(inclusionFilter);

                foreach (var currentFilePath in allFilePaths)
                {
                    // The relative path keeps the source folder structure in the destination.
                    // Example: src\a\b.txt becomes dest\a\b.txt.
                    string destinationRelativePath = FileSystemUtil.MakeRelativePath(sourcePath, currentFilePath);
                    string destinationAbsolutePath = Path.Combine(destinationPath, destinationRelativePath);
                    string destinationFileFolder = Path.GetDirectoryName(destinationAbsolutePath);
                    if (!DirectoryExists(destinationFileFolder))
                    {
                        CreateDirectory(destinationFileFolder);
                    }

                    // Overwrite is true. A read-only destination file makes this throw, because
                    // makeWriteable only clears the flag on the copy after it is written.
                    File.Copy(currentFilePath, destinationAbsolutePath, true);

                    if (makeWriteable)
                    {
                        RemoveReadOnlyFlag(destinationAbsolutePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// Gets the date and time, in coordinated universal time (UTC), that the specified file or directory was last written to.
        /// </summary>
        /// <returns>
        /// The UTC <see cref="T:System.DateTime"/> value that the file was last written.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The path parameter is a 0-length string, contains only white space, or contains one or more invalid characters as defined by <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.
        /// </para>
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// The path parameter is null.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
        /// </exception>
        /// <exception cref="T:System.IO.PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum
        /// length. For example, for on Windows-based platforms, paths must be less than 248 characters, and file names must
        /// be less than 260 characters.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// path contains the name of a system device (com1, com2, and so on).
        /// </exception>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// The caller does not have the required permission.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetLastUpdate(string path)
        {
            try
            {
                // This returns UTC time. For a path that does not exist, it returns a
                // fixed default time instead of throwing.
                return File.GetLastWriteTimeUtc(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting last update time for file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified path is a directory or not
        /// </summary>
        /// <param name="path">
        /// The windows file path that needs to be validated.
        /// </param>
        /// <returns>
        /// True if the underlying path is a directory, otherwise false.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsDirectory(string path)
        {
            try
            {
                // DirectoryExists already returns false for files, so the attribute test here only
                // repeats that check.
                return DirectoryExists(path) && (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] is a directory", path);
                throw;
            }
        }

        /// <summary>
        /// Performs a thorough check to determine whether the specified directory is empty.
        /// </summary>
        /// <param name="path">
        /// The specified directory.
        /// </param>
        /// <returns>
        /// True if the directory contains files/directories, otherwise false.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsDirectoryNotEmpty(string path)
        {
            try
            {
                // This returns false, not an exception, when the directory is missing.
                return DirectoryExists(path) && Directory.EnumerateFileSystemEntries(path).Any();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether directory [{0}] is not empty", path);
                throw;
            }
        }

        /// <summary>
        /// Opens the specified text file, reads all the lines of code within the file and closes the file.
        /// </summary>
        /// <param name="path">
        /// The file to open for reading.
        /// </param>
        /// <returns>
        /// All of the content of the file.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// path is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// path is null.
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path contains the name of a file that does not exist.
        /// </para>
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
        /// </para>
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see cref="F:System.IO.Path.InvalidPathChars"/> .
        /// </para>
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// path is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.
        /// </para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
        /// </exception>
        /// <exception cref="T:System.IO.PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum
        /// length. The specified path, file name, or both are too long.
        /// </exception>
        /// <exception cref="T:System.IO.DirectoryNotFoundException">
        /// The specified path is invalid, such as being on an unmapped drive.
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// path specified a file that is read-only.
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// This operation is not supported on the current platform.
        /// </para>
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// path specified a directory.
        /// </para>
        /// <para>
        /// -or-
        /// </para>
        /// <para>
        /// The caller does not have the required permission.
        /// </para>
        /// </exception>
        /// <exception cref="T:System.IO.FileNotFoundException">
        /// The file is not found.
        /// </exception>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadAllText(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "reading contents of file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Reads the file and converts it to a Base64 string.
        /// </summary>
        /// <param name="path">
        /// The file that contains the values.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadAllToBase64String(string path)
        {
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(path));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "reading contents into Base64 string for file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified file exists and is present in the local file system.
        /// </summary>
        /// <param name="path">
        /// The specified file that needs to be validated.
        /// </param>
        /// <returns>
        /// True if file exists, otherwise false.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FileExists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether file [{0}] exists", path);
                throw;
            }
        }

        /// <summary>
        /// Finds the most recently written sub-directory.
        /// </summary>
        /// <param name="path">
        /// The parent directory.
        /// </param>
        /// <returns>
        /// The full path of the latest directory or null if no directories exist.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FindLatestSubDirectory(string path)
        {
            try
            {
                // Directories are ordered by UTC last-write time. When timestamps tie,
                // FirstOrDefault takes whichever entry comes first in the stable order.
                var latestDir = new DirectoryInfo(path).GetDirectories().OrderByDescending(d => d.LastWriteTimeUtc).FirstOrDefault();
                return latestDir == null ? null : latestDir.FullName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding the latest sub-directory under [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Opens a file for read operation.
        /// </summary>
        /// <param name="path">
        /// The designated path to read content from.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/> object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream OpenRead(string path)
        {
            try
            {
                // The caller owns the returned stream and has to dispose it.
                return File.OpenRead(path);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "opening file [{0}] for reading", path);
                throw;
            }
        }

        /// <summary>
        /// Opens a file for write operation.
        /// </summary>
        /// <param name="path">
        /// The designated path to write content to.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/> object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream OpenWrite(string path)
        {
            try
            {
                // FileMode.Create truncates an existing file. The caller owns the returned stream
                // and has to dispose it.
                return File.Open(path, FileMode.Create);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "opening file [{0}] for writing", path);
                throw;
            }
        }

        /// <summary>
        /// Make sure the filepath exists. If necessary, creates the directory and any subdirectories,
        /// then creates the file as necessary.
        /// </summary>
        /// <param name="filePath">
        /// Path to the file.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureFileExists(string filePath)
        {
            try
            {
                if (!FileExists(filePath))
                {
                    // This is skipped when the file already exists, so existing content is never
                    // touched.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    // Dispose is called straight away so that the new empty file is not left
                    // locked by an open handle.
                    File.Create(filePath).Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "ensuring that file [{0}] exists", filePath);
                throw;
            }
        }

        /// <summary>
        /// Write text to file.
        /// </summary>
        /// <param name="path">
        /// File path.
        /// </param>
        /// <param name="contents">
        /// Contents to write.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteFile(string path, string contents)
        {
            try
            {
                WriteFile(path, contents, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing the specified contents to file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Merge the contents of a directory into a single file.
        /// </summary>
        /// <param name="sourceDirectory">
        /// The source directory.
        /// </param>
        /// <param name="outputFile">
        /// The file that the source directories should be merged to.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeDirectoryContent(string sourceDirectory, string outputFile)
        {
            try
            {
                Guard.State(!DirectoryExists(sourceDirectory), "The source path cannot be found.");
                Guard.State(!IsDirectory(sourceDirectory), "The source path must be a directory.");
                MergeDirectoryContent(new[] { sourceDirectory }, outputFile);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "merging files from directory [{0}] into file [{1}]", sourceDirectory, outputFile);
                throw;
            }
        }

        /// <summary>
        /// Merge the contents of multiple directories into a single file.
        /// </summary>
        /// <param name="sourceDirectories">
        /// The directories to merge.
        /// </param>
        /// <param name="outputFile">
        /// The file that the source directories should be merged to.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeDirectoryContent(IEnumerable<string> sourceDirectories, string outputFile)
        {
            try
            {
                Guard.State(sourceDirectories.IsNullOrEmpty(), "Directories are required for merge");
                Guard.EmptyArgument(outputFile, "outputFile");

                // FileMode.Create truncates any existing output before the merge. The file is
                // opened even when no source directory exists, so it can end up empty.
                using (Stream outputFileStream = File.Open(outputFile, FileMode.Create))
                {
                    foreach (var path in sourceDirectories)
                    {
                        // Missing source directories are skipped silently.
                        if (DirectoryExists(path))
                        {
                            // Files are concatenated byte for byte with no separators, in the
                            // order the file system enumerates them.
                            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                            {
                                // The output file is skipped so that it is not copied into itself
                                // when it lies inside a source directory. The comparison is an
                                // exact string match, so a different spelling of the same path is
                                // not caught.
                                if (file != outputFile)
                                {
                                    using (Stream inputFileStream = File.OpenRead(file))
                                    {
                                        inputFileStream.CopyTo(outputFileStream);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "merging files into file [{0}]", outputFile);
                throw;
            }
        }

        /// <summary>
        /// Merge the text files specified into a single output file.
        /// </summary>
        /// <param name="files">
        /// The text files to merge.
        /// </param>
        /// <param name="outputFile">
        /// The file that the text files should be merged to.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeTextFiles(IEnumerable<string> files, string outputFile)
        {
            try
            {
                Guard.State(files.IsNullOrEmpty(), "Files are required for merge");
                Guard.EmptyArgument(outputFile, "outputFile");

                using (StreamWriter outputStream = File.CreateText(outputFile))
                {
                    // One 4096-char buffer is reused for all files. Only the currentBlockSize
                    // chars read are written, so leftovers from an earlier block never reach the
                    // output.
                    var currentBlock = new char[4096];

                    foreach (var file in files)
                    {
                        // Missing files and the output file itself are skipped. Text is re-encoded
                        // as UTF-8 by CreateText, whatever encoding the input had.
                        if (file != outputFile && FileExists(file))
                        {
                            using (StreamReader currentFileStream = File.OpenText(file))
                            {
                                while (!currentFileStream.EndOfStream)
                                {
                                    int currentBlockSize = currentFileStream.ReadBlock(currentBlock, 0, 4096);
                                    outputStream.Write(currentBlock, 0, currentBlockSize);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "merging files into file [{0}]", outputFile);
                throw;
            }
        }

        /// <summary>
        /// Removes all the specified files in the specified directory.
        /// </summary>
        /// <param name="sourceDirectory">
        /// The directory where the files are to be removed.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveFiles(string sourceDirectory)
        {
            try
            {
                RemoveFiles(sourceDirectory, null, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all files from directory [{0}]", sourceDirectory);
                throw;
            }
        }

        /// <summary>
        /// Removes specified files in the specified directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveFiles(string sourceDirectory, string[] fileExtensions, bool recursive, bool throwOnIOException = true)
        {
            try
            {
                // Check if the Source file exists
                Guard.State(!DirectoryExists(sourceDirectory), "The source path cannot be found.");
                Guard.State(!IsDirectory(sourceDirectory), "The source path must be a directory.");

                var exceptionFileMap = new Dictionary<string, Exception>();
                var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // The "*.*" pattern also matches files without an extension, as the Windows
                // wildcard rules handle it.
                var allFiles = Directory.EnumerateFiles(sourceDirectory, "*.*", searchOption);
                IEnumerable<string> filesToDelete = allFiles;

                if (fileExtensions.IsNotEmpty())
                {
                    // Path.GetExtension includes the dot and the match is case-sensitive, so
                    // fileExtensions entries must look like ".log" and match the case exactly.
                    filesToDelete = allFiles.Where(inputFile => fileExtensions.Contains(Path.GetExtension(inputFile)));
                }

                // Deleting goes on after a failure, so every deletable file is removed before the
                // collected errors are reported.
                foreach (var file in filesToDelete)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException ioe)
                    {
                        exceptionFileMap.Add(file, ioe);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        exceptionFileMap.Add(file, uae);
                    }
                }

                // With throwOnIOException false, locked or denied files are left in place
                // silently.
                if (throwOnIOException && exceptionFileMap.Count > 0)
                {
                    var builder = new StringBuilder();
                    foreach (var exFile in exceptionFileMap)
                    {
                        builder.AppendLine("Could not delete " + exFile.Key + ": " + exFile.Value.Message);
                    }
                    throw new InvalidOperationException(Convert.ToString(builder));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all files from directory [{0}]", sourceDirectory);
                throw;
            }
        }

        /// <summary>
        /// Removes the specified file.
        /// </summary>
        /// <param name="path">
        /// The specified file.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveFile(string path)
        {
            try
            {
                // Unlike DeleteFile, a missing file here is an error, and a read-only file is not
                // made writable.
                Guard.State(!FileExists(path), "The file path cannot be found.");

                try
                {
                    File.Delete(path);
                }
                catch (IOException ex)
                {
                    // The file path is added to the message, and the original exception is kept as
                    // InnerException.
                    throw new IOException($"Unable to remove file: {path}", ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new UnauthorizedAccessException($"Unable to access file: {path}", ex);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Removes all the specified sub-directories in the specified directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDirectories(string sourceDirectory)
        {
            try
            {
                // Check if the Source file exists
                Guard.State(!DirectoryExists(sourceDirectory), "The source path cannot be found.");
                Guard.State(!IsDirectory(sourceDirectory), "The source path must be a directory.");

                var exceptionDirMap = new Dictionary<string, Exception>();

                foreach (var dir in Directory.EnumerateDirectories(sourceDirectory, "*", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        // The recursive delete removes each subfolder with all its contents. Files
                        // sitting directly in sourceDirectory stay.
                        Directory.Delete(dir, true);
                    }
                    catch (IOException ioe)
                    {
                        exceptionDirMap.Add(dir, ioe);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        exceptionDirMap.Add(dir, uae);
                    }
                }

                // This always throws when any subfolder failed to delete, because there is no
                // option to suppress it as in RemoveFiles.
                if (exceptionDirMap.Count > 0)
                {
                    var builder = new StringBuilder();
                    foreach (var exFile in exceptionDirMap)
                    {
                        builder.AppendLine("Could not delete " + exFile.Key + ": " + exFile.Value.Message);
                    }
                    throw new InvalidOperationException(Convert.ToString(builder));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing subdirectories from directory [{0}]", sourceDirectory);
                throw;
            }
        }

        /// <summary>
        /// Deletes all empty directories on that FileSystemEntry's SubTree.
        /// </summary>
        /// <param name="directoryPath">Any existing directory path.</param>
        /// <param name="throwOnIOException">True if exceptions should be throw when directories cannot be delete.</param>
        /// <exception cref="ArgumentNullException">ArgumentNullException</exception>
        /// <exception cref="DirectoryNotFoundException">DirectoryNotFoundException</exception>
        /// <exception cref="ArgumentException">ArgumentException</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveEmptyDirectories(string directoryPath, bool throwOnIOException = false)
        {
            try
            {
                if (DirectoryExists(directoryPath))
                {
                    var exceptionDirMap = new Dictionary<string, Exception>();

                    DeleteEmptyDirectories(new DirectoryInfo(directoryPath), exceptionDirMap);

                    if (throwOnIOException && exceptionDirMap.Count > 0)
                    {
                        var builder = new StringBuilder();
                        foreach (var exFile in exceptionDirMap)
                        {
                            builder.AppendLine("Could not delete " + exFile.Key + ": " + exFile.Value.Message);
                        }
                        throw new InvalidOperationException(Convert.ToString(builder));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing subdirectories from directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// Enumerates all the File System Entries of the specified directory that match the specified file extensions.
        /// </summary>
        /// <param name="directory">
        /// The specified directory.
        /// </param>
        /// <param name="fileExtensions">
        /// The file extensions that must be matched in order to be enumerated.
        /// </param>
        /// <returns>
        /// A list of file system entries from the specified directory.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Argument is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Argument contains one or more invalid characters as defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// The path specified in either argument is invalid.
        /// </exception>
        /// <exception cref="IOException">
        /// path is a file name or a network error occurs.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// path exceeds the system-defined maximum length. For example, on Windows-based platforms, paths must be less than
        /// 248 characters, and file names must be less than 260 characters.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<string> EnumerateFileSystemEntriesByExtension(string directory, string[] fileExtensions, bool returnDirectoryEntries = true, bool recurse = false)
        {
            try
            {
                List<string> fileSystemEntries = new List<string>();

                if (returnDirectoryEntries)
                {
                    // Subdirectories are always listed from the top level only, even when recurse
                    // is true.
                    fileSystemEntries.AddRange(Directory.GetDirectories(directory));
                }

                // Extensions are passed without a leading dot, because the search pattern is built
                // as "*." + extension. Distinct removes repeated extensions so the same files are
                // not added twice.
                foreach (var extension in fileExtensions.Distinct())
                {
                    fileSystemEntries.AddRange(Directory.EnumerateFileSystemEntries(directory, "*." + extension, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                }

                return fileSystemEntries;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting all files with the specified extensions from directory [{0}]", directory);
                throw;
            }
        }

        /// <summary>
        /// Write text to file.
        /// </summary>
        /// <param name="path">
        /// File path.
        /// </param>
        /// <param name="contents">
        /// Contents to write.
        /// </param>
        /// <param name="createMissingDirectory">
        /// True if directories on the path should be created, false otherwise.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteFile(string path, string contents, bool createMissingDirectory)
        {
            try
            {
                if (createMissingDirectory)
                {
                    CreateDirectory(Path.GetDirectoryName(path));
                }

                // File.WriteAllText writes UTF-8 without a BOM and replaces any existing content.
                File.WriteAllText(path, contents);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing to file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Write file bytes from a Base64 string.
        /// </summary>
        /// <param name="path">
        /// The file to write.
        /// </param>
        /// <param name="base64Contents">
        /// The Base64 string that holds the bytes to be written to the file.
        /// </param>
        /// <param name="createMissingDirectory">
        /// True if directories on the path should be created, false otherwise.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteFileBytesFromBase64String(string path, string base64Contents, bool createMissingDirectory)
        {
            try
            {
                if (createMissingDirectory)
                {
                    CreateDirectory(Path.GetDirectoryName(path));
                }

                // Invalid Base64 throws FormatException before the file is opened, so an existing
                // file is left unchanged.
                var bytes = Convert.FromBase64String(base64Contents);
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing to file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Removes the specified directory.
        /// </summary>
        /// <param name="directoryPath">
        /// The directory to remove.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDirectory(string directoryPath)
        {
            try
            {
                Guard.State(!DirectoryExists(directoryPath), "The directory path cannot be found.");
                Guard.State(!IsDirectory(directoryPath), "The directory path must be a directory.");
                // The recursive delete removes all contents. It throws on read-only files, because
                // no flags are cleared first.
                Directory.Delete(directoryPath, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// Enumerates all the File System Entries of the specified directory that match the specified search pattern.
        /// </summary>
        /// <param name="directory">
        /// The specified directory.
        /// </param>
        /// <param name="searchPattern">
        /// The search pattern.
        /// </param>
        /// <returns>
        /// A list of file system entries from the specified directory.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Argument is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Argument contains one or more invalid characters as defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// The path specified in either argument is invalid.
        /// </exception>
        /// <exception cref="IOException">
        /// path is a file name or a network error occurs.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// path exceeds the system-defined maximum length. For example, on Windows-based platforms, paths must be less than
        /// 248 characters, and file names must be less than 260 characters.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern)
        {
            try
            {
                return EnumerateFileSystemEntries(directory, searchPattern, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting files matching pattern [{0}] from directory [{1}]", searchPattern, directory);
                throw;
            }
        }

        /// <summary>
        /// Enumerates all the File System Entries of the specified directory that match the specified search pattern.
        /// </summary>
        /// <param name="directory">
        /// The specified directory.
        /// </param>
        /// <param name="searchPattern">
        /// The search pattern.
        /// </param>
        /// <param name="recursive">
        /// Specifies whether the search should be made recursively within the sub-directories.
        /// </param>
        /// <returns>
        /// A list of file system entries from the specified directory.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Argument is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Argument contains one or more invalid characters as defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">
        /// The path specified in either argument is invalid.
        /// </exception>
        /// <exception cref="IOException">
        /// path is a file name or a network error occurs.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// You do not have the required permissions.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// path exceeds the system-defined maximum length. For example, on Windows-based platforms, paths must be less than
        /// 248 characters, and file names must be less than 260 characters.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern, bool recursive)
        {
            try
            {
                List<string> fileSystemEntries = new List<string>();
                // Top-level directories are added first. Any directory that also matches
                // searchPattern is then listed a second time by the next call, so the result can
                // contain duplicates. With recursive set, the lists differ in depth.
                fileSystemEntries.AddRange(Directory.GetDirectories(directory));
                fileSystemEntries.AddRange(Directory.EnumerateFileSystemEntries(directory, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                return fileSystemEntries;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting files matching pattern '{0}' from directory [{1}]", searchPattern, directory);
                throw;
            }
        }

        /// <summary>
        /// Calculates the total line count of all the files with the specified file extensions under the directory.
        /// </summary>
        /// <param name="directory">
        /// The specified directory.
        /// </param>
        /// <param name="fileExtensions">
        /// The file extensions that must be matched in order to calculate count.
        /// </param>
        /// <returns>
        /// The total number of lines across all the files.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long CalculateFileLineCount(string directory, string[] fileExtensions)
        {
            try
            {
                // Directory entries are excluded and the search is recursive, so only matching
                // files at any depth are counted.
                var fileSystemEntries = EnumerateFileSystemEntriesByExtension(directory, fileExtensions, false, true).ToList();
                long totalLineCount = 0;

                if (fileSystemEntries.IsNotEmpty())
                {
                    try
                    {
                        // Files are counted in parallel, and each thread adds its count once with
                        // Interlocked.Add to avoid lost updates.
                        fileSystemEntries.ForEachParallel(fileSystemEntry =>
                        {
                            long currentFileLineCount = 0;
                            using (StreamReader reader = File.OpenText(fileSystemEntry))
                            {
                                // A line is counted for each ReadLine while characters remain. A
                                // final line without a newline still counts, and an empty file
                                // counts 0.
                                while (reader.Peek() >= 0)
                                {
                                    reader.ReadLine();
                                    currentFileLineCount++;
                                }
                            }

                            Interlocked.Add(ref totalLineCount, currentFileLineCount);
                        });
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Ignore access violations.
                    }
                    catch (IOException)
                    {
                        // Ignore any I/O exceptions.
                    }
                }

                return totalLineCount;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "calculating line count for files from directory [{0}]", directory);
                throw;
            }
        }

        /// <summary>
        /// Calculates the total free space available on the drive for the directory specified.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long CalculateAvailableFreeSpace(string directoryPath)
        {
            try
            {
                // Guard.EmptyArgument runs first because GetPathRoot of a relative path gives an
                // empty root, which DriveInfo rejects.
                Guard.EmptyArgument(directoryPath, "directoryPath");
                // DriveInfo is built from the path root, so the result is for the whole volume and
                // the directory itself does not need to exist.
                return new DriveInfo(Path.GetPathRoot(directoryPath)).AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "calculating available free space of directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// Calculates the total size of all the files in the directory as well as all the files in the sub-directories.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long CalculateDirectorySize(string directoryPath, bool recurse)
        {
            try
            {
                // A missing directory gives 0 instead of an exception.
                if (!DirectoryExists(directoryPath))
                {
                    return 0;
                }

                long fileSizeSum = 0;

                // Add file sizes.
                try
                {
                    foreach (string file in Directory.GetFiles(directoryPath))
                    {
                        try
                        {
                            // Files that cannot be read are skipped, so the result is a lower
                            // bound rather than an exact size.
                            Interlocked.Add(ref fileSizeSum, new FileInfo(file).Length);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Ignore access violations.
                        }
                        catch (IOException)
                        {
                            // Ignore any I/O exceptions.
                        }
                    }

                    if (recurse)
                    {
                        string[] subDirectories = Directory.GetDirectories(directoryPath);
                        // Each worker thread adds into its own subtotal starting at 0. The finally
                        // delegate then adds each subtotal into fileSizeSum once, atomically.
                        Parallel.For(0, subDirectories.Length, () => 0L, (index, loop, subtotal) =>
                        {
                            // Reparse points such as junctions and symbolic links are not
                            // followed. Following them could count a target twice or loop forever
                            // on a cycle.
                            if ((File.GetAttributes(subDirectories[index]) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                            {
                                // The recursive call swallows its own access and I/O errors, so
                                // one unreadable subfolder only lowers the total. An exception
                                // thrown inside the loop body would come out of Parallel.For as an
                                // AggregateException, which the catches below do not handle.
                                subtotal += CalculateDirectorySize(subDirectories[index], true);
                                return subtotal;
                            }

                            return subtotal;
                        }, directorySize => Interlocked.Add(ref fileSizeSum, directorySize));
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Ignore access violations.
                }
                catch (IOException)
                {
                    // Ignore any I/O exceptions.
                }

                return fileSizeSum;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "calculating size of directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// Purge directory contents.
        /// </summary>
        /// <param name="directory">
        /// Directory to purge.
        /// </param>
        /// <param name="forceWritable">
        /// Set inner content to writable before deleting.
        /// </param>
        /// <param name="throwOnIOException">True if exceptions should be throw when directories cannot be delete.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PurgeDirectoryContents(string directory, bool forceWritable = true, bool throwOnIOException = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                {
                    // Read-only entries cannot be deleted, so clear the flag first.
                    if (forceWritable)
                    {
                        // Read-only flags are cleared on every nested entry first, so that the
                        // recursive delete below does not fail on read-only files.
                        MakeWritableRecursively(directory);
                    }

                    try
                    {
                        // Only subdirectories are deleted. Files sitting directly in the directory
                        // stay, and so does the directory itself.
                        foreach (var subDirectory in Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly))
                        {
                            Directory.Delete(subDirectory, true);
                        }
                    }
                    catch (IOException)
                    {
                        if (throwOnIOException)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "purging contents of directory [{0}]", directory);
                throw;
            }
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // The read-only flag is cleared first, because File.Delete throws
                    // UnauthorizedAccessException on read-only files. A missing file is ignored.
                    RemoveReadOnlyFlag(path);
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Grants the specified file the required <see cref="FileSystemRights"/>.
        /// </summary>
        /// <param name="filePath">
        /// The file to set the rights on.
        /// </param>
        /// <param name="rights">
        /// The access rights to set on the file.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFileAccessRights(string filePath, FileSystemRights rights)
        {
            try
            {
                // This throws when the path is a directory. A path that does not exist is ignored
                // without any error.
                Guard.State(IsDirectory(filePath), "Cannot set file access on directories.");

                if (!FileExists(filePath))
                {
                    return;
                }

                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // This adds an Allow rule for the world SID on top of the existing ACL. Rules
                // already present are kept.
                var fileSecurity = File.GetAccessControl(@filePath);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(everyone, rights, AccessControlType.Allow));
                File.SetAccessControl(@filePath, fileSecurity);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "setting access rights for file [{0}]", filePath);
                throw;
            }
        }

        /// <summary>
        /// Copies the file to the destination file path or destination directory.
        /// </summary>
        /// <param name="sourcePath">
        /// The source file path to copy from.
        /// </param>
        /// <param name="destinationPath">
        /// The destination file path or directory to copy to.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFile(string sourcePath, string destinationPath)
        {
            try
            {
                // Check if the Source file exists
                Guard.State(!FileExists(sourcePath), "The source file cannot be found.");
                Guard.NullArgument(destinationPath);

                // If the destination is a directory, copy the file by the same name as source into the directory.
                if (!Path.HasExtension(destinationPath))
                {
                    if (!DirectoryExists(destinationPath))
                    {
                        CreateDirectory(destinationPath);
                    }
                    destinationPath = Path.Combine(destinationPath, Path.GetFileName(sourcePath));
                }
                // Otherwise copy the file to the destination file path. Create the directory if it does not exist.
                else
                {
                    var destinationDir = Path.GetDirectoryName(destinationPath);
                    if (!DirectoryExists(destinationDir))
                    {
                        CreateDirectory(destinationDir);
                    }
                }

                // Overwrite is true, so an existing destination file is replaced. A read-only
                // destination will make this throw, because the flag is not cleared here.
                File.Copy(sourcePath, destinationPath, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying file from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the source folder with the destination folder.
        /// </summary>
        /// <param name="sourceFolder">
        /// The folder to synchronize from.
        /// </param>
        /// <param name="destinationFolder">
        /// The folder to synchronize to.
        /// </param>
        /// <param name="fileAdded">
        /// Triggered when a new file is to be copied over to the destination.
        /// </param>
        /// <param name="fileDeleted">
        /// Triggered when a file/directory needs to be removed from the destination.
        /// </param>
        /// <param name="fileUpdated">
        /// Triggered when the content of the source file does not match that of the destination file.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated)
        {
            try
            {
                SynchronizeFolders(sourceFolder, destinationFolder, fileAdded, fileDeleted, fileUpdated, null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "synchronizing folder [{0}] with [{1}]", sourceFolder, destinationFolder);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the source folder with the destination folder.
        /// </summary>
        /// <param name="sourceFolder">
        /// The folder to synchronize from.
        /// </param>
        /// <param name="destinationFolder">
        /// The folder to synchronize to.
        /// </param>
        /// <param name="fileAdded">
        /// Triggered when a new file is to be copied over to the destination.
        /// </param>
        /// <param name="fileDeleted">
        /// Triggered when a file/directory needs to be removed from the destination.
        /// </param>
        /// <param name="fileUpdated">
        /// Triggered when the content of the source file does not match that of the destination file.
        /// </param>
        /// <param name="inclusionFilter">
        /// The filter that must match the files found in destination and source in order to do comparison and sync. Ensures
        /// that any files that do not confirm to the filter are not deleted.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated, Func<string, bool> inclusionFilter)
        {
            try
            {
                IEnumerable<string> GetFileListInFolder(string folderPath)
                {
                    try
                    {
                        if (inclusionFilter != null)
                        {
                            // The filter is given relative paths, not absolute ones. Entries the
                            // filter rejects are missing from both sides, so they are never added,
                            // deleted or updated.
                            return EnumerateFileSystemEntries(folderPath, "*", true)
                                .Select(absolutePath => FileSystemUtil.MakeRelativePath(folderPath, absolutePath))
                                .Where(inclusionFilter)
                                .OrderBy(relativePath => relativePath)
                                .ThenBy(relativePath => relativePath.Length);
                        }

                        return EnumerateFileSystemEntries(folderPath, "*", true)
                            .Select(absolutePath => FileSystemUtil.MakeRelativePath(folderPath, absolutePath))
                            .OrderBy(relativePath => relativePath)
                            .ThenBy(relativePath => relativePath.Length);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLogger.LogException(ex, "finding relative paths for files in directory [{0}]", folderPath);
                        throw;
                    }
                }

                // Both lists are relative paths, which lets the same entry under two different
                // roots compare as equal.
                var sourceFilePaths = new HashSet<string>(GetFileListInFolder(sourceFolder));
                var destinationFilePaths = new HashSet<string>(GetFileListInFolder(destinationFolder));

                // The three sets use a case-insensitive comparer, so "A.txt" and "a.txt" count as
                // the same entry. The two input sets use the default case-sensitive comparer, so
                // duplicates that differ only by case survive in them.
                var commonFilePaths = new HashSet<string>(sourceFilePaths, StringComparer.InvariantCultureIgnoreCase);
                commonFilePaths.IntersectWith(destinationFilePaths);
                var destinationOnlyFilePaths = new HashSet<string>(destinationFilePaths, StringComparer.InvariantCultureIgnoreCase);
                destinationOnlyFilePaths.ExceptWith(sourceFilePaths);
                var sourceOnlyFilePaths = new HashSet<string>(sourceFilePaths, StringComparer.InvariantCultureIgnoreCase);
                sourceOnlyFilePaths.ExceptWith(destinationFilePaths);

                // 1. Add.
                foreach (var relativePath in sourceOnlyFilePaths)
                {
                    var sourceFilePath = FileSystemUtil.ResolvePath(relativePath, sourceFolder);
                    var destinationFilePath = FileSystemUtil.ResolvePath(relativePath, destinationFolder);
                    // The callbacks carry out the actual copying and deleting. This method only
                    // classifies entries and never touches the destination itself.
                    fileAdded(sourceFilePath, destinationFilePath);
                }

                // 2. Remove.
                var dotNetLocalRelativePaths = destinationOnlyFilePaths.Select(localRelativePath => FileSystemUtil.ResolvePath(localRelativePath, destinationFolder)).ToList();
                var deletedFiles = new List<string>();

                foreach (var deletedFile in dotNetLocalRelativePaths.OrderBy(filePath => filePath))
                {
                    // Only delete if it's not a child item that is already going to be removed.
                    if (deletedFiles.All(deletedFile2 => !deletedFile.StartsWith(deletedFile2 + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        fileDeleted(deletedFile);
                        deletedFiles.Add(deletedFile);
                    }
                }

                // 3. Update.
                foreach (var relativePath in commonFilePaths)
                {
                    var dotNetLocalFilePath = FileSystemUtil.ResolvePath(relativePath, sourceFolder);
                    var dotNetExportFilePath = FileSystemUtil.ResolvePath(relativePath, destinationFolder);

                    // Skip directories since they may have a different path if they run in different machines.
                    if (!IsDirectory(dotNetLocalFilePath) && !FileSystemUtil.AreFilesEqual(dotNetLocalFilePath, dotNetExportFilePath))
                    {
                        // The argument order is destination first, then source, which is the
                        // reverse of fileAdded.
                        fileUpdated(dotNetExportFilePath, dotNetLocalFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "synchronizing folder [{0}] with [{1}]", sourceFolder, destinationFolder);
                throw;
            }
        }

        /// <summary>
        /// Trims a file to the designated size from the left.
        /// </summary>
        /// <param name="fileToTrim">
        /// The file that needs to be trimmed.
        /// </param>
        /// <param name="sizeInKiloBytes">
        /// The file maximum size after it is trimmed.
        /// </param>
        /// <param name="trimAtFirstLineBreak">
        /// Trim at first occurrence of line break character (LF: \n)?
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TrimFile(string fileToTrim, uint sizeInKiloBytes, bool trimAtFirstLineBreak)
        {
            try
            {
                // This is uint multiplication. Sizes of 4194304 KB or more wrap around before the
                // value is compared with the long file length.
                var newFileMaximumSizeBytes = sizeInKiloBytes * 1024;

                // FileShare.Write lets the second handle opened below write to the same file while
                // this read handle is still open. Without it the inner File.Open for writing would
                // fail with a sharing violation.
                using (FileStream sourceFileStream = File.Open(fileToTrim, FileMode.Open, FileAccess.Read, FileShare.Write))
                {
                    var currentFileOriginalSizeBytes = sourceFileStream.Length;

                    // Files already at or under the limit are left untouched, and neither write
                    // handle is opened for them.
                    if (currentFileOriginalSizeBytes > newFileMaximumSizeBytes)
                    {
                        long trimmedBytesCount = currentFileOriginalSizeBytes - newFileMaximumSizeBytes;
                        // The kept tail starts here. Example: a 5000-byte file trimmed to 1 KB
                        // gives 5000 - 1024 = 3976 bytes dropped, so reading resumes at offset
                        // 3976.
                        sourceFileStream.Position = trimmedBytesCount;

                        if (trimAtFirstLineBreak)
                        {
                            int currentCharacter;
                            do
                            {
                                // This reads bytes, not characters, and stops just after the first
                                // LF byte. If no LF appears, the loop runs to end of file, the
                                // position equals the length and the whole file is removed.
                                currentCharacter = sourceFileStream.ReadByte();
                            } while (currentCharacter >= 0 && currentCharacter != '\n');

                            // When the scan stops after the LF, Position is just past it, so the
                            // newline itself is also trimmed. This makes the result smaller than
                            // sizeInKiloBytes * 1024 by the length of the partial first line.
                            trimmedBytesCount = sourceFileStream.Position;
                        }

                        using (FileStream destinationFileStream = File.Open(fileToTrim, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                        {
                            // This copies the tail to the start of the same file. The writer's
                            // position never passes the reader's, so every byte is read before it
                            // is overwritten.
                            sourceFileStream.CopyTo(destinationFileStream);
                            // The length is set only after copying. Setting it first would cut off
                            // the tail before it had been read. Example: 5000 - 3976 = 1024 bytes
                            // remain.
                            destinationFileStream.SetLength(currentFileOriginalSizeBytes - trimmedBytesCount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "trimming file [{0}]", fileToTrim);
                throw;
            }
        }

        /// <summary>
        /// Write file bytes from a Base64 string.
        /// </summary>
        /// <param name="path">
        /// The file to write.
        /// </param>
        /// <param name="base64Contents">
        /// The Base64 string that holds the bytes to be written to the file.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteFileBytesFromBase64String(string path, string base64Contents)
        {
            try
            {
                WriteFileBytesFromBase64String(path, base64Contents, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing to file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Removes the Read Only flag of the specified file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveReadOnlyFlag(string filePath)
        {
            // Clearing the flag touches only the file itself. It throws FileNotFoundException when
            // the file is missing.
            var fileInfo = new FileInfo(filePath);
            fileInfo.IsReadOnly = false;
        }

        /// <summary>
        /// Makes the directory contents writable by removing the IsReadOnly flag on all its contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MakeWritableRecursively(string directoryPath)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);
            // Every entry is loaded eagerly with GetFileSystemInfos before any change is made.
            var allFileSystemEntries = directoryInfo.GetFileSystemInfos("*.*", SearchOption.AllDirectories).AsParallel();
            // Read-only entries are set to Normal, which also clears any other attributes they
            // had, such as Hidden. Entries are processed in parallel.
            allFileSystemEntries.Where(fileSystemInfo => (fileSystemInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly).ForAll(fileSystemInfo => fileSystemInfo.Attributes = FileAttributes.Normal);
        }

        /// <summary>
        /// Deletes a directory and all empty subdirectories recursively.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteEmptyDirectories(DirectoryInfo rootDirectory, Dictionary<string, Exception> exceptionFileMap)
        {
            // Children are handled before their parent, so a parent whose subfolders were all
            // removed is itself empty by the time its Delete runs.
            foreach (var subDirectory in rootDirectory.GetDirectories())
            {
                DeleteEmptyDirectories(subDirectory, exceptionFileMap);
            }

            try
            {
                // Delete without the recursive flag fails on a directory that is not empty, and
                // that failure is recorded instead of thrown. The given root is itself deleted
                // when empty.
                rootDirectory.Delete();
            }
            catch (IOException ioe)
            {
                // Each full path is visited once, so Add never sees a duplicate key within one
                // walk.
                exceptionFileMap.Add(rootDirectory.FullName, ioe);
            }
            catch (UnauthorizedAccessException uae)
            {
                exceptionFileMap.Add(rootDirectory.FullName, uae);
            }
        }
    }
}
