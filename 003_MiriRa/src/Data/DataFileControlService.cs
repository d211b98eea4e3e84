namespace MiriRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Common;
    using Configuration;
    using Renravel.Dal.Interface;
    using Project;
    using Utility;
    using VelroLor.DataMaintenance.Interface;

    /// <summary>
    /// Service used to manage checkout of data files.
    /// </summary>
    [Singleton]
    public class DataFileControlService : IDataFileControlService, IFileControl
    {
        /// <summary>
        /// Lock object used to safeguard this class from multiple synchronous accesses.
        /// </summary>
        private readonly object lockObject;

        /// <summary>
        /// Lock object used to safeguard the <see cref="DataChangeProjectLocationService"/> from multiple synchronous accesses.
        /// </summary>
        private static readonly AutoResetEvent LockObject = new AutoResetEvent(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileControlService" /> class.
        /// </summary>
        public DataFileControlService()
        {
            // This instance lock serializes the public operations on this service.
            this.lockObject = new object();
        }

        /// <summary>
        /// Gets the current instance of the data file control service (singleton).
        /// </summary>
        public static IDataFileControlService Current
        {
            // The debugger skips this getter when stepping.
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The instance comes from the service factory, not from this class's constructor.
                return ServiceFactory.Current.GetSingleton<IDataFileControlService>();
            }
        }

        /// <summary>
        /// Checks if current version of file is latest.
        /// </summary>
        /// <param name="path">
        /// The file to check.
        /// </param>
        public bool IsLatestVersion(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    // This holds the instance lock while it runs; Monitor locks are reentrant, so
                    // callers that already hold it can call this again.
                    return DataChangeProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, path);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking if this is the latest version of path {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Checks if get latest version of file.
        /// </summary>
        /// <param name="path">
        /// The file to check.
        /// </param>
        public bool GetLatestVersion(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    // Only a stale file is fetched, so a current file makes no service call.
                    if (!this.IsLatestVersion(path))
                    {
                        DataChangeProjectLocationService.Current.GetLatestVersion(ProjectDefinition.Current, path);
                    }

                    // The result is checked again, so false means the fetch did not bring the file
                    // up to date.
                    return this.IsLatestVersion(path);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting latest version of path {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Checks if check out is allowed.
        /// </summary>
        /// <param name="path">
        /// The file to check.
        /// </param>
        public bool IsCheckOutAllowed(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    FileResource fileResource = this.GetFileResource(path);
                    // Only the availability flags decide the result; the caller still needs
                    // CheckOut to actually take the file.
                    return this.GetVersionControlStatusInfo(fileResource).VersionControlStatus.IsAvailable();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking if check out is allowed for file {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Checks in the given file.
        /// </summary>
        /// <param name="path">
        /// The file to check in.
        /// </param>
        public bool CheckIn(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    var fileResource = this.GetFileResource(path);
                    var statusInfo = this.GetVersionControlStatusInfo(fileResource);
                    var status = statusInfo.VersionControlStatus;

                    // A new file is registered before check-in so that the same call can commit
                    // it.
                    if (status.HasFlag(VersionControlStatus.AvailableForNew))
                    {
                        DataChangeProjectLocationService.Current.Add(ProjectDefinition.Current, fileResource);
                    }

                    // The status is the one read before the Add and is not read again.
                    if (statusInfo.VersionControlStatus.IsDestructiveChangeAllowed())
                    {
                        DataChangeProjectLocationService.Current.CheckIn(ProjectDefinition.Current, fileResource);
                        // The companion deleted-model marker is removed only after a successful
                        // check-in.
                        FileSystemAccessService.Current.DeleteFile(fileResource.FilePath + "." + Settings.Current.DeletedModelFileExtension);
                        return true;
                    }

                    // False means the file was not in a state that allows destructive changes, so
                    // nothing was checked in.
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking in file {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Checks out the given file.
        /// </summary>
        /// <param name="path">
        /// The file to check out.
        /// </param>
        public bool CheckOut(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    var fileResource = this.GetFileResource(path);
                    var statusInfo = this.GetVersionControlStatusInfo(fileResource);

                    // The service is called only when the file is not already writable but can be
                    // edited. A file that is already checked out falls through and returns true.
                    if (!statusInfo.VersionControlStatus.IsDestructiveChangeAllowed() && statusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Writeable))
                    {
                        // Checkout is refused for a stale copy so edits are not made on an old
                        // version.
                        if (this.IsLatestVersion(path))
                        {
                            DataChangeProjectLocationService.Current.CheckOut(ProjectDefinition.Current, this.GetFileResource(path));
                            // The status is read again so the return value reflects the real
                            // checkout result.
                            statusInfo = this.GetVersionControlStatusInfo(fileResource);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    return statusInfo.VersionControlStatus.IsDestructiveChangeAllowed();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking out file {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Deletes the given file.
        /// </summary>
        /// <param name="path">The file to delete.</param>
        public bool Delete(string path)
        {
            try
            {
                lock (this.lockObject)
                {
                    var fileResource = this.GetFileResource(path);
                    var statusInfo = this.GetVersionControlStatusInfo(fileResource);

                    // Deletion needs both write permission and an up-to-date copy. Otherwise
                    // nothing changes and the method returns false.
                    if (statusInfo.VersionControlStatus.IsDestructiveChangeAllowed() && this.IsLatestVersion(path))
                    {
                        // A file never added to version control is deleted only on disk, since the
                        // repository has nothing to delete.
                        if (statusInfo.VersionControlStatus.HasFlag(VersionControlStatus.AvailableForNew))
                        {
                            FileSystemAccessService.Current.DeleteFile(path);
                        }
                        else
                        {
                            DataChangeProjectLocationService.Current.Delete(ProjectDefinition.Current, this.GetFileResource(path));
                        }

                        // This refreshed status is not used by the return value, which is always
                        // true on this path.
                        statusInfo = this.GetVersionControlStatusInfo(fileResource);
                        return true;
                    }

                    return false;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting file {0}", path);
                throw;
            }
        }

        /// <summary>
        /// Undoes the checkout of a given file.
        /// </summary>
        /// <param name="fileName">A fully qualified file name.</param>
        public void Undo(string fileName)
        {
            try
            {
                lock (this.lockObject)
                {
                    // The single-file undo is sent as a one-item list, the same way the batch undo
                    // sends its files.
                    DataChangeProjectLocationService.Current.Undo(ProjectDefinition.Current, new List<IEditableComponent>
                    {
                        this.GetFileResource(fileName)
                    });
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "undoing check out of file {0}", fileName);
                throw;
            }
        }

        /// <summary>
        /// Gets the path of the current data folder.
        /// </summary>
        /// <returns>
        /// The path of the current data folder.
        /// </returns>
        public string GetDataFolderPath()
        {
            try
            {
                // Both the data path and the library come from the current project, so a missing
                // project or library throws and is logged here.
                return FileSystemPathService.Current.GetDataPath(ProjectDefinition.Current.ProjectDco, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting data folder path for project [{0}] in group [{1}]", ProjectDefinition.Current.Name, ProjectDefinition.Current.Group);
                throw;
            }
        }

        /// <summary>
        /// Gets the path of the current data script folder.
        /// </summary>
        /// <returns>
        /// The path of the current data script folder.
        /// </returns>
        public string GetScriptFolderPath()
        {
            try
            {
                return FileSystemPathService.Current.GetDataScriptPath(ProjectDefinition.Current.ProjectDco, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting data script folder path for project [{0}] in group [{1}]", ProjectDefinition.Current.Name, ProjectDefinition.Current.Group);
                throw;
            }
        }

        /// <summary>
        /// Checks in multiple files
        /// </summary>
        /// <param name="filePaths">
        /// The file paths to check in.
        /// </param>
        /// <param name="comment">
        /// The source control comment.
        /// </param>
        public bool CheckIn(IEnumerable<string> filePaths, string comment = "")
        {
            try
            {
                lock (this.lockObject)
                {
                    // An empty sequence checks in nothing but still returns true.
                    if (filePaths.IsNotEmpty())
                    {
                        var files = new List<FileResource>();
                        foreach (var path in filePaths)
                        {
                            var fileResource = this.GetFileResource(path);
                            // Each new file is added one at a time so that the single commit below
                            // can include it.
                            if (this.GetVersionControlStatusInfo(fileResource).VersionControlStatus.HasFlag(VersionControlStatus.AvailableForNew))
                            {
                                DataChangeProjectLocationService.Current.Add(ProjectDefinition.Current, fileResource);
                            }

                            files.Add(fileResource);
                        }

                        // All files are committed in one call with a single comment, not one call
                        // per file.
                        DataChangeProjectLocationService.Current.CheckIn(ProjectDefinition.Current, files, comment);
                        foreach (var file in files)
                        {
                            // Markers are deleted only after the whole batch is checked in; a
                            // failure part-way through leaves them all.
                            FileSystemAccessService.Current.DeleteFile(file.FilePath + "." + Settings.Current.DeletedModelFileExtension);
                        }
                    }

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking in multiple files with comment [{0}]", comment);
                throw;
            }
        }

        /// <summary>
        /// Undoes the checkout of multiple files.
        /// </summary>
        /// <param name="filePaths">
        /// The file paths to undo check out.
        /// </param>
        public void Undo(IEnumerable<string> filePaths)
        {
            try
            {
                // The emptiness check happens before taking the lock, so an empty request never
                // waits.
                if (filePaths.IsNotEmpty())
                {
                    lock (this.lockObject)
                    {
                        var files = new List<FileResource>();
                        foreach (var path in filePaths)
                        {
                            var fileResource = this.GetFileResource(path);
                            files.Add(fileResource);
                        }

                        DataChangeProjectLocationService.Current.Undo(ProjectDefinition.Current, files);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "undoing check out of multiple files");
                throw;
            }
        }

        /// <summary>
        /// Converts the path into a <see cref="FileResource"/>.
        /// </summary>
        /// <param name="path">
        /// The path to convert.
        /// </param>
        private FileResource GetFileResource(string path)
        {
            // A root or null path gives a null directory name, which becomes the FolderPath.
            var directoryName = Path.GetDirectoryName(path);
            return new FileResource(Path.GetFileName(path), directoryName);
        }

        /// <summary>
        /// Converts a <see cref="FileResource"/> into version control status info.
        /// </summary>
        /// <param name="fileResource">
        /// The file resource.
        /// </param>
        private VersionControlStatusInfo GetVersionControlStatusInfo(FileResource fileResource)
        {
            // This static gate is shared by all instances and serializes status queries, apart
            // from the per-instance lock. An AutoResetEvent has no owner, so it does not allow
            // reentry.
            LockObject.WaitOne();

            try
            {
                return DataChangeProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, fileResource);
            }
            finally
            {
                // Releasing the gate in finally lets the next waiter in even when the query
                // throws.
                LockObject.Set();
            }
        }
    }
}
