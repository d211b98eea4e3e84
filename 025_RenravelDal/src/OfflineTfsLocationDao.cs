/*
 * Stands in for a version-controlled file location while it is offline, answering what it can from
 * the local disk and refusing everything that needs the server. Status queries read local file
 * attributes: a file that exists and is not read-only counts as checked out, and each such file
 * counts as a pending change. Other queries return fixed answers such as empty sequences, constant
 * booleans or null. Most server-bound operations throw LocationOfflineException inside a try, so
 * the shared catch logs it with context and rethrows it. The only state is the injected path DAO,
 * which is also handed to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Common.Configuration;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Common.Attribute;

namespace Renravel.Dal
{
	/// <summary>
	/// Overrides the base location DAO so that callers can keep using the same interface when the
	/// location cannot be reached.
	/// </summary>
	public class OfflineTfsLocationDao : FileLocationDao
	{
		/// <summary>
		/// Kept locally only so GetPendingChangeCount can resolve a project's folder; the same
		/// instance is also passed to the base constructor.
		/// </summary>
		[NotNull] private readonly IFileSystemPathDao fileSystemPathDao;

		/// <summary>
		/// The offline variant reports OfflineAndOnline, whatever the current connection state.
		/// </summary>
		public override LocationAvailability Availability => LocationAvailability.OfflineAndOnline;

		public OfflineTfsLocationDao([NotNull] LocationDco locationDco, [NotNull] ISettings settings,
			[NotNull] IProjectDao projectDao, [NotNull] ILibraryDao libraryDao,
			[NotNull] IFileSystemPathDao fileSystemPathDao) : base(locationDco, settings, projectDao, libraryDao,
			fileSystemPathDao)
		{
			this.fileSystemPathDao = fileSystemPathDao;
		}

		public override IEnumerable<ProjectDco> GetProjectData()
		{
			try
			{
				// No project list can be fetched offline, so an empty sequence is returned rather
				// than an error.
				return Enumerable.Empty<ProjectDco>();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "getting project data");
				throw;
			}
		}

		public override VersionControlStatusInfo GetVersionControlStatus(
			[NotNull] PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				// Every file is reported as version controlled; only the pending-checkout flag
				// depends on disk state. For example, an existing writable file yields
				// VersionControlled | PendingCheckOut, while a read-only or missing file yields
				// VersionControlled alone.
				var status = VersionControlStatus.VersionControlled;
				if (IsFileWritableAndNotReadOnly(persistencePathDetailsDco))
				{
					status |= VersionControlStatus.PendingCheckOut;
				}

				return new VersionControlStatusInfo(status);
			}
			catch (Exception exception)
			{
				// The path is read through ExceptionLogger.Try rather than directly, because
				// GetPersistencePath may itself be what failed, and the original exception must
				// still be the one rethrown.
				var path =
					ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception,
					"getting version control status for file [{0}]", path);
				throw;
			}
		}

		/// <summary>
		/// Uses the read-only attribute as the local marker of a checkout. The existence check runs
		/// first, so IsReadOnly is only asked about files that exist, and a missing file counts as
		/// not checked out.
		/// </summary>
		private bool IsFileWritableAndNotReadOnly([NotNull] PersistencePathDetailsDco o)
		{
			return FileSystemAccessService.FileExists(o.GetPersistencePath()) &&
				!FileSystemAccessService.IsReadOnly(o.GetPersistencePath());
		}

		public override Dictionary<PersistencePathDetailsDco, VersionControlStatusInfo> GetVersionControlStatus(
			IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos)
		{
			try
			{
				// Each dco becomes its own key, and the method group binds to the single-item
				// overload above. Two items that are equal under the dco's equality make
				// ToDictionary throw ArgumentException, which is logged here. A failure inside one
				// item is logged twice: once by the inner catch and once here.
				return modelPathComponentDcos.ToDictionary(
					modelPathComponent => modelPathComponent,
					GetVersionControlStatus);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"getting version control status");
				throw;
			}
		}


		/// <summary>
		/// The path-details overload always reports the file as current, whereas the string and
		/// project overloads below always report false.
		/// </summary>
		public override bool IsLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			return true;
		}

		public override bool IsLatestVersion(string filePath)
		{
			return false;
		}

		public override bool IsLatestVersion(ProjectDco projectDco)
		{
			return false;
		}

		public override bool IsLatestVersion(ProjectDco projectDco, LibraryDco libraryDco)
		{
			return false;
		}

		/// <summary>
		/// Always true, in line with GetVersionControlStatus always setting VersionControlled.
		/// </summary>
		public override bool IsModelUnderSourceControl(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			return true;
		}

		public override LibraryDco LocateLibraryContainingModelWithId(Identifier identifier)
		{
			// Null means no library was found, since no server lookup is possible.
			return null;
		}

		public override void PrepareProjectLoad(ProjectDco projectDco)
		{
			try
			{
				// The throw sits inside try so the catch can log it with the project before
				// `throw;` rethrows it with its original stack trace. The same pattern repeats in
				// the methods below.
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "preparing project [{0}] for load", projectDco);
				throw;
			}
		}

		public override void PublishLibrary(ProjectDco projectDco, LibraryDco libraryDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "publishing library [{0}]",
					libraryDco);
				throw;
			}
		}

		public override void DownloadProject(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "downloading project [{0}]",
					projectDco);
				throw;
			}
		}

		public override void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco,
			ILocationDaoFactory locationDaoFactory)
		{
			// Throws directly without a try, so nothing is logged for this operation.
			throw new LocationOfflineException();
		}

		/// <summary>
		/// Intentionally does nothing, so callers can invoke it offline without failing.
		/// </summary>
		public override void EnsureVersionControlConfigured(ProjectDco projectDco)
		{
		}

		public override void Delete(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				var path = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception, "deleting file [{0}] from TFS", path);
				throw;
			}
		}

		public override void GetLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				var path =
					ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception,
					"getting the latest version of file [{0}]", path);
				throw;
			}
		}

		public override void GetLatestVersion(string filePath)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"getting the latest version of file [{0}]", filePath);
				throw;
			}
		}

		public override bool AreAllItemsAvailableForCheckOut(ProjectDco projectDco, IEnumerable<string> excludedFiles,
			out string userList)
		{
			// The out parameter must be assigned before returning. An empty user list with false
			// tells the caller that items cannot be checked out.
			userList = string.Empty;
			return false;
		}

		public override IEnumerable<LibraryDco> GetLibraryData()
		{
			return Enumerable.Empty<LibraryDco>();
		}

		public override IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(ProjectDco projectDco,
			LibraryDco libraryDco)
		{
			return Enumerable.Empty<EditedComponentDco>();
		}

		public override void CheckIn(IEnumerable<string> filePaths, string comment)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "checking in files");
				throw;
			}
		}

		public override void CheckOut(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				var path =
					ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception, "checking out file [{0}]", path);
				throw;
			}
		}

		public override void CreateLibrary(ProjectDco projectDco, LibraryDco libraryDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating library [{0}]", libraryDco);
				throw;
			}
		}

		public override bool ProjectExists(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"determining if project [{0}] exists", projectDco);
				throw;
			}
		}

		public override int GetPendingChangeCount(ProjectDco projectDco, bool useCache)
		{
			try
			{
				// Counts pending changes purely from local attributes, and useCache only appears
				// in the log message. For example, a project folder holding writable a.xml,
				// read-only b.xml and a subfolder gives a count of 1. The subfolder is excluded by
				// the Directory flag, and b.xml by the ReadOnly flag.
				var path = fileSystemPathDao.GetProjectPath(projectDco);
				return FileSystemAccessService.EnumerateFileSystemEntries(path, "*.*", true)
					.Count(fileName =>
					{
						// FileInfo.Attributes returns the real attributes even when the entry is a
						// directory, which is why the Directory flag has to be checked here.
						var attributes = new FileInfo(fileName).Attributes;
						return !attributes.HasFlag(FileAttributes.Directory) &&
							!attributes.HasFlag(FileAttributes.ReadOnly);
					});
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"getting count of pending changes in project [{0}] [useCache: [{1}]]", projectDco, useCache);
				throw;
			}
		}

		/// <summary>
		/// Intentionally a no-op offline, unlike SynchronizeRemoteLibrary, which throws.
		/// </summary>
		public override void SynchronizeLibrary(ProjectDco projectDco, LibraryDco libraryDco)
		{
		}

		public override SynchronizationResultDco SynchronizeProject(ProjectDco projectDco,
			Func<string, LibraryDco> getLibrary)
		{
			// Returns null instead of a result object, so callers must handle a missing
			// synchronization result.
			return null;
		}

		public override void Undo(ProjectDco projectDco, IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "undoing pending changes");
				throw;
			}
		}

		public override void Undo(ProjectDco projectDco, IEnumerable<string> filePaths)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "undoing pending changes");
				throw;
			}
		}

		public override void UpdateProjectConfig(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"updating the project configuration for project [{0}]", projectDco);
				throw;
			}
		}

		/// <summary>
		/// Never returns false; the offline state always surfaces as a thrown exception.
		/// </summary>
		public override bool TryAtomicCommitProjectConfig(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"committing the project configuration for project [{0}]", projectDco);
				throw;
			}
		}

		public override void UpdateLibraryConfig(ProjectDco projectDco, LibraryDco libraryDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"updating the library configuration for library [{0}] in project [{1}]",
					libraryDco, projectDco);
				throw;
			}
		}

		public override void DeleteLibrary(ProjectDco projectDco, LibraryDco libraryDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "deleting library [{0}]",
					libraryDco);
				throw;
			}
		}

		/// <summary>
		/// No transaction object is ever produced offline; callers get the exception instead.
		/// </summary>
		public override ILocationDaoTransaction BeginTransaction(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "beginning a transaction for project [{0}]",
					projectDco);
				throw;
			}
		}

		public override void Add(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				var path =
					ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception, "adding file [{0}] to TFS", path);
				throw;
			}
		}

		public override void Rename(PersistencePathDetailsDco oldPersistencePathDetailsDco,
			PersistencePathDetailsDco newPersistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				// Only the old path is logged, because the rename never takes place.
				var path =
					ExceptionLogger.Try(() => oldPersistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception, "renaming file [{0}] in TFS", path);
				throw;
			}
		}

		public override void CheckIn(PersistencePathDetailsDco persistencePathDetailsDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				var path =
					ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
				ExceptionLogger.LogException(exception, "checking in file [{0}]", path);
				throw;
			}
		}

		public override void CheckIn(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos,
			string comment)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "checking in file");
				throw;
			}
		}

		public override void CreateProject(ProjectDco projectDco)
		{
			try
			{
				throw new LocationOfflineException();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"creating project [{0}]", projectDco);
				throw;
			}
		}

		/// <summary>
		/// These protected internal string-path overrides throw without logging, unlike the public
		/// overloads that take path details.
		/// </summary>
		protected internal override void Delete(string filePath, bool keepDeletedFile)
		{
			throw new LocationOfflineException();
		}

		protected internal override void CheckOut(string filePath)
		{
			throw new LocationOfflineException();
		}

		protected internal override void Add(string filePath)
		{
			throw new LocationOfflineException();
		}
	}
}
