/*
 * Stores projects and libraries as plain folders on the local disk, under the location's
 * LocalProjectPath, and fills the version-control contract of FileLocationDao with fixed answers.
 * Status queries report no source control, IsLatestVersion always returns true, and check-in,
 * check-out, undo and download do nothing. Only real file work is carried out: finding and parsing
 * Library.config files, saving project and library configuration XML, copying library folders
 * between locations, and renaming or moving files. Transactions snapshot the project folder when
 * they begin, and a rollback deletes whatever appeared after that snapshot.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface;

namespace Renravel.Dal
{
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;

    public class LocalFileSystemLocationDao : FileLocationDao
    {
        /// <summary>
        /// The local disk is treated as always reachable, so this property never reports any other
        /// state.
        /// </summary>
        public override LocationAvailability Availability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return LocationAvailability.Online;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocalFileSystemLocationDao(LocationDco locationDco, ISettings settings, IProjectDao projectDao, ILibraryDao libraryDao, IFileSystemPathDao fileSystemPathDao)
            : base(locationDco, settings, projectDao, libraryDao, fileSystemPathDao)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<ProjectDco> GetProjectData()
        {
            return Enumerable.Empty<ProjectDco>();
        }

        /// <summary>
        /// Always reports VersionControlStatus.None because local files are never under source
        /// control; the catch only logs and rethrows with a bare throw, which keeps the original
        /// stack trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override VersionControlStatusInfo GetVersionControlStatus(PersistencePathDetailsDco persistencePathDetailsDco)
        {
            try
            {
                return new VersionControlStatusInfo(VersionControlStatus.None);
            }
            catch (Exception exception)
            {
                string filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
                ExceptionLogger.LogException(exception, "getting version control status for file [{0}]", filePath);
                throw;
            }
        }

        /// <summary>
        /// Each input entry maps to a None status. ToDictionary throws if the sequence is null or
        /// holds two keys that compare equal; that exception is logged and then rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<PersistencePathDetailsDco, VersionControlStatusInfo> GetVersionControlStatus(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos)
        {
            try
            {
                return modelPathComponentDcos.ToDictionary(modelPathComponent => modelPathComponent, modelPathComponent => new VersionControlStatusInfo(VersionControlStatus.None));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting version control status");
                throw;
            }
        }

        /// <summary>
        /// Local files have no server copy to compare against, so every IsLatestVersion overload
        /// returns true and callers never trigger a fetch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsLatestVersion(string filePath)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsLatestVersion(ProjectDco projectDco)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsLatestVersion(ProjectDco projectDco, LibraryDco libraryDco)
        {
            return true;
        }

        /// <summary>
        /// Always false, which matches the None status returned by GetVersionControlStatus.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsModelUnderSourceControl(PersistencePathDetailsDco persistencePathDetailsDco)
        {
            return false;
        }

        /// <summary>
        /// Finds the first file under LocalProjectPath whose name holds the identifier, then walks
        /// up from that file's folder until a Library.config is found. For a hit at
        /// C:\p\lib\m\x.xml it searches C:\p\lib\m, then C:\p\lib, then C:\p. currentPath then
        /// becomes C:\, whose parent is null, so the drive root itself is never searched. The
        /// method returns null if no matching file or no Library.config is found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override LibraryDco LocateLibraryContainingModelWithId(Identifier identifier)
        {
            // The file name must start with the identifier value for the search pattern to match
            // it. The filter then keeps only names that contain the identifier, compared
            // case-insensitively.
            string fileName = FileSystemAccessService
                .EnumerateFileSystemEntries(this.LocationDco.LocalProjectPath, identifier.Value + "*", true).FirstOrDefault(filePath => Path.GetFileName(filePath).ToLower().Contains(identifier.Value.ToLower()));

            // A null result here means no file matched, so the method skips the upward search and
            // returns null.
            if (fileName != null)
            {
                string currentPath = Path.GetDirectoryName(fileName);
                do
                {
                    // The name check compares the exact file name case-insensitively, so files
                    // that merely begin with "Library.config" are ignored.
                    string libraryConfigPath = FileSystemAccessService.EnumerateFileSystemEntries(currentPath, "Library.config", true).FirstOrDefault(filePath => Path.GetFileName(filePath).ToLower() == "library.config");
                    if (libraryConfigPath != null)
                    {
                        return this.LibraryDao.DeserializeLibraryData(XDocument.Parse(File.ReadAllText(libraryConfigPath)));
                    }

                    // Moves one folder up before the loop condition is checked again.
                    currentPath = Path.GetDirectoryName(currentPath);
                }
                while (currentPath != null && Path.GetDirectoryName(currentPath) != null);
            }

            return null;
        }

        /// <summary>
        /// A local project is already on disk, so there is nothing to prepare before it loads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PrepareProjectLoad(ProjectDco projectDco)
        {
        }

        /// <summary>
        /// Copies a library's working folder into LocalProjectPath under the library name, with a
        /// dot and the country code appended when one is set. For example, library "Pumps" with
        /// code "DE" is published to LocalProjectPath\Pumps.DE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PublishLibrary(ProjectDco projectDco, LibraryDco libraryDco)
        {
            string libraryCountryCodeExtension = string.Empty;
            if (libraryDco.LocalizationCountryCode != null)
            {
                libraryCountryCodeExtension = "." + libraryDco.LocalizationCountryCode;
            }

            string source = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);
            string destination = Path.Combine(this.LocationDco.LocalProjectPath, libraryDco.Name) + libraryCountryCodeExtension;

            // The destination folder is created before synchronizing so that SynchronizeFolders
            // always has an existing target.
            this.FileSystemAccessService.CreateDirectory(destination);
            // The three private helpers are passed as the callbacks for adding, deleting and
            // updating items. The last predicate returns false for any path that contains
            // "Localization".
            this.FileSystemAccessService.SynchronizeFolders(
                source,
                destination,
                this.AddSynchronizedItem,
                this.DeleteSynchronizedItem,
                this.UpdateSynchronizedFile,
                path => !path.Contains(@"Localization"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DownloadProject(ProjectDco projectDco)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EnsureVersionControlConfigured(ProjectDco projectDco)
        {
        }

        /// <summary>
        /// Deleting a local model goes through the base RenameDeletedFile instead of erasing the
        /// file. The logged path is taken inside ExceptionLogger.Try so that the original exception
        /// is the one rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Delete(PersistencePathDetailsDco persistencePathDetailsDco)
        {
            try
            {
                this.RenameDeletedFile(persistencePathDetailsDco);
            }
            catch (Exception exception)
            {
                string filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
                ExceptionLogger.LogException(exception, "deleting file [{0}]", filePath);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void GetLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void GetLatestVersion(string filePath)
        {
        }

        /// <summary>
        /// No other users can hold a local file, so this always reports that everything is
        /// available and returns an empty user list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool AreAllItemsAvailableForCheckOut(ProjectDco projectDco, IEnumerable<string> excludedFiles, out string userList)
        {
            userList = string.Empty;
            return true;
        }

        /// <summary>
        /// ToList makes the method read and parse every Library.config under LocalProjectPath when
        /// it is called, so a malformed file throws from here and not later during enumeration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<LibraryDco> GetLibraryData()
        {
            return FileSystemAccessService
                    .EnumerateFileSystemEntries(this.LocationDco.LocalProjectPath, "Library.config", true)
                    .Where(filePath => Path.GetFileName(filePath).ToLower() == "library.config")
                    .Select<string, XDocument>(this.LoadXmlDocument)
                    .Select(this.LibraryDao.DeserializeLibraryData)
                    .ToList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(ProjectDco projectDco, LibraryDco libraryDco)
        {
            return Enumerable.Empty<EditedComponentDco>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CheckIn(IEnumerable<string> filePaths, string comment)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CheckOut(PersistencePathDetailsDco persistencePathDetailsDco)
        {
        }

        /// <summary>
        /// Library creation is left entirely to the base class's CreateLibraryStructure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CreateLibrary(ProjectDco projectDco, LibraryDco libraryDco)
        {
            this.CreateLibraryStructure(projectDco, libraryDco);
        }

        /// <summary>
        /// Always zero because nothing on the local disk is tracked as pending.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetPendingChangeCount(ProjectDco projectDco, bool useCache)
        {
            return 0;
        }

        /// <summary>
        /// A project counts as existing exactly when the folder that FileSystemPathDao gives for it
        /// exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ProjectExists(ProjectDco projectDco)
        {
            try
            {
                return this.FileSystemAccessService.DirectoryExists(this.FileSystemPathDao.GetProjectPath(projectDco));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if project [{0}] exists", projectDco);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SynchronizeLibrary(ProjectDco projectDco, LibraryDco libraryDco)
        {
        }

        /// <summary>
        /// Returns null instead of a result object, so callers must allow for a null return from a
        /// local location.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SynchronizationResultDco SynchronizeProject(ProjectDco projectDco, Func<string, LibraryDco> getLibrary)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Undo(ProjectDco projectDco, IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Undo(ProjectDco projectDco, IEnumerable<string> filePaths)
        {
        }

        /// <summary>
        /// Serializes the project through ProjectDao and saves the XML to the path
        /// FileSystemPathDao gives, replacing any existing file there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void UpdateProjectConfig(ProjectDco projectDco)
        {
            try
            {
                string projectConfigPath = this.FileSystemPathDao.GetProjectConfigPath(projectDco);
                XDocument projectConfigXml = this.ProjectDao.SerializeProjectData(projectDco);
                projectConfigXml.Save(projectConfigPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating the project configuration for [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Returns true only after UpdateProjectConfig succeeds. On failure the error is logged
        /// twice, once inside UpdateProjectConfig and once here, and then rethrown, so false is
        /// never returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool TryAtomicCommitProjectConfig(ProjectDco projectDco)
        {
            try
            {
                this.UpdateProjectConfig(projectDco);
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "committing the project configuration for [{0}]", projectDco);
                throw;
            }
        }

        /// <summary>
        /// Works like UpdateProjectConfig, but serializes the library through LibraryDao and saves
        /// it to the library's config path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void UpdateLibraryConfig(ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                string libraryConfigPath = this.FileSystemPathDao.GetLibraryConfigPath(projectDco, libraryDco);
                XDocument libraryConfigXml = this.LibraryDao.SerializeLibraryData(libraryDco);
                libraryConfigXml.Save(libraryConfigPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating the library configuration for [{0}] in project [{1}]", libraryDco, projectDco);
                throw;
            }
        }

        /// <summary>
        /// The wrapper takes its snapshot of the project folder in its constructor, so a
        /// transaction must begin before any files are changed or those files will count as
        /// pre-existing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ILocationDaoTransaction BeginTransaction(ProjectDco projectDco)
        {
            return new TransactionWrapper(this, projectDco);
        }

        /// <summary>
        /// The folder's contents are purged first so that the folder is empty by the time
        /// RemoveDirectory is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DeleteLibrary(ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                string libraryDirectoryPath = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);

                this.FileSystemAccessService.PurgeDirectoryContents(libraryDirectoryPath, true, false);
                this.FileSystemAccessService.RemoveDirectory(libraryDirectoryPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deleting library " + libraryDco);
                throw;
            }
        }

        /// <summary>
        /// The destination DAO comes from the factory and is cast to FileLocationDao; any other
        /// location type makes this cast throw InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco, ILocationDaoFactory locationDaoFactory)
        {
            this.SynchronizeRemoteLibrary(libraryDco, destinationProjectDco, (FileLocationDao)locationDaoFactory.Create(destinationProjectDco.LocationDco, false));
        }

        /// <summary>
        /// Copies this location's published library folder into the destination project. Each
        /// change is reported to the destination DAO through its Add, Delete and CheckOut calls, so
        /// the destination location can record changes in its own way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco, FileLocationDao fileLocationDao)
        {
            string destinationLibraryPath = this.FileSystemPathDao.GetLibraryPath(destinationProjectDco, libraryDco);
            // Builds the same ".code" suffix that PublishLibrary adds, so the source path names
            // the folder that PublishLibrary wrote.
            string languageExtension = string.Empty;

            if (libraryDco.LocalizationCountryCode != null)
            {
                languageExtension = "." + libraryDco.LocalizationCountryCode;
            }

            // A new destination folder is created and registered with the destination DAO before
            // syncing, so the items added inside it have a registered parent.
            if (!this.FileSystemAccessService.DirectoryExists(destinationLibraryPath))
            {
                this.FileSystemAccessService.CreateDirectory(destinationLibraryPath);
                fileLocationDao.Add(destinationLibraryPath);
            }

            this.FileSystemAccessService.SynchronizeFolders(
                Path.Combine(this.LocationDco.LocalProjectPath, libraryDco.Name) + languageExtension,
                destinationLibraryPath,
                (source, destination) =>
                {
                    if (this.FileSystemAccessService.IsDirectory(source))
                    {
                        this.FileSystemAccessService.CreateDirectory(destination);
                    }
                    else
                    {
                        this.FileSystemAccessService.CopyFile(source, destination);
                    }

                    fileLocationDao.Add(destination);
                },
                fileLocationDao.Delete,
                (file, updatedFile) =>
                {
                    // Checks out the destination file before overwriting it with the newer copy.
                    fileLocationDao.CheckOut(file);
                    this.FileSystemAccessService.CopyFile(updatedFile, file);
                },
                path => libraryDco.LocalizationCountryCode != null || !path.StartsWith("Localization"));
        }

        /// <summary>
        /// keepDeletedFile is not read; this overload always renames the file in the same way as
        /// the public Delete.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override void Delete(string filePath, bool keepDeletedFile)
        {
            this.RenameDeletedFile(filePath);
        }

        /// <summary>
        /// CheckOut and Add are no-ops here, so the synchronization callbacks that call them on
        /// this DAO only copy files.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override void CheckOut(string filePath)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override void Add(string filePath)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Add(PersistencePathDetailsDco persistencePathDetailsDco)
        {

        }

        /// <summary>
        /// Both the old and the new paths are checked by GuardAgainstEditingReferencedLibraries
        /// before the file is moved, so a rename cannot move a file into or out of a guarded
        /// library.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Rename(PersistencePathDetailsDco oldPersistencePathDetailsDco, PersistencePathDetailsDco newPersistencePathDetailsDco)
        {
            try
            {
                this.GuardAgainstEditingReferencedLibraries(oldPersistencePathDetailsDco);
                this.GuardAgainstEditingReferencedLibraries(newPersistencePathDetailsDco);
                string oldFileName = oldPersistencePathDetailsDco.GetPersistencePath();
                string newFileName = newPersistencePathDetailsDco.GetPersistencePath();
                this.FileSystemAccessService.MoveFile(oldFileName, newFileName, false);
            }
            catch (Exception exception)
            {
                string filePath = ExceptionLogger.Try(() => oldPersistencePathDetailsDco.GetPersistencePath());
                ExceptionLogger.LogException(exception, "Error renaming file [{0}]", filePath);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CheckIn(PersistencePathDetailsDco persistencePathDetailsDco)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CheckIn(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos, string comment)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CreateProject(ProjectDco projectDco)
        {
            this.CreateProjectStructure(projectDco);
        }

        /// <summary>
        /// The folder or file is created at the destination first, and then it is registered
        /// through Add.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSynchronizedItem(string source, string destination)
        {
            if (this.FileSystemAccessService.IsDirectory(source))
            {
                this.FileSystemAccessService.CreateDirectory(destination);
            }
            else
            {
                this.FileSystemAccessService.CopyFile(source, destination);
            }

            this.Add(destination);
        }

        /// <summary>
        /// Folders are left in place, and only files are passed to Delete; for this class that
        /// means a rename instead of a removal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteSynchronizedItem(string item)
        {
            if (!this.FileSystemAccessService.IsDirectory(item))
            {
                this.Delete(item);
            }
        }

        /// <summary>
        /// The argument order matters: updatedFile is the newer source, and it is copied over file
        /// after file is checked out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSynchronizedFile(string file, string updatedFile)
        {
            this.CheckOut(file);
            this.FileSystemAccessService.CopyFile(updatedFile, file);
        }

        /// <summary>
        /// Reads the text through FileSystemAccessService instead of File, unlike
        /// LocateLibraryContainingModelWithId, and parses it as XML.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XDocument LoadXmlDocument(string path)
        {
            return XDocument.Parse(this.FileSystemAccessService.ReadAllText(path));
        }

        /// <summary>
        /// Provides rollback for the local disk by comparing the project folder's current entries
        /// against a snapshot of its entries taken when the transaction began.
        /// </summary>
        private class TransactionWrapper : ILocationDaoTransaction
        {
            /// <summary>
            /// Holds full paths exactly as EnumerateFileSystemEntries returns them, so later
            /// lookups must use the same path form.
            /// </summary>
            private readonly HashSet<string> filesBefore;
            private readonly LocalFileSystemLocationDao wrappedDao;
            private readonly ProjectDco projectDco;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public TransactionWrapper(LocalFileSystemLocationDao wrappedDao, ProjectDco projectDco)
            {
                this.wrappedDao = wrappedDao;
                this.projectDco = projectDco;
                string projectDirectoryPath = this.wrappedDao.FileSystemPathDao.GetProjectPath(projectDco);

                // If the project folder does not exist yet, the snapshot is empty, so a rollback
                // treats everything under that folder as new.
                if (this.wrappedDao.FileSystemAccessService.DirectoryExists(projectDirectoryPath))
                {
                    this.filesBefore = new HashSet<string>(this.wrappedDao.FileSystemAccessService.EnumerateFileSystemEntries(projectDirectoryPath, "*", true));
                }
                else
                {
                    this.filesBefore = new HashSet<string>();
                }
            }

            /// <summary>
            /// Changes are written to disk as they happen, so committing has nothing left to do.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Commit()
            {
            }

            /// <summary>
            /// Deletes new files, then empty folders from deepest to shallowest, then empty parent
            /// folders upward from the project folder. Files that existed before the transaction
            /// and were changed are not restored.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Rollback()
            {
                string projectDirectoryPath = this.wrappedDao.FileSystemPathDao.GetProjectPath(projectDco);
                // Entries are listed once, and the list is reused by both loops.
                List<string> filesAfter = this.wrappedDao.FileSystemAccessService.EnumerateFileSystemEntries(projectDirectoryPath, "*", true).ToList();

                foreach (string filePath in filesAfter)
                {
                    // Only files that are absent from the snapshot are deleted; folders are
                    // handled in the next loop.
                    if (!this.wrappedDao.FileSystemAccessService.IsDirectory(filePath) && !this.filesBefore.Contains(filePath))
                    {
                        this.wrappedDao.FileSystemAccessService.DeleteFile(filePath);
                    }
                }

                // Always loop through all longest path entries, including directories: if we got exception when deleting file/directory, we still continue with other entries
                foreach (string filePath in filesAfter.OrderByDescending(path => path.Length))
                {
                    // Sorting by path length puts children before their parents, so a folder
                    // emptied by deleting its children can be removed in the same pass. Any folder
                    // still holding entries throws IOException and is kept.
                    if (this.wrappedDao.FileSystemAccessService.IsDirectory(filePath))
                    {
                        try
                        {
                            // disable guard - we don't want exceptions from this method 
                            Directory.Delete(filePath);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }

                // Delete empty parent directories
                string currentDirectoryPath = projectDirectoryPath;

                // Starts at the project folder and moves one level up after each successful
                // delete, until it reaches a folder that still has entries.
                while (!this.wrappedDao.FileSystemAccessService.EnumerateFileSystemEntries(currentDirectoryPath, "*").Any())
                {
                    try
                    {
                        // disable guard - we don't want exceptions from this method
                        Directory.Delete(currentDirectoryPath);
                        // If the project folder was the last thing in its parent, the parent is
                        // also removed on the next pass of the loop.
                        currentDirectoryPath = Path.GetDirectoryName(currentDirectoryPath);
                    }
                    catch (IOException)
                    {
                        // stop trying: we have reached the first non-empty directory
                        break;
                    }
                }
            }
        }
    }
}
