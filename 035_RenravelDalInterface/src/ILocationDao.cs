namespace Renravel.Dal.Interface
{
    using System.Collections.Generic;
    using Renravel.Common.Configuration;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    /// <summary>
    /// Works against a project location that may be under version control. It creates, downloads,
    /// synchronizes and publishes projects and libraries, and it adds, checks in and out, renames,
    /// deletes and undoes items. It also reports pending changes and each item's version-control
    /// status. BeginTransaction returns an ILocationDaoTransaction, which the caller ends with
    /// Commit or Rollback.
    /// </summary>
    public interface ILocationDao
    {
        LocationAvailability Availability { get; }

        void Add(PersistencePathDetailsDco persistencePathDetailsDco);

        ILocationDaoTransaction BeginTransaction(ProjectDco projectDco);

        void CheckIn(PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>
        /// Checks in many items under one comment; the overload below does the same for raw file
        /// paths instead of path details.
        /// </summary>
        void CheckIn(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos, string comment);

        void CheckIn(IEnumerable<string> filePaths, string comment);

        void CheckOut(PersistencePathDetailsDco persistencePathDetailsDco);

        void CreateLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        void CreateProject(ProjectDco projectDco);

        void Delete(PersistencePathDetailsDco persistencePathDetailsDco);

        void DeleteLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        void DownloadProject(ProjectDco projectDco);

        void EnsureVersionControlConfigured(ProjectDco projectDco);

        IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(ProjectDco projectDco, LibraryDco libraryDco);

        void GetLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco);

        void GetLatestVersion(string filePath);

        IEnumerable<LibraryDco> GetLibraryData();

        int GetPendingChangeCount(ProjectDco projectDco, bool useCache);

        IEnumerable<ProjectDco> GetProjectData();

        VersionControlStatusInfo GetVersionControlStatus(PersistencePathDetailsDco persistencePathDetailsDco);

        /// <summary>
        /// Batch form of the status query; the result is a dictionary keyed by path details, so
        /// each status can be matched to its item.
        /// </summary>
        Dictionary<PersistencePathDetailsDco, VersionControlStatusInfo> GetVersionControlStatus(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos);

        /// <summary>
        /// IsLatestVersion has four overloads, which check one item, one file path, a whole project
        /// or one library of a project.
        /// </summary>
        bool IsLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco);

        bool IsLatestVersion(string filePath);

        bool IsLatestVersion(ProjectDco projectDco);

        bool IsLatestVersion(ProjectDco projectDco, LibraryDco libraryDco);

        bool IsModelUnderSourceControl(PersistencePathDetailsDco persistencePathDetailsDco);

        LibraryDco LocateLibraryContainingModelWithId(Renravel.Common.Identifiers.Identifier identifier);
        
        void PrepareProjectLoad(ProjectDco projectDco);

        bool ProjectExists(ProjectDco projectDco);

        void PublishLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        void Rename(PersistencePathDetailsDco oldPersistencePathDetailsDco, PersistencePathDetailsDco newPersistencePathDetailsDco);

        void SynchronizeLibrary(ProjectDco projectDco, LibraryDco libraryDco);

        /// <summary>
        /// Takes a lookup from string to LibraryDco for resolving libraries during the run, and
        /// returns the outcome as a SynchronizationResultDco rather than void like the
        /// library-level variants.
        /// </summary>
        SynchronizationResultDco SynchronizeProject(ProjectDco projectDco, System.Func<string, LibraryDco> getLibrary);

        /// <summary>
        /// Receives an ILocationDaoFactory, which creates further ILocationDao instances from a
        /// LocationDco.
        /// </summary>
        void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco, ILocationDaoFactory locationDaoFactory);

        /// <summary>
        /// Reports through its bool result whether the project configuration commit went through.
        /// </summary>
        bool TryAtomicCommitProjectConfig(ProjectDco projectDco);

        /// <summary>
        /// Undo comes in two overloads, both scoped to a project: one takes path details, the other
        /// raw file paths.
        /// </summary>
        void Undo(ProjectDco projectDco, IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos);

        void Undo(ProjectDco projectDco, IEnumerable<string> filePaths);

        void UpdateLibraryConfig(ProjectDco projectDco, LibraryDco libraryDco);

        void UpdateProjectConfig(ProjectDco projectDco);
        /// <summary>
        /// Answers for the project's items minus the excluded files, and hands back a user list as
        /// a string through the out parameter.
        /// </summary>
        bool AreAllItemsAvailableForCheckOut(ProjectDco projectDco, IEnumerable<string> excludedFiles, out string userList);
    }
}
