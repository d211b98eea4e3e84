/*
 * Abstract base for the places projects, libraries and their model files can be stored and
 * version-controlled. It declares the whole ILocationDao contract as abstract members for each
 * kind of location to implement. The only shared behaviour it adds is holding the injected
 * settings for subclasses and publishing FileChangedEvent notifications, one per file path, which
 * subclasses can raise through the two OnFileChanged helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    public abstract class LocationDao : ILocationDao
    {
        /// <summary>
        /// Set once in the constructor and exposed to subclasses only through the protected
        /// Settings property.
        /// </summary>
        private readonly ISettings m_Settings;

        protected ISettings Settings => m_Settings;

        protected LocationDao(ISettings settings)
        {
            m_Settings = settings;
        }

        /// <summary>
        /// Publishes a single event carrying the path and change type, with no filtering or
        /// de-duplication.
        /// </summary>
        protected void OnFileChanged(string filePath, FileChangeType fileChangeType)
        {
            FileChangedEvent.PublishEvent(new FileChangedEventData(filePath, fileChangeType));
        }

        /// <summary>
        /// Fans a batch out into one event per path, in enumeration order. An empty sequence
        /// publishes nothing, and a null sequence throws when the foreach starts.
        /// </summary>
        protected void OnFileChanged(IEnumerable<string> filePaths, FileChangeType fileChangeType)
        {
            foreach (string filePath in filePaths)
            {
                OnFileChanged(filePath, fileChangeType);
            }
        }

        public abstract void Add(PersistencePathDetailsDco persistencePathDetailsDco);

        public abstract void CheckIn(PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>
        /// Batch check-in in which one comment applies to every item in the sequence.
        /// </summary>
        public abstract void CheckIn(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos, string comment);

        /// <summary>
        /// Same batch check-in, but driven by raw file paths instead of path details objects.
        /// </summary>
        public abstract void CheckIn(IEnumerable<string> filePaths, string comment);

        public abstract void CheckOut(PersistencePathDetailsDco persistencePathDetailsDco);

        public abstract void CreateLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        public abstract void CreateProject(ProjectDco projectDco);

        public abstract void Delete(PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>
        /// Receives the location DAO factory, whose Create builds a DAO from a LocationDco,
        /// together with the destination project the library is synchronized into.
        /// </summary>
        public abstract void SynchronizeRemoteLibrary(
            LibraryDco libraryDco,
            ProjectDco destinationProjectDco,
            ILocationDaoFactory locationDaoFactory);

        public abstract void DownloadProject(ProjectDco projectDco);

        public abstract void EnsureVersionControlConfigured(ProjectDco projectDco);

        public abstract IEnumerable<LibraryDco> GetLibraryData();

        public abstract IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(
            ProjectDco projectDco,
            LibraryDco libraryDco);

        /// <summary>
        /// The useCache flag is passed through to each implementation, which decides what caching
        /// means for its own count.
        /// </summary>
        public abstract int GetPendingChangeCount(ProjectDco projectDco, bool useCache);

        public abstract IEnumerable<ProjectDco> GetProjectData();

        public abstract VersionControlStatusInfo GetVersionControlStatus(PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>
        /// Batch form of the status query, returning one entry keyed by each path details object.
        /// </summary>
        public abstract Dictionary<PersistencePathDetailsDco, VersionControlStatusInfo> GetVersionControlStatus(
            IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos);

        public abstract bool IsLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco);

        public abstract bool IsLatestVersion(string filePath);

        public abstract bool IsLatestVersion(ProjectDco projectDco);

        public abstract bool IsLatestVersion(ProjectDco projectDco, LibraryDco libraryDco);

        public abstract bool IsModelUnderSourceControl(PersistencePathDetailsDco persistencePathDetailsDco);

        public abstract LibraryDco LocateLibraryContainingModelWithId(Identifier identifier);

        public abstract void PrepareProjectLoad(ProjectDco projectDco);

        public abstract bool ProjectExists(ProjectDco projectDco);

        public abstract void PublishLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        public abstract void Rename(
            PersistencePathDetailsDco oldPersistencePathDetailsDco,
            PersistencePathDetailsDco newPersistencePathDetailsDco);

        public abstract void SynchronizeLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        /// <summary>
        /// The getLibrary callback lets an implementation map a string to a LibraryDco while
        /// synchronizing, and the result is reported in a SynchronizationResultDco.
        /// </summary>
        public abstract SynchronizationResultDco SynchronizeProject(
            ProjectDco projectDco,
            Func<string, LibraryDco> getLibrary);

        public abstract void Undo(ProjectDco projectDco, IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos);

        public abstract void Undo(ProjectDco projectDco, IEnumerable<string> filePaths);

        public abstract void UpdateProjectConfig(ProjectDco projectDco);

        public abstract void UpdateLibraryConfig(ProjectDco projectDco, LibraryDco libraryDco);

        /// <summary>
        /// Reports the outcome of the config commit as a boolean rather than through the return of
        /// other data.
        /// </summary>
        public abstract bool TryAtomicCommitProjectConfig(ProjectDco projectDco);

        public abstract void DeleteLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        /// <summary>
        /// Each subclass reports its own availability as a read-only property.
        /// </summary>
        public abstract LocationAvailability Availability { get; }

        /// <summary>
        /// Opens a transaction object scoped to one project, returned as an
        /// ILocationDaoTransaction.
        /// </summary>
        public abstract ILocationDaoTransaction BeginTransaction(ProjectDco projectDco);

        /// <summary>
        /// Gets the latest version of the specified file
        /// </summary>
        /// <param name="persistencePathDetailsDco">The model path component details</param>
        public abstract void GetLatestVersion(
            PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>Gets the latest version of the specified file.</summary>
        /// <param name="filePath">The fully-qualified file path</param>
        public abstract void GetLatestVersion(string filePath);

        /// <summary>
        /// Determines whether all models and components contained in the specified project or library are available for check out
        /// </summary>
        /// <param name="projectDco">The data carrier object for the project</param>
        /// <param name="excludedFiles">The files to exclude from the scan</param>
        /// <param name="userList">The list of users with models checked out</param>
        /// <returns><c>true</c> if all project or library files are available for check out; otherwise <c>false</c>.</returns>
        public abstract bool AreAllItemsAvailableForCheckOut(
            ProjectDco projectDco,
            IEnumerable<string> excludedFiles,
            out string userList);
    }
}
