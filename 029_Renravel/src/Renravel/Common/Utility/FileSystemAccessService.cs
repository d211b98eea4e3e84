/*
 * Puts the static file-system helpers in FileSystemAccessServiceUtil behind the
 * IFileSystemAccessService interface, so callers can get them as a singleton through
 * ServiceFactory instead of calling static methods. Every method passes its arguments unchanged to
 * the matching helper. On any exception it writes a log entry through ExceptionLogger that names
 * the operation and the paths involved, then rethrows the same exception. The class has no fields,
 * so calls share no state here and need no order; any state lives in the helpers or the file
 * system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;

namespace Renravel.Common.Utility
{
    using Exception = System.Exception;
    /// <summary>
    /// Marks the class for singleton handling by the service-location code; Current below asks the
    /// factory for the singleton registered under the interface type.
    /// </summary>
    [Singleton]
    public class FileSystemAccessService : IFileSystemAccessService
    {
        /// <summary>
        /// Evaluated on every read: each access goes back to ServiceFactory.Current, so it returns
        /// whatever singleton the factory holds at that moment, typed as the interface rather than
        /// this class.
        /// </summary>
        public static IFileSystemAccessService Current => ServiceFactory.Current.GetSingleton<IFileSystemAccessService>();

        /// <summary>
        /// Every public method has this shape: call the helper inside try, and on failure log, then
        /// rethrow. On success nothing is added beyond the helper's own result.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.DirectoryExists(path);
            }
            catch (Exception exception)
            {
                // The format string's {0} is filled from path, so the log records which directory
                // was being checked; the text only goes to the log and leaves the exception
                // unchanged.
                ExceptionLogger.LogException(exception, "determining whether directory [{0}] exists", path);
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see exactly the helper's failure; logging is a side effect, not a
                // recovery.
                throw;
            }
        }

        public bool IsReadOnly(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.IsReadOnly(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether file [{0}] is read only", path);
                throw;
            }
        }

        /// <summary>
        /// The optional overwrite flag defaults to false and is passed straight through; the helper
        /// decides how overwriting is handled.
        /// </summary>
        public void MoveFile(string sourcePath, string destinationPath, bool overwriteExistingFile = false)
        {
            try
            {
                FileSystemAccessServiceUtil.MoveFile(sourcePath, destinationPath, overwriteExistingFile);
            }
            catch (Exception exception)
            {
                // Source and destination are logged as {0} and {1}, in that order.
                ExceptionLogger.LogException(exception, "moving file from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        /// <summary>
        /// The stream goes to the helper as is; nothing here disposes it or resets its position, so
        /// the caller keeps ownership of contents.
        /// </summary>
        public void Write(string pathName, Stream contents)
        {
            try
            {
                FileSystemAccessServiceUtil.Write(pathName, contents);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing stream to file [{0}]", pathName);
                throw;
            }
        }

        public void CreateDirectory(string path)
        {
            try
            {
                FileSystemAccessServiceUtil.CreateDirectory(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating directory [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Three CopyFiles overloads follow, and all log the same message, so a log entry does not
        /// show which overload or which flags were used.
        /// </summary>
        public void CopyFiles(string sourcePath, string destinationPath)
        {
            try
            {
                FileSystemAccessServiceUtil.CopyFiles(sourcePath, destinationPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        public void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable)
        {
            try
            {
                // Passes null as the inclusion filter, so this overload and the four-argument one
                // below reach the same helper method and differ only in the filter argument.
                FileSystemAccessServiceUtil.CopyFiles(sourcePath, destinationPath, makeWriteable, null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        
        /// <summary>
        /// The filter is a string predicate passed through untouched; the helper decides which
        /// strings it receives and how its result is used.
        /// </summary>
        public void CopyFiles(string sourcePath, string destinationPath, bool makeWriteable, Func<string, bool> inclusionFilter)
        {
            try
            {
                FileSystemAccessServiceUtil.CopyFiles(sourcePath, destinationPath, makeWriteable, inclusionFilter);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying files from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }

        public DateTime GetLastUpdate(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.GetLastUpdate(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting last update time for file [{0}]", path);
                throw;
            }
        }

        public bool IsDirectory(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.IsDirectory(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether [{0}] is a directory", path);
                throw;
            }
        }

        public bool IsDirectoryNotEmpty(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.IsDirectoryNotEmpty(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether directory [{0}] is not empty", path);
                throw;
            }
        }

        public string ReadAllText(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.ReadAllText(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "reading contents of file [{0}]", path);
                throw;
            }
        }

        public string ReadAllToBase64String(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.ReadAllToBase64String(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "reading contents into Base64 string for file [{0}]", path);
                throw;
            }
        }

        public bool FileExists(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.FileExists(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether file [{0}] exists", path);
                throw;
            }
        }

        public string FindLatestSubDirectory(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.FindLatestSubDirectory(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding the latest sub-directory under [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// The opened stream is returned to the caller undisposed, so the caller must dispose it.
        /// Only failures while opening are logged here, not later read errors on the stream.
        /// </summary>
        public Stream OpenRead(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.OpenRead(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "opening file [{0}] for reading", path);
                throw;
            }
        }

        /// <summary>
        /// Same ownership rule as OpenRead: the caller disposes the returned stream, and write
        /// errors after this method returns are not logged here.
        /// </summary>
        public Stream OpenWrite(string path)
        {
            try
            {
                return FileSystemAccessServiceUtil.OpenWrite(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "opening file [{0}] for writing", path);
                throw;
            }
        }

        public void EnsureFileExists(string filePath)
        {
            try
            {
                FileSystemAccessServiceUtil.EnsureFileExists(filePath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "ensuring that file [{0}] exists", filePath);
                throw;
            }
        }

        /// <summary>
        /// This WriteFile overload has no directory flag and calls the two-argument helper; the
        /// three-argument overload further down adds createMissingDirectory.
        /// </summary>
        public void WriteFile(string path, string contents)
        {
            try
            {
                FileSystemAccessServiceUtil.WriteFile(path, contents);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the specified contents to file [{0}]", path);
                throw;
            }
        }

        public void MergeDirectoryContent(string sourceDirectory, string outputFile)
        {
            try
            {
                FileSystemAccessServiceUtil.MergeDirectoryContent(sourceDirectory, outputFile);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "merging files from directory [{0}] into file [{1}]", sourceDirectory, outputFile);
                throw;
            }
        }

        /// <summary>
        /// Only the output file appears in the log message, since the sequence of source
        /// directories has no placeholder; the sequence is not enumerated here, only passed to the
        /// helper.
        /// </summary>
        public void MergeDirectoryContent(IEnumerable<string> sourceDirectories, string outputFile)
        {
            try
            {
                FileSystemAccessServiceUtil.MergeDirectoryContent(sourceDirectories, outputFile);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "merging files into file [{0}]", outputFile);
                throw;
            }
        }

        /// <summary>
        /// As with the directory overload above, the list of input files is not logged; only
        /// outputFile is.
        /// </summary>
        public void MergeTextFiles(IEnumerable<string> files, string outputFile)
        {
            try
            {
                FileSystemAccessServiceUtil.MergeTextFiles(files, outputFile);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "merging files into file [{0}]", outputFile);
                throw;
            }
        }

        /// <summary>
        /// The single-argument form calls its own helper overload rather than the four-argument one
        /// with defaults filled in here, so its behaviour is whatever that helper defines.
        /// </summary>
        public void RemoveFiles(string sourceDirectory)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveFiles(sourceDirectory);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all files from directory [{0}]", sourceDirectory);
                throw;
            }
        }

        /// <summary>
        /// throwOnIOException defaults to true here but to false in RemoveEmptyDirectories and
        /// PurgeDirectoryContents, so callers that rely on defaults get different settings across
        /// these methods; every flag is passed on unchanged.
        /// </summary>
        public void RemoveFiles(string sourceDirectory, string[] fileExtensions, bool recursive, bool throwOnIOException = true)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveFiles(sourceDirectory, fileExtensions, recursive, throwOnIOException);
            }
            catch (Exception exception)
            {
                // Uses the same message as the single-argument overload, so the extensions and the
                // recursion flag are not recorded in the log.
                ExceptionLogger.LogException(exception, "removing all files from directory [{0}]", sourceDirectory);
                throw;
            }
        }
        /// <summary>
        /// RemoveFile and DeleteFile further down call different helper methods and log different
        /// wording, so their log entries can be told apart.
        /// </summary>
        public void RemoveFile(string path)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveFile(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing file [{0}]", path);
                throw;
            }
        }
        
        public void RemoveDirectories(string sourceDirectory)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveDirectories(sourceDirectory);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing subdirectories from directory [{0}]", sourceDirectory);
                throw;
            }
        }

        /// <summary>
        /// Defaults throwOnIOException to false, the opposite of the four-argument RemoveFiles
        /// overload above.
        /// </summary>
        public void RemoveEmptyDirectories(string directoryPath, bool throwOnIOException = false)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveEmptyDirectories(directoryPath, throwOnIOException);
            }
            catch (Exception exception)
            {
                // Shares the message text of RemoveDirectories, so the log does not tell the two
                // operations apart.
                ExceptionLogger.LogException(exception, "removing subdirectories from directory [{0}]", directoryPath);
                throw;
            }
        }
        
        /// <summary>
        /// The helper's sequence is returned directly. If that sequence is deferred, any exception
        /// raised while the caller iterates it happens after this method has returned and escapes
        /// this catch. returnDirectoryEntries defaults to true and recurse to false.
        /// </summary>
        public IEnumerable<string> EnumerateFileSystemEntriesByExtension(string directory, string[] fileExtensions, bool returnDirectoryEntries = true, bool recurse = false)
        {
            try
            {
                return FileSystemAccessServiceUtil.EnumerateFileSystemEntriesByExtension(directory, fileExtensions, returnDirectoryEntries, recurse);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting all files with the specified extensions from directory [{0}]", directory);
                throw;
            }
        }



        /// <summary>
        /// Overload of WriteFile that passes on createMissingDirectory; its log message is shorter
        /// than the two-argument overload's, so the two can be told apart in the log.
        /// </summary>
        public void WriteFile(string path, string contents, bool createMissingDirectory)
        {
            try
            {
                FileSystemAccessServiceUtil.WriteFile(path, contents, createMissingDirectory);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing to file [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// The log text matches the three-argument WriteFile and the two-argument overload at the
        /// end of the class, so an entry shows the path but not which write method failed.
        /// </summary>
        public void WriteFileBytesFromBase64String(string path, string base64Contents, bool createMissingDirectory)
        {
            try
            {
                FileSystemAccessServiceUtil.WriteFileBytesFromBase64String(path, base64Contents, createMissingDirectory);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing to file [{0}]", path);
                throw;
            }
        }


        public void RemoveDirectory(string directoryPath)
        {
            try
            {
                FileSystemAccessServiceUtil.RemoveDirectory(directoryPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// The deferred-sequence caveat noted on EnumerateFileSystemEntriesByExtension applies to
        /// both EnumerateFileSystemEntries overloads.
        /// </summary>
        public IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern)
        {
            try
            {
                return FileSystemAccessServiceUtil.EnumerateFileSystemEntries(directory, searchPattern);
            }
            catch (Exception exception)
            {
                // Arguments follow placeholder order: searchPattern fills {0} and directory fills
                // {1}, the reverse of the parameter order.
                ExceptionLogger.LogException(exception, "getting files matching pattern [{0}] from directory [{1}]", searchPattern, directory);
                throw;
            }
        }

        public IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern, bool recursive)
        {
            try
            {
                return FileSystemAccessServiceUtil.EnumerateFileSystemEntries(directory, searchPattern, recursive);
            }
            catch (Exception exception)
            {
                // Puts the pattern in single quotes instead of brackets; only the log text differs
                // from the two-argument overload.
                ExceptionLogger.LogException(exception, "getting files matching pattern '{0}' from directory [{1}]", searchPattern, directory);
                throw;
            }
        }

        /// <summary>
        /// Returns a long total from the helper; the extension array is passed on but not logged.
        /// </summary>
        public long CalculateFileLineCount(string directory, string[] fileExtensions)
        {
            try
            {
                return FileSystemAccessServiceUtil.CalculateFileLineCount(directory, fileExtensions);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "calculating line count for files from directory [{0}]", directory);
                throw;
            }
        }

        public long CalculateAvailableFreeSpace(string directoryPath)
        {
            try
            {
                return FileSystemAccessServiceUtil.CalculateAvailableFreeSpace(directoryPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "calculating available free space of directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// recurse is passed on unchanged; only the directory path is logged.
        /// </summary>
        public long CalculateDirectorySize(string directoryPath, bool recurse)
        {
            try
            {
                return FileSystemAccessServiceUtil.CalculateDirectorySize(directoryPath, recurse);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "calculating size of directory [{0}]", directoryPath);
                throw;
            }
        }

        /// <summary>
        /// forceWritable defaults to true and throwOnIOException to false; both go to the helper
        /// unchanged.
        /// </summary>
        public void PurgeDirectoryContents(string directory, bool forceWritable = true, bool throwOnIOException = false)
        {
            try
            {
                FileSystemAccessServiceUtil.PurgeDirectoryContents(directory, forceWritable, throwOnIOException);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "purging contents of directory [{0}]", directory);
                throw;
            }
        }

        public void DeleteFile(string path)
        {
            try
            {
                FileSystemAccessServiceUtil.DeleteFile(path);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deleting file [{0}]", path);
                throw;
            }
        }
        
        /// <summary>
        /// FileSystemRights is the flags enum from System.Security.AccessControl, so several rights
        /// can be combined with bitwise OR into one argument.
        /// </summary>
        public void SetFileAccessRights(string filePath, FileSystemRights rights)
        {
            try
            {
                FileSystemAccessServiceUtil.SetFileAccessRights(filePath, rights);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting access rights for file [{0}]", filePath);
                throw;
            }
        }

        /// <summary>
        /// Single-file copy that calls a different helper method from the CopyFiles overloads
        /// above, and logs its own message.
        /// </summary>
        public void CopyFile(string sourcePath, string destinationPath)
        {
            try
            {
                FileSystemAccessServiceUtil.CopyFile(sourcePath, destinationPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying file from [{0}] to [{1}]", sourcePath, destinationPath);
                throw;
            }
        }
        
        /// <summary>
        /// The three callbacks are passed through. If the helper invokes them during this call and
        /// one throws, that exception reaches this catch, is logged as a synchronization failure
        /// and is rethrown.
        /// </summary>
        public void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated)
        {
            try
            {
                FileSystemAccessServiceUtil.SynchronizeFolders(sourceFolder, destinationFolder, fileAdded, fileDeleted, fileUpdated);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "synchronizing folder [{0}] with [{1}]", sourceFolder, destinationFolder);
                throw;
            }
        }

        /// <summary>
        /// Adds an inclusion filter; otherwise the same as the overload above, including the log
        /// message.
        /// </summary>
        public void SynchronizeFolders(string sourceFolder, string destinationFolder, OnFileAdded fileAdded, OnFileDeleted fileDeleted, OnFileUpdated fileUpdated, Func<string, bool> inclusionFilter)
        {
            try
            {
                FileSystemAccessServiceUtil.SynchronizeFolders(sourceFolder, destinationFolder, fileAdded, fileDeleted, fileUpdated, inclusionFilter);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "synchronizing folder [{0}] with [{1}]", sourceFolder, destinationFolder);
                throw;
            }
        }
        
        /// <summary>
        /// sizeInKiloBytes is unsigned, so a negative size cannot reach the helper; zero is passed
        /// on as is.
        /// </summary>
        public void TrimFile(string fileToTrim, uint sizeInKiloBytes, bool trimAtFirstLineBreak)
        {
            try
            {
                FileSystemAccessServiceUtil.TrimFile(fileToTrim, sizeInKiloBytes, trimAtFirstLineBreak);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "trimming file [{0}]", fileToTrim);
                throw;
            }
        }

        /// <summary>
        /// Two-argument form without createMissingDirectory; it calls its own helper overload
        /// rather than supplying a default flag here.
        /// </summary>
        public void WriteFileBytesFromBase64String(string path, string base64Contents)
        {
            try
            {
                FileSystemAccessServiceUtil.WriteFileBytesFromBase64String(path, base64Contents);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing to file [{0}]", path);
                throw;
            }
        }
    }
}
