/*
 * Routes project, library and version-control work to a location DAO. Most public methods resolve
 * an ILocationDao from the project's LocationDco and forward the call. On failure they log a
 * context message through ExceptionLogger and rethrow the original exception. Every DAO lookup
 * also publishes that DAO's availability as an event. The only state shared between calls is
 * _transaction, which BeginTransaction sets and commit, rollback or discard clears. Configuration
 * edits change the in-memory ProjectDco and then persist it, while the TryUpdate methods stage
 * edits on a clone and copy them back only after an atomic commit succeeds.
 */
namespace MiriRa.Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Configuration;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Configuration;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Analysis;
    using BoundedContext;
    using MiriRa.Common;
    using Entity;
    using Events;
    using View;
    using Utility;

    /// <summary>
    /// Service responsible for performing all project-related functionality
    /// </summary>
    [Singleton]
    public class ProjectLocationService : IProjectLocationService
    {
        /// <summary>
        /// Used only by PrepareProjectLoad, to find where a project's config file and library
        /// workspace should be on disk.
        /// </summary>
        private readonly IFileSystemPathDao _fileSystemPathDao;
        private static readonly Regex RenravelMinorVersionRegex = new Regex(@"(\d+\.\d+\.\d+)");
        private static readonly Regex RenravelVersionRegex = new Regex(@"(\d+\.\d+\.\d+\.\d+)");

        /// <summary>
        /// The <see cref="ILocationDaoFactory"/> for interacting with locations.
        /// </summary>
        protected readonly ILocationDaoFactory _locationDaoFactory;

        /// <summary>
        /// The <see cref="ILocationDaoTransaction"/> for getting the active transaction. 
        /// </summary>
        private ILocationDaoTransaction _transaction;

        /// <summary>
        /// The current.
        /// </summary>
        public static IProjectLocationService Current
        {
            get
            {
                // Resolves the registered singleton from ServiceFactory on every access instead of
                // caching it in a field, so callers get whatever the factory holds at that moment.
                return ServiceFactory.Current.GetSingleton<IProjectLocationService>();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectLocationService"/> class.
        /// </summary>
        /// <param name="locationDaoFactory">
        /// The location dao factory
        /// </param>
        /// <param name="fileSystemPathDao">
        /// Service for getting path information for projects and libraries
        /// </param>
        public ProjectLocationService(ILocationDaoFactory locationDaoFactory, IFileSystemPathDao fileSystemPathDao)
        {
            // Both dependencies are stored as given and no location DAO is created here; the
            // factory is consulted lazily on each GetLocationDao call.
            this._locationDaoFactory = locationDaoFactory;
            this._fileSystemPathDao = fileSystemPathDao;
        }

        /// <summary>
        /// Loads the locations managed by the project location service.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{LocationDco}"/> corresponding to the inventory of applicable project locations.
        /// </returns>
        public IEnumerable<LocationDco> LoadProjectLocations()
        {
            // Reads locations straight from Settings rather than through a DAO, converting each
            // configured entry with LocationDco.FromLocationSettings.
            try
            {
                // delegate to the data access layer to retrieve all the projects from the locations
                if (Settings.Current.ProjectLocations != null) 
                {
                    // The Select is deferred, so each conversion runs when the caller enumerates
                    // the result, and an error raised there surfaces outside this try block and
                    // its logging.
                    return Settings.Current.ProjectLocations.Select(LocationDco.FromLocationSettings);
                }
                else
                {
                    // A missing ProjectLocations setting yields an empty sequence instead of null,
                    // so callers can enumerate the result without a null check.
                    return Enumerable.Empty<LocationDco>();
                }
            }
            catch (Exception ex)
            {
                // Logs with a context phrase and rethrows with a bare throw, so the caller still
                // sees the original exception type and stack trace; the public methods below
                // follow the same pattern.
                ExceptionLogger.LogException(ex, "loading project locations");
                throw;
            }
        }

        /// <summary>
        /// Asks the DAO for the given location to list its projects; obtaining that DAO also
        /// publishes the location's current availability.
        /// </summary>
        public IEnumerable<ProjectDco> LoadProjects(LocationDco locationDco)
        {
            try
            {
                // delegate to the data access layer to retrieve all the projects from the locations
                var locationDao = this.GetLocationDao(locationDco);
                return locationDao.GetProjectData();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading projects from location [{0}]", locationDco);
                throw;
            }
        }

        /// <summary>
        /// Fetches a project from its location only when the local copy looks incomplete, checking
        /// the disk first so no DAO is touched when both the config file and the library workspace
        /// are present.
        /// </summary>
        public void PrepareProjectLoad(ProjectDco projectDco)
        {
            try
            {
                // need to handle case where project was not located in project data dao
                // and needs to be gotten from repository
                var projectConfigFilePath = this._fileSystemPathDao.GetProjectConfigPath(projectDco);

                var libraryWorkspacePath = this._fileSystemPathDao.GetLibraryBasePath(projectDco);
                // Either a missing project config file or a missing library workspace directory
                // triggers the fetch; the location is left alone only when both exist.
                if (!FileSystemAccessService.Current.FileExists(projectConfigFilePath) ||
                    !FileSystemAccessService.Current.DirectoryExists(libraryWorkspacePath))
                {
                    // get latest version of project and associated libraries
                    var locationDao = this.GetLocationDao(projectDco);
                    // The DAO is created only on this branch, so the availability event is
                    // published only when a fetch is actually needed.
                    locationDao.PrepareProjectLoad(projectDco);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "preparing project [{0}] for load", projectDco);
                throw;
            }
        }

        public void EnsureVersionControlConfigured(IProjectDefinition projectDefinition)
        {
            try
            {
                // Both the DAO lookup and the DAO call use the definition's own ProjectDco, so its
                // LocationDco decides which location is configured.
                var locationDao = this.GetLocationDao(projectDefinition.ProjectDco);
                locationDao.EnsureVersionControlConfigured(projectDefinition.ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "ensuring version control is configured for project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload for projects without an implementation library. Passing null makes
        /// the partial aggregate check in the full overload false, so only the project config is
        /// written and the libraries imported. A failure is logged by both this method and the
        /// overload it calls, so one error appears twice.
        /// </summary>
        public void CreateProject(LocationDco locationDco, IProjectDefinition projectDefinition, List<LibraryDco> referenceLibraries)
        {
            try
            {
                this.CreateProject(locationDco, projectDefinition, null, referenceLibraries);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating project [{0}] in location [{1}]", projectDefinition, locationDco);
                throw;
            }
        }

        /// <summary>
        /// Creation order matters here. The implementation library is created before the project
        /// config so its Id can be stored in the config that CreateProject writes. Reference
        /// libraries are imported only after the project itself exists.
        /// </summary>
        public void CreateProject(LocationDco locationDco, IProjectDefinition projectDefinition, LibraryDco implementationLibrary, List<LibraryDco> referenceLibraries)
        {
            try
            {
                var projectDco = projectDefinition.ProjectDco;
                var locationDao = this.GetLocationDao(locationDco);

                // True only when an implementation library is supplied and both the project and
                // that library are of Implementation type. For example, an Implementation project
                // given a library of another type skips library creation and leaves
                // ImplementationLibraryId unset.
                var isPartialAggregateProject = implementationLibrary != null && 
                    projectDco.ProjectType == ProjectType.Implementation && 
                    implementationLibrary.LibraryType == LibraryType.Implementation;

                // The location is stamped on the project before any DAO write, so the persisted
                // configuration records the location the project lives in.
                projectDco.LocationDco = locationDco;

                // only top level libraries are referenced by the project
                projectDco.ReferencedLibraryIds = referenceLibraries.Where(referencedLibrary => referencedLibrary.ParentLibraryId == null).Select(referencedLibrary => referencedLibrary.Id);

                if (isPartialAggregateProject)
                {
                    // create the implementation library
                    locationDao.CreateLibrary(projectDco, implementationLibrary);
                    // set the implementation library in the project configuration
                    projectDco.ImplementationLibraryId = implementationLibrary.Id;
                }

                // create the project configuration
                locationDao.CreateProject(projectDco);

                // import each of the reference libraries
                foreach (var referenceLibrary in referenceLibraries)
                {
                    // Every reference library is imported, including child libraries that were
                    // left out of ReferencedLibraryIds. A failure partway through leaves the
                    // project config and any earlier imports in place.
                    LibraryRepositoryService.Current.ImportLibrary(referenceLibrary, projectDefinition);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating project [{0}] in location [{1}]", projectDefinition, locationDco);
                throw;
            }
        }

        /// <summary>
        /// Opens a DAO transaction for the project and holds it in _transaction, where the commit,
        /// rollback and discard methods later act on it.
        /// </summary>
        public void BeginTransaction(IProjectDefinition projectDefinition)
        {
            try
            {
                // ensure that we do not already have a transaction
                Guard.State(this._transaction != null, "A transaction already exists.");

                // Resolves the DAO from the definition's LocationDco directly, where most methods
                // here go through its ProjectDco.
                var dao = this.GetLocationDao(projectDefinition.LocationDco);

                // start a data access layer transaction for the current project
                this._transaction = dao.BeginTransaction(projectDefinition.ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "starting transaction for project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Drops the held transaction without calling Commit or Rollback on it, which leaves the
        /// service free to begin another transaction.
        /// </summary>
        public void DiscardTransaction()
        {
            try
            {
                // ensure that we have a transaction
                Guard.State(this._transaction == null, "A transaction does not exists.");

                //don't commit, set to null, which will cause gc to collect
                this._transaction = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "discarding the current transaction");
                throw;
            }
        }

        public bool DoesProjectMinorVersionMatchRenravelVersion(string projectVersion)
        {
            try
            {
                return this.ExtractRenravelMinorVersionWithoutBuildNumber(projectVersion) == this.ExtractRenravelMinorVersionWithoutBuildNumber(Settings.Current.RenravelVersion);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error determining Renravel Version");
                throw;
            }
        }

        public bool DoRenravelMinorVersionsMatch(string renravelVersion1, string renravelVersion2)
        {
            try
            {
                // Uses the same three-part comparison for two arbitrary strings. A string with no
                // three-part number is compared whole, so "dev" equals "dev" but not "4.2.1".
                return this.ExtractRenravelMinorVersionWithoutBuildNumber(renravelVersion1) == this.ExtractRenravelMinorVersionWithoutBuildNumber(renravelVersion2);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error determining Renravel Version");
                throw;
            }
        }

        public bool DoRenravelVersionsMatch(string renravelVersion1, string renravelVersion2)
        {
            try
            {
                return this.ExtractRenravelVersionWithoutBuildNumber(renravelVersion1) == this.ExtractRenravelVersionWithoutBuildNumber(renravelVersion2);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error determining Renravel Version");
                throw;
            }
        }

        /// <summary>
        /// The field is cleared only after Commit returns, so if Commit throws the transaction is
        /// still held and TryRollbackTransaction can roll it back.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                // ensure that we have a transaction
                Guard.State(this._transaction == null, "A transaction does not exists.");

                // commit the current transaction
                this._transaction.Commit();
                // Clearing the field lets a later BeginTransaction open a new transaction.
                this._transaction = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "committing the current transaction");
                throw;
            }
        }

        /// <summary>
        /// Unlike RollbackTransaction, having no transaction here is not an error, which suits
        /// cleanup paths; a Rollback that throws is still logged and rethrown.
        /// </summary>
        public void TryRollbackTransaction()
        {
            try
            {
                // try to roll back the current transaction
                if (this._transaction != null)
                {
                    this._transaction.Rollback();
                    // Cleared only after Rollback returns, so a throwing Rollback keeps the
                    // transaction held.
                    this._transaction = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "attempting to roll back the current transaction");
                throw;
            }
        }

        /// <summary>
        /// Follows CommitTransaction's order: the DAO rollback runs first, and the field is cleared
        /// only once it succeeds.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                // ensure that we have a transaction
                Guard.State(this._transaction == null, "A transaction does not exists.");

                // roll back the current transaction
                this._transaction.Rollback();
                this._transaction = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "rolling back the current transaction");
                throw;
            }
        }

        /// <summary>
        /// Refreshes a single component by passing its PersistencePathDetails to the DAO; the
        /// string overload below does the same for a raw file path.
        /// </summary>
        public void GetLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.GetLatestVersion(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the latest version of [{0}] in project [{1}", editableComponent, projectDefinition);
                throw;
            }
        }

        public void GetLatestVersion(IProjectDefinition projectDefinition, string filePath)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.GetLatestVersion(filePath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the latest version of [{0}] in project [{1}", filePath, projectDefinition);
                throw;
            }
        }

        public int GetPendingChangeCount(IProjectDefinition projectDefinition, bool useCache)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // The useCache flag is passed through unchanged to the DAO together with the
                // project's ProjectDco.
                return dao.GetPendingChangeCount(projectDefinition.ProjectDco, useCache);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting count of pending changes for project [{0}]", projectDefinition);
                throw;
            }
        }

        public IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(IProjectDefinition projectDefinition, LibraryDco libraryDco)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // The LibraryDco is passed to the DAO alongside the project, so the query covers
                // the components of that one library.
                return dao.GetComponentsWithPendingChanges(projectDefinition.ProjectDco, libraryDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting components with pending changes for library [{0}] in project [{1}]", libraryDco, projectDefinition);
                throw;
            }
        }

        public void SynchronizeLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.SynchronizeLibrary(projectDefinition.ProjectDco, libraryDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "synchronizing library [{0}] in project [{1}]", libraryDco, projectDefinition);
                throw;
            }
        }

        public void Undo(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents)
        {
            try
            {
                // Component paths are materialized with ToList before the DAO is resolved, so the
                // caller's sequence is enumerated once and in full before any DAO work starts.
                var persistencePaths = persistableComponents.Select(persistableComponent => persistableComponent.PersistencePathDetails).ToList();
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.Undo(projectDefinition.ProjectDco, persistencePaths);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "undoing changes for the specified components in project [{0}]", projectDefinition);
                throw;
            }
        }

        public void Undo(IProjectDefinition projectDefinition, IEnumerable<String> filePaths)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // This file-path variant passes the caller's sequence to the DAO as is, without
                // materializing it first.
                dao.Undo(projectDefinition.ProjectDco, filePaths);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "undoing changes for the specified components in project [{0}]", projectDefinition);
                throw;
            }
        }

        public void CheckIn(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents, string comment)
        {
            try
            {
                // All listed components go to the DAO in one CheckIn call that shares a single
                // comment.
                var persistencePaths = persistableComponents.Select(persistableComponent => persistableComponent.PersistencePathDetails).ToList();
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.CheckIn(persistencePaths, comment);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking in changes to the specified components in project [{0}]", projectDefinition);
                throw;
            }
        }

        public void CheckIn(IProjectDefinition projectDefinition, IEnumerable<string> filePaths, string comment)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.CheckIn(filePaths, comment);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking in changes to the specified files in project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Single-component check-in sends only the persistence path; no comment text reaches the
        /// DAO.
        /// </summary>
        public void CheckIn(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.CheckIn(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking in changes to [{0}] in project [{1}]", editableComponent, projectDefinition);
                throw;
            }
        }

        public void CheckOut(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // CheckOut, and Add and Delete below it, each act on one component's
                // PersistencePathDetails and differ only in the DAO call they make and their log
                // text.
                dao.CheckOut(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking out [{0}] in project [{1}]", editableComponent, projectDefinition);
                throw;
            }
        }

        public void Add(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.Add(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding [{0}] to project [{1}]", editableComponent, projectDefinition);
                throw;
            }
        }

        public void Delete(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.Delete(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting [{0}] from project [{1}]", editableComponent, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// The IsLatestVersion overloads cover a component, a file path, the whole project and one
        /// library; each one picks the matching DAO overload.
        /// </summary>
        public bool IsLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                return dao.IsLatestVersion(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] in project [{1}] is the latest version", editableComponent, projectDefinition);
                throw;
            }
        }

        public bool IsLatestVersion(IProjectDefinition projectDefinition, string filePath)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                return dao.IsLatestVersion(filePath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] in project [{1}] is the latest version", filePath, projectDefinition);
                throw;
            }
        }

        public bool IsLatestVersion(IProjectDefinition projectDefinition)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                return dao.IsLatestVersion(projectDefinition.ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether the project [{0}] is the latest version", projectDefinition);
                throw;
            }
        }

        public bool IsLatestVersion(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                return dao.IsLatestVersion(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether library [{0}] in project [{1}] is the latest version", libraryDefinition, projectDefinition);
                throw;
            }
        }

        public VersionControlStatusInfo GetVersionControlStatusInfo(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                // A null component returns null before any DAO is created, so no availability
                // event is published in that case.
                if (editableComponent == null)
                {
                    return null;
                }

                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                return dao.GetVersionControlStatus(editableComponent.PersistencePathDetails);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting version control status of [{0}] in project [{1}]", editableComponent, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Builds a map from path details to components, so the DAO can be queried in one batch and
        /// its results mapped back to components. ToDictionary throws if two components have equal
        /// PersistencePathDetails. The lookup back into the map throws if the DAO returns a key
        /// that was not passed in. Components the DAO leaves out are simply absent from the result.
        /// </summary>
        public Dictionary<IEditableComponent, VersionControlStatusInfo> GetVersionControlStatusInfo(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents)
        {
            try
            {
                // get the dao
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);

                // remember which PersistencePathDetailsDco belong to which IEditableComponent
                var inventory = persistableComponents.ToDictionary(x => x.PersistencePathDetails, y => y);

                // retrieve the version control statuses
                return dao.GetVersionControlStatus(inventory.Keys)
                    .ToDictionary(statusEntry => inventory[statusEntry.Key], statusEntry => statusEntry.Value);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting version control statuses for the given components in project [{0}]", projectDefinition);
                throw;
            }
        }

        public Dictionary<IEditableComponent, VersionControlStatus> GetVersionControlStatuses(IProjectDefinition projectDefinition, IEnumerable<IEditableComponent> persistableComponents)
        {
            try
            {
                // Reduces each status info to its VersionControlStatus, reusing the batch lookup
                // above, so its key rules apply here as well; a failure is logged by both methods.
                return this.GetVersionControlStatusInfo(projectDefinition, persistableComponents)
                    .ToDictionary(entry => entry.Key, entry => entry.Value.VersionControlStatus);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting version control statuses for the given components in project [{0}]", projectDefinition);
                throw;
            }
        }

        public void Move(IProjectDefinition projectDefinition, IEditableComponent editableComponent, LibraryDco libraryDco)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                var oldPersistencePathDetailsDco = editableComponent.PersistencePathDetails;
                var newPersistencePathDetailsDco = editableComponent.PersistencePathDetails;
                newPersistencePathDetailsDco.LibraryDco = libraryDco;

                dao.Rename(oldPersistencePathDetailsDco, newPersistencePathDetailsDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "moving [{0}] to library [{1}] in project [{2}]", editableComponent, libraryDco, projectDefinition);
                throw;
            }
        }

        public void Rename(IProjectDefinition projectDefinition, PersistencePathDetailsDco oldPersistencePathDetailsDco, PersistencePathDetailsDco newPersistencePathDetailsDco)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                dao.Rename(oldPersistencePathDetailsDco, newPersistencePathDetailsDco);
            }
            catch (Exception ex)
            {
                // The log message formats both details through GetPersistencePath, so it shows the
                // resolved paths rather than the objects themselves.
                ExceptionLogger.LogException(ex, "renaming [{0}] to [{1}] in project [{2}]", oldPersistencePathDetailsDco.GetPersistencePath(), newPersistencePathDetailsDco.GetPersistencePath(), projectDefinition);
                throw;
            }
        }

        public SynchronizationResultDco SynchronizeProject(IProjectDefinition projectDefinition)
        {
            try
            {
                // The DAO receives a callback that maps a file path to its owning library, so it
                // can attribute files without reading project definitions. The callback captures
                // projectDefinition and returns null for files under no library.
                var locationDao = this.GetLocationDao(projectDefinition.ProjectDco);

                // local project helper function
                Func<string, LibraryDco> getLibraryDco = file => this.FindLibraryDcoBasedOnPath(file, projectDefinition);

                // ask the location DAO to synchronize the project
                var result = locationDao.SynchronizeProject(projectDefinition.ProjectDco, getLibraryDco);
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "synchronizing project [{0}]", projectDefinition);
                throw;
            }
        }

        public bool ProjectExists(IProjectDefinition project)
        {
            try
            {
                var locationDao = this.GetLocationDao(project.ProjectDco);
                // Existence is decided by the DAO for the project's location, not by the local
                // files that PrepareProjectLoad checks.
                return locationDao.ProjectExists(project.ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether project [{0}] exists", project);
                throw;
            }
        }

        /// <summary>
        /// Attaches the library to the project config before creating it, and reverses that
        /// attachment if creation fails. When the reversing config update succeeds, a failed
        /// creation leaves no attached id behind.
        /// </summary>
        public void CreateLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco)
        {
            try
            {
                var projectDco = projectDefinition.ProjectDco;
                var dao = this.GetLocationDao(projectDco);

                try
                {
                    //Don't attach localization libraries to the project
                    if (libraryDco.LocalizationCountryCode.IsNullOrEmpty())
                    {
                        // Libraries with a LocalizationCountryCode are created but never attached,
                        // and the same check guards the undo. Union keeps the list free of
                        // duplicates, so [a, b] plus b stays [a, b].
                        projectDco.AttachedLibraryIds = projectDco.AttachedLibraryIds.Union(
                            new[] {libraryDco.Id}).ToList();
                        dao.UpdateProjectConfig(projectDco);
                    }

                    // Runs after the config update; if it throws, the catch below reverses the
                    // attachment.
                    dao.CreateLibrary(projectDco, libraryDco);
                }
                catch (Exception)
                {
                    // remove the attached library entry if there was a problem creating the library
                    if (libraryDco.LocalizationCountryCode.IsNullOrEmpty())
                    {
                        // Removes every occurrence of the id and persists the config again. If
                        // this update throws, its exception replaces the original one.
                        projectDco.AttachedLibraryIds = projectDco.AttachedLibraryIds.Where(
                            identifier => identifier != libraryDco.Id).ToList();
                        dao.UpdateProjectConfig(projectDco);
                    }

                    // Rethrows so the outer handler logs the failure once, with both library and
                    // project context.
                    throw;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating library [{0}] in project [{1}]", libraryDco, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removal happens in a fixed order. The project config goes first, then the in-memory
        /// parent localization entry, then implementation extensions that came from the library,
        /// and the library files last.
        /// </summary>
        public void DeleteLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco, IOperatingContext operatingContext)
        {
            try
            {
                var projectDco = projectDefinition.ProjectDco;
                var dao = this.GetLocationDao(projectDco);

                // remove the attached library from the project
                projectDco.AttachedLibraryIds = projectDco.AttachedLibraryIds.Except(new[] { libraryDco.Id }).ToList();
                // Both the attached and the referenced lists lose the id. Except also drops
                // duplicates among the remaining ids, so [a, b, a, c] minus c becomes [a, b].
                projectDco.ReferencedLibraryIds = projectDco.ReferencedLibraryIds.Except(new[] { libraryDco.Id }).ToList();
                // Persisted before any extension removal or file deletion, so a later failure
                // leaves the library detached in the config while its files remain.
                dao.UpdateProjectConfig(projectDco);

                // If localization library, need to remove from it's parent    
                if (libraryDco.ParentLibraryId != null)
                {
                    // Find the parent library
                    projectDefinition.Libraries.FirstOrDefault(libraryDefinition => libraryDefinition.Id == libraryDco.ParentLibraryId).IfNotNull(library =>
                        library.LocalizationLibraries.Remove(libraryDco.LocalizationCountryCode));
                }

                // For Implementation projects, extended entities and view element packs whose
                // MergedFrom library is this one are removed from the implementation library
                // through ImplementationManagementService before the files are deleted.
                if (projectDefinition.ProjectType == ProjectType.Implementation)
                {
                    // remove reference to custom entities and view elements from the implementation library
                    var entities = projectDefinition.ImplementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().Where(
                        entity => entity.MergedFrom.LibraryDefinition.Id == libraryDco.Id);
                    ImplementationManagementService.Current.RemoveExtensions(projectDefinition.ImplementationLibrary, entities, projectDefinition, operatingContext);

                    var elementPacks = projectDefinition.ImplementationLibrary.ViewElementPackDefinitions.OfType<IExtendedViewElementPackDefinition>().Where(
                        elementPack => elementPack.MergedFrom.LibraryDefinition.Id == libraryDco.Id);
                    ImplementationManagementService.Current.RemoveExtensions(projectDefinition.ImplementationLibrary, elementPacks, projectDefinition, operatingContext);
                }

                // delete the library file
                dao.DeleteLibrary(projectDco, libraryDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting library [{0}] from project [{1}]", libraryDco, projectDefinition);
                throw;
            }
        }

        public void ImportLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco)
        {
            try
            {
                var projectDco = projectDefinition.ProjectDco;
                // Imports first and updates the config only afterwards, so a failed import leaves
                // the project config untouched.
                LibraryRepositoryService.Current.ImportLibrary(libraryDco, projectDefinition);

                var locationDao = this.GetLocationDao(projectDco);

                // Only add top level libraries to the project
                // sub-levels will be taken care of in the layering
                if (libraryDco.ParentLibraryId == null)
                {
                    // add the library to the referenced library collection in the project configuration
                    projectDco.ReferencedLibraryIds = projectDco.ReferencedLibraryIds.Union(
                        new[] { libraryDco.Id }).ToList();
                    // Only top-level libraries are recorded, and Union keeps an id that is already
                    // referenced from being added twice.
                    locationDao.UpdateProjectConfig(projectDco);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "importing library [{0}] into project [{1}]", libraryDco, projectDefinition);
                throw;
            }
        }

        public void UpdateProjectConfiguration(IProjectDefinition projectDefinition)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // Writes the current in-memory project config straight through the DAO, with no
                // staging on a clone and no rollback.
                dao.UpdateProjectConfig(projectDefinition.ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating configuration for project [{0}]", projectDefinition);
                throw;
            }
        }

        public void UpdateLibraryConfiguration(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // Writes the library's LibraryDco through the DAO, with the project's ProjectDco
                // telling it which project the library belongs to.
                dao.UpdateLibraryConfig(projectDefinition.ProjectDco, libraryDefinition.LibraryDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating configuration for library [{0}] in project [{1}]", libraryDefinition, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Applies the modifications to a clone, commits the clone atomically, and copies it back
        /// to the live ProjectDco only when the commit reports success. After a false result or an
        /// exception, the live project is as it was before.
        /// </summary>
        public bool TryUpdateProjectSettings(IProjectDefinition projectDefinition, ProjectDco modifiedProjectDco)
        {
            try
            {
                var result = false;
                // Cloning keeps the live ProjectDco unchanged until the commit result is known.
                var previousProjectDco = projectDefinition.ProjectDco.Clone() as ProjectDco;
                previousProjectDco.UpdateFrom(modifiedProjectDco);
                try
                {
                    // The DAO is resolved from the clone after UpdateFrom has run, so it uses the
                    // clone's LocationDco.
                    var dao = this.GetLocationDao(previousProjectDco);
                    // if the save succeeds, then the repository and the data transfer object are in alignment
                    result = dao.TryAtomicCommitProjectConfig(previousProjectDco);
                }
                finally
                {
                    // The result is still false if the commit threw, so this finally block copies
                    // changes back only after a reported success.
                    if (result)
                    {
                        projectDefinition.ProjectDco.UpdateFrom(previousProjectDco);
                        // The identity token setting is refreshed from the updated ProjectDco only
                        // when it already holds a token; a null token stays null.
                        if (projectDefinition.IdentityTokenSetting.IdentityTokenDco != null)
                        {
                            projectDefinition.IdentityTokenSetting.IdentityTokenDco.UpdateFrom(projectDefinition.ProjectDco.IdentityTokenDco);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "error performing atomic update for project settings");
                throw;
            }
        }

        public bool TryUpdateProjectDeploymentEnvironments(IProjectDefinition projectDefinition, IEnumerable<DeploymentEnvironment> deploymentEnvironments)
        {
            try
            {
                var result = false;
                // Follows the same clone, commit and copy-back steps as TryUpdateProjectSettings,
                // but only Environments is replaced on the clone.
                var previousProjectDco = projectDefinition.ProjectDco.Clone() as ProjectDco;
                previousProjectDco.Environments = deploymentEnvironments;
                try
                {
                    var dao = this.GetLocationDao(previousProjectDco);
                    // if the save succeeds, then the repository and the data transfer object are in alignment
                    result = dao.TryAtomicCommitProjectConfig(previousProjectDco);
                }
                finally
                {
                    if (result)
                    {
                        projectDefinition.ProjectDco.UpdateFrom(previousProjectDco);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "error performing atomic update for project environments");
                throw;
            }
        }

        public LocationAvailability GetVersionControlConnectionStatus(IProjectDefinition projectDefinition)
        {
            try
            {
                var dao = this.GetLocationDao(projectDefinition.ProjectDco);
                // Returns the availability of the DAO just obtained, which GetLocationDao has also
                // published as an event.
                return dao.Availability;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "error getting the version control connection status");
                throw;
            }
        }

        /// <summary>
        /// Creates a <see cref="ILocationDao"/> which persists the data for a given <see cref="LocationDco"/>
        /// </summary>
        /// <param name="locationDco">The <see cref="LocationDco"/> describing the location you want to open.</param>
        /// <returns>
        /// A <see cref="ILocationDao"/> object that should be used to persist data regarding the given location.
        /// </returns>
        protected virtual ILocationDao GetLocationDao(LocationDco locationDco)
        {
            // The factory is asked for a DAO on every call, and this service does not cache the
            // result.
            var locationDao = this._locationDaoFactory.Create(locationDco);
            // Publishing here means every public method that touches a location also reports its
            // availability, even read-only queries. Subscribers therefore receive repeated events
            // that may carry unchanged values.
            LocationAvailabilityChangeEvent.PublishEvent(new LocationAvailabilityChangeEventData(locationDao.Availability));
            return locationDao;
        }

        public bool AreAllItemsAvailableForCheckOut(IProjectDefinition projectDefinition, IEnumerable<String> excludedFiles, out String userList)
        {
            try
            {
                // The excluded files are passed to the DAO with the project, and userList is
                // filled by the DAO through the out parameter.
                return this.GetLocationDao(projectDefinition.ProjectDco).AreAllItemsAvailableForCheckOut(projectDefinition.ProjectDco, excludedFiles, out userList);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] is available for edit", projectDefinition);
                throw;
            }
        }

        public bool AreAllItemsAvailableForCheckOut(IProjectDefinition projectDefinition)
        {
            try
            {
                string userList;
                // Checks with no exclusions and discards the user list; a failure here is logged
                // twice, once by each overload.
                return AreAllItemsAvailableForCheckOut(projectDefinition, Enumerable.Empty<String>(), out userList);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether [{0}] is available for edit", projectDefinition);
                throw;
            }
        }

        #region Private Methods
        /// <summary>
        /// Creates a <see cref="ILocationDao"/> for the location of the given project.
        /// </summary>
        /// <param name="projectDco">The project whose location is opened.</param>
        /// <returns>The <see cref="ILocationDao"/> for the project's location.</returns>
        private ILocationDao GetLocationDao(ProjectDco projectDco)
        {
            // Routes through the virtual overload, so subclass overrides and the availability
            // event also apply to lookups made from a project.
            return this.GetLocationDao(projectDco.LocationDco);
        }

        /// <summary>
        /// Locates the LibraryDco corresponding to the given file by prepending the required
        /// path information and then finding the ILibraryDefinition (if any) that matches the
        /// path of the file. Direct access to the DAO layer prohibited.
        /// </summary>
        /// <param name="file">Logical path to the desired file</param>
        /// <param name="projectDefinition">Project where the library
        /// can be looked up</param>
        /// <returns>LibraryDco or null if no corresponding LibraryDco was found</returns>
        private LibraryDco FindLibraryDcoBasedOnPath(string file, IProjectDefinition projectDefinition)
        {
            // check to see which ILibraryDefinition's path is the beginning of
            // the current file's path
            var libraryDefinition =
                projectDefinition.Libraries.FirstOrDefault(
                    library => file.StartsWith(FileSystemPathService.Current.GetLibraryPath(projectDefinition, library)));

            // now we can return the appropriate LibraryDco
            return libraryDefinition == null ? null : libraryDefinition.LibraryDco;
        }

        #endregion

        #region Version methods

        public string ExtractRenravelMinorVersionWithoutBuildNumber(string renravelVersion)
        {
            try
            {
                var match = RenravelMinorVersionRegex.Match(renravelVersion);
                if (match.Success)
                {
                    return match.Value;
                }
                return renravelVersion;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error determining Renravel Version");
                throw;
            }
        }

        public string ExtractRenravelVersionWithoutBuildNumber(string renravelVersion)
        {
            try
            {
                var match = RenravelVersionRegex.Match(renravelVersion);
                if (match.Success)
                {
                    return match.Value;
                }
                return renravelVersion;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Error determining Renravel Version");
                throw;
            }
        }

        #endregion
    }
}
