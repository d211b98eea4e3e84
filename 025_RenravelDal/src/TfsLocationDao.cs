using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Dal.Interface;
using Renravel.Utility.TeamFoundation;
using Renravel.Utility.TeamFoundation.Exceptions;
using Renravel.Utility.TeamFoundation.Utility;
using VersionControlPath = Microsoft.TeamFoundation.VersionControl.Common.VersionControlPath;

namespace Renravel.Dal {
  /// <summary>
  /// Describes how and from whence to access project data and source files from a Team Foundation Server.
  /// </summary>
  public class TfsLocationDao : FileLocationDao {
    #region Fields [Review 21] 

    /// <summary>
    /// One TfsServer per server URI, shared by every instance in the process; access is serialized
    /// by locking the dictionary itself, so the keep-alive timer and GetTfsServer never see a
    /// half-added entry.
    /// </summary>
    private static readonly ConcurrentDictionary<Uri, TfsServer> TFSSERVER_CACHE = new ConcurrentDictionary<Uri, TfsServer>();

    private readonly IFileSystemPathDao FileSystemPathDao;
    private readonly ILibraryDao LibraryDao;
    private readonly ISettings Settings;
    private readonly TfsLocationDco TfsLocationDco;

    #endregion Review 21

    /// <summary>
    /// Starts a process-wide keep-alive timer that pings every cached server every five minutes,
    /// with the first ping five minutes after the type is first used. Exceptions are swallowed, so
    /// an unreachable server never stops the timer or reaches the caller.
    /// </summary>
    static TfsLocationDao() {
      var timer = new Timer(state => {
        lock (TFSSERVER_CACHE) {
          foreach (var server in TFSSERVER_CACHE.Values) {
            try {
              // run a simple method on a timer to keep the connection alive.
              server.IsAvailable();
            }
            catch (Exception) {
              // ignored
            }
          }
        }
      }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
    }

    #region Constructors and Destructors [Review 15]

    /// <summary>
    /// Initializes a new instance of the <see cref="TfsLocationDao"/> class. [Review 01]
    /// </summary>
    /// <param name="tfsLocationDco">Encapsulates the properties of location from whence project data and source files are accessed and describes how these items are accessed in a Team Foundation Server.</param>
    /// <param name="settings">Encapsulates the applications settings. [Review 01]</param>
    /// <param name="libraryDao">Describes how and from whence to save and load data concerning a library relative to its container project.</param>
    /// <param name="projectDao">Describes how and from whence to save and load data concerning a project relative to its location.</param>
    public TfsLocationDao(TfsLocationDco tfsLocationDco, ISettings settings, ILibraryDao libraryDao, IProjectDao projectDao, IFileSystemPathDao fileSystemPathDao)
      : base(tfsLocationDco, settings, projectDao, libraryDao, fileSystemPathDao) {
      this.TfsLocationDco = tfsLocationDco;
      this.LibraryDao = libraryDao;
      this.FileSystemPathDao = fileSystemPathDao;
      this.Settings = settings;
    }

    #endregion Review 15

    /// <summary>
    /// Gets a value indicating whether the location is reachable. If false, the user should be informed that locating is not possible. [Review 01]
    /// </summary>
    public override LocationAvailability Availability => LocationAvailability.Online;

    #region Properties [Review 26]

    /// <summary>
    /// The name to assign to the TFS workspace.
    /// </summary>
    private string WorkspaceName => this.Settings.TfsWorkspaceName;

    #endregion Review 26

    /// <summary>
    /// Gets a <see cref="IEnumerable{T}"/> containing <see cref="ProjectDco"/> data relative to projects found under the specified
    /// source control directory. [Review 01]
    /// </summary>
    /// <returns>
    /// A <see cref="IEnumerable{T}"/> containing <see cref="ProjectDco"/> data
    /// relative to projects found under the specified source control directory.
    /// </returns>
    public override IEnumerable<ProjectDco> GetProjectData() {
      // Reads every Project.config found recursively under the base server path and parses each
      // one straight from the server, so nothing has to be downloaded first. A config that
      // deserializes to null is skipped rather than reported.
      try {
        var projectConfigFiles =
          this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath).FindItems(this.TfsLocationDco.BaseServerPath, "Project.config", true)
            .Select(tfsItem => XDocument.Parse(tfsItem.RetrieveContents())).ToList();

        var result = new List<ProjectDco>();

        // With no config files found, the result is an empty list, never null.
        if (projectConfigFiles.IsNotEmpty()) {
          foreach (var projectFile in projectConfigFiles) {
            var projectDco = this.ProjectDao.DeserializeProjectData(projectFile);

            if (projectDco != null)
              result.Add(projectDco);
          }
        }

        return result;
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "getting project data");
        throw;
      }
    }

    /// <summary>
    /// Gets the library containing the specified model.
    /// </summary>
    /// <param name="identifier">The model's identifier representation.</param>
    /// <returns>
    /// The <see cref="LibraryDco" />.
    /// </returns>
    public override LibraryDco LocateLibraryContainingModelWithId(Identifier identifier) {
      // Looks up the model's item by its identifier used as a name prefix and takes only the first
      // match. If nothing matches, the method returns null.
      var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
      var serverItem = collection.FindItems(this.TfsLocationDco.BaseServerPath, identifier.Value + "*", true).FirstOrDefault();

      if (serverItem != null) {
        var path = VersionControlPath.GetFolderName(serverItem.ServerItem);

        // Walks up from the model's folder toward the root, one level at a time. The nearest
        // Library.config found at or below each level wins. For example, starting at
        // $/Base/Lib/Models, the search first covers $/Base/Lib/Models and then $/Base/Lib. The
        // loop stops once the folder depth reaches zero.
        do {
          var libraryConfigFile =
            collection
              .FindItems(path, "Library.config", true)
              .FirstOrDefault();

          if (libraryConfigFile != null) {
            return this.LibraryDao.DeserializeLibraryData(XDocument.Parse(libraryConfigFile.RetrieveContents()));
          }

          path = VersionControlPath.GetFolderName(path);
        } while (VersionControlPath.GetFolderDepth(path) > 0);
      }

      return null;
    }

    /// <summary>
    /// Prepares a project for loading data and project files from its source location. [Review 01]
    /// </summary>
    /// <exception cref="FileNotFoundException">If no project files can be found under the project path defined in the <see cref="LocationDco.Entries"/> property.</exception>
    /// <exception cref="XmlException">No document element exists.</exception>
    /// <exception cref="UnauthorizedAccessException">The project path defined in the <see cref="LocationDco.Entries"/> property name specifies a directory.</exception>
    /// <exception cref="IOException">Invalid path in the <see cref="LocationDco.Entries"/> property.</exception>
    /// <exception cref="FileNotFoundException">No files were found that match the <see cref="ProjectDao.ProjectConfigName"/> file filter.</exception>
    /// <exception cref="IOException"><see cref="ProjectDao.ProjectConfigName"/> is a file.</exception>
    /// <exception cref="SystemException">The specified path is a device, such as COM1 or LPT1.</exception>
    /// <exception cref="UnauthorizedAccessException">If read access to the directory is denied.</exception>
    /// <param name="projectDco">Contains the information that describes the project.</param>
    public override void PrepareProjectLoad(ProjectDco projectDco) {
      try {
        this.DownloadProject(projectDco);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "preparing project [{0}] for loading",
          new object[] {
            projectDco
          });
        throw;
      }
    }

    /// <summary>
    /// Gets a <see cref="IEnumerable{T}"/> containing <see cref="LibraryDco"/> data
    /// relative to libraries found under the specified source control directory.
    /// </summary>
    /// <returns>A <see cref="IEnumerable{T}"/> containing <see cref="LibraryDco"/> data
    /// relative to libraries found under the specified source control directory.</returns>
    public override IEnumerable<LibraryDco> GetLibraryData() {
      // Every Library.config under the base path is parsed and deserialized. The list is
      // materialized here so that server or parse failures surface inside this try block and get
      // logged.
      try {
        return
          this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath).FindItems(this.TfsLocationDco.BaseServerPath, "Library.config", true)
          .Select(tfsItem => XDocument.Parse(tfsItem.RetrieveContents()))
          .Select(this.LibraryDao.DeserializeLibraryData).ToList();
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "getting library data");
        throw;
      }
    }

    /// <summary>
    /// Determines whether or not a project exists in the location. [Review 01]
    /// </summary>
    /// <param name="projectDco">Contains the information that describes the project.</param>
    /// <returns>True if the project exists; otherwise false.</returns>
    public override bool ProjectExists(ProjectDco projectDco) {
      try {
        return this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath).ServerItemExists(this.GetServerProjectPath(projectDco));
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "determining if project [{0}] exists",
          new object[] {
            projectDco
          });
        throw;
      }
    }

    /// <summary>
    /// Creates a library in a specified project within the location. [Review 01]
    /// </summary>
    /// <param name="projectDco">Contains the information that describes the project to which to add the data.</param>
    /// <param name="libraryDco">Contains the information that describes the library to add to the project.</param>
    public override void CreateLibrary(ProjectDco projectDco, LibraryDco libraryDco) {
      // The order matters here: the existence check comes first, then the workspace mapping, then
      // the local files, and only then the pending add. The pend needs the files to be on disk
      // inside a mapped folder.
      try {
        var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
        var serverPath = this.GetDesiredServerLibraryPath(projectDco, libraryDco);

        // ensure the library does not already exist
        if (collection.ServerItemExists(serverPath))
          throw new LibraryAlreadyDefinedException("A library with the name '" + libraryDco.Name + "' is already defined.");

        // Maps the project's local folder to the base server path in the shared named workspace,
        // creating the folder if it is missing.
        CreateWorkspace(this.WorkspaceName, collection, this.TfsLocationDco.BaseServerPath, projectDco.LocationDco.LocalProjectPath);

        // create the library and its files
        this.CreateLibraryStructure(projectDco, libraryDco);

        TfsRootedWorkspace rw = this.GetRootedWorkspace(this.WorkspaceName, collection, serverPath, this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco));

        // Pends a recursive add of the whole new library folder. The change is only pended;
        // nothing reaches the server until a check-in.
        rw.PendChange(ChangeType.Add, true);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "creating library [{0}]",
          new object[] {
            libraryDco
          });
        throw;
      }
    }

    /// <summary>
    /// Deletes the specified library from the location. [Review 01]
    /// </summary>
    /// <param name="projectDco">The definition of the project that contains the library to delete.</param>
    /// <param name="libraryDco">Contains the information that describes the library to add to the project.</param>
    public override void DeleteLibrary(ProjectDco projectDco, LibraryDco libraryDco) {
      // Existing pending changes under the library are undone first, so that the recursive delete
      // pend does not conflict with edits or adds still pending there.
      try {
        var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
        var workspace = this.GetRootedWorkspace(this.WorkspaceName, collection, this.GetDesiredServerLibraryPath(projectDco, libraryDco), this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco));

        var pendingChanges = workspace.GetPendingChanges().ToList();

        if (pendingChanges.Count > 0)
          workspace.Undo(pendingChanges.Select(pc => pc.LocalItem).ToArray());

        // Listeners are notified before the delete is pended.
        this.OnFileChanged(this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco), FileChangeType.LockDelete);
        workspace.PendChange(ChangeType.Delete, this.GetDesiredServerLibraryPath(projectDco, libraryDco), true);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "deleting library [{0}]",
          new object[] {
            libraryDco
          });
        throw;
      }
    }

    /// <summary>
    /// Begins a transaction block.
    /// </summary>
    /// <param name="projectDco">The project being modified.</param>
    /// <returns>
    /// An <see cref="ILocationDaoTransaction" /> instance.
    /// </returns>
    public override ILocationDaoTransaction BeginTransaction(ProjectDco projectDco) {
      return new TfsLocationDaoTransaction(this, projectDco);
    }

    /// <summary>
    /// Gets the number of pending changes.
    /// </summary>
    /// <param name="projectDco">The definition of the project to query pending changes for.</param>
    /// <param name="useCache">whether to accept cached values.</param>
    /// <returns>
    /// The pending changes count.
    /// </returns>
    public override int GetPendingChangeCount(ProjectDco projectDco, bool useCache) {
      // With useCache set, the count comes from the local disk: every writable file under the
      // project counts as changed. Files the workspace keeps read-only are treated as unchanged.
      // No server call is made.
      try {
        var projectLocalPath = this.FileSystemPathDao.GetProjectPath(projectDco);
        if (useCache) {
          return this.FileSystemAccessService
            .EnumerateFileSystemEntries(projectLocalPath, "*.*", true).Count(fileName => {
              var attributes = new FileInfo(fileName).Attributes;
              return !attributes.HasFlag(FileAttributes.Directory) && !attributes.HasFlag(FileAttributes.ReadOnly);
            });
        }
        else {
          // Without the cache, the workspace is asked directly. If no workspace maps the project
          // path, the count is 0.
          var workspace = this.GetRootedWorkspace(projectLocalPath);
          if (workspace != null)
            return workspace.GetPendingChanges().Count();
          else
            return 0;
        }
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "getting a count of pending changes for project [{0}] [useCache: [{1}]]",
          new object[] {
            projectDco, useCache
          });
        throw;
      }
    }

    /// <summary>
    /// Updates the specified local project library with the latest version of TFS.
    /// </summary>
    /// <param name="projectDco">Represents the project to which the library belongs.</param>
    /// <param name="libraryDco">The library to synchronize.</param>
    public override void SynchronizeLibrary(ProjectDco projectDco, LibraryDco libraryDco) {
      try {
        this.SynchronizeLocalLibrary(projectDco, libraryDco);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "synchronizing library [{0}]",
          new object[] {
            libraryDco
          });
        throw;
      }
    }

    /// <summary>
    /// Ensures the local project is up to date with its source location.
    /// </summary>
    /// <param name="projectDco">Contains the information that describes the project.</param>
    /// <param name="getLibrary">The function to get a new or existing library.</param>
    /// <returns>A <see cref="SynchronizationResultDco"/>.</returns>
    public override SynchronizationResultDco SynchronizeProject(ProjectDco projectDco, Func<string, LibraryDco> getLibrary) {
      // Pulls the latest version of the project and sorts the outcome into new, modified and
      // deleted files for the caller.
      var result = new SynchronizationResultDco();

      try {
        var projectPath = this.FileSystemPathDao.GetProjectPath(projectDco);
        var fileSystemEntries = this.GetLocalProjectModelPaths(projectPath).ToList();

        // The local paths carrying the deleted-model extension are handed to the synchronization.
        // The callback receives the files removed from the workspace during the update.
        this.GetRootedWorkspace(projectPath)
          .SynchronizeWithServer(fileSystemEntries, files => {
            // Create EditableComponentDcos for all files that were removed from the workspace while updating
            var fileList = files.ToList();
            // Every removed file is mapped to a Delete change, so that the component DAOs can work
            // out which models disappeared.
            var files2ChangeType = fileList.ToDictionary(file => new FileDetailDco(file), file => ComponentChangeType.Delete);

            var deletedEditedComponents = this.GetEditedComponentsFor(projectDco, getLibrary, files2ChangeType).ToList();
            result.AddDeletedFiles(deletedEditedComponents);

            // If not all files belong to models, additional changes in non-model files occurred.
            result.NonModelFilesAffected = (fileList.Count() != deletedEditedComponents.Count());
          }, out var filesAdded, out var filesChanged);

        result.AddNewFiles(filesAdded);
        result.AddModifiedFiles(filesChanged);

        return result;
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "synchronizing project [{0}]",
          new object[] {
            projectDco
          });
        throw;
      }
    }

    /// <summary>
    /// checks in the specified files.
    /// </summary>
    /// <param name="filePaths">The files to be checked in.</param>
    /// <param name="comment">The check in comment.</param>
    public override void CheckIn(IEnumerable<string> filePaths, string comment) {
      try {
        // The check-in uses the workspace of the first path, so every path is expected to be in
        // one workspace; an empty sequence throws. When the check-in returns a positive count, the
        // leftover marker files of deleted models reported by the workspace are removed from disk.
        if (this.GetRootedWorkspace(filePaths.First()).CheckIn(filePaths.ToArray(), AppendRenravelVersion(comment), out var additionalFilesAffected) > 0) {
          var deletedModelFileExtension = this.Settings.DeletedModelFileExtension;
          foreach (var modelFilePath in additionalFilesAffected) {
            this.FileSystemAccessService.DeleteFile(modelFilePath + "." + deletedModelFileExtension);
          }
        }

        this.OnFileChanged(filePaths, FileChangeType.Rewrite);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "checking in files");
        throw;
      }
    }

    /// <summary>
    /// Check out the file for update.
    /// </summary>
    /// <param name="persistencePathDetailsDco">File to check out from server</param>
    public override void CheckOut(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {
        // Edits to libraries referenced from another project are rejected before anything is
        // pended.
        this.GuardAgainstEditingReferencedLibraries(persistencePathDetailsDco);

        this.OnFileChanged(persistencePathDetailsDco.GetPersistencePath(), FileChangeType.LockEdit);
        var filePath = persistencePathDetailsDco.GetPersistencePath();
        this.GetRootedWorkspace(filePath).PendChange(ChangeType.Edit, filePath);
      }
      catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "checking out file [{0}]", filePath);
        throw;
      }
    }

    /// <summary>
    /// Get a list of component DCOs with all pending changes
    /// </summary>
    public override IEnumerable<EditedComponentDco> GetComponentsWithPendingChanges(ProjectDco projectDco, LibraryDco libraryDco) {
      try {
        var editedComponents = new List<EditedComponentDco>();

        var localPath = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);
        var files2ChangeType = new Dictionary<FileDetailDco, ComponentChangeType>();

        var workspace = this.GetRootedWorkspace(localPath);
        if (workspace != null) {
          foreach (var pendingChange in workspace.GetPendingChanges()) {
            // Pending deletes are keyed by the local path plus the deleted-model extension,
            // because a deleted model lives on disk under that renamed name. Add throws if two
            // pending changes map to the same key.
            files2ChangeType.Add(new FileDetailDco() { Name = pendingChange.LocalItem + (pendingChange.IsDelete ? "." + this.Settings.DeletedModelFileExtension : string.Empty), IsDirectory = Directory.Exists(pendingChange.LocalItem + (pendingChange.IsDelete ? "." + this.Settings.DeletedModelFileExtension : string.Empty)) }, this.GetComponentChangeType(pendingChange));
          }

          editedComponents.AddRange(this.GetEditedComponentsFor(projectDco, file => libraryDco, files2ChangeType));
        }

        return editedComponents;
      }
      catch (Exception e) {
        ExceptionLogger.LogException(e, "getting pending changes for library [{0}]", libraryDco);
        throw;
      }
    }

    /// <summary>
    /// Download the files associated with the specified project from source control.
    /// </summary>
    /// <param name="projectDco">The project whose files are to be downloaded.</param>
    public override void DownloadProject(ProjectDco projectDco) {
      try {
        var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
        var serverProjectPath = this.GetServerProjectPath(projectDco);
        var localProjectPath = this.FileSystemPathDao.GetProjectPath(projectDco);

        // get project from source control
        this.GetRootedWorkspace(this.WorkspaceName, collection, serverProjectPath, localProjectPath).SynchronizeWithServer(true);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "downloading project [{0}]", new object[] { projectDco });
        throw;
      }
    }

    /// <summary>
    /// checks in the specified files.
    /// </summary>
    /// <exception cref="TfsException">Something went wrong during Check-in at the tfs server.</exception>
    /// <param name="modelPathComponentDcos">The component DCOs to be checked in.</param>
    /// <param name="comment">The check in comment.</param>
    public override void CheckIn(IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos, string comment) {
      try {

        var filePaths = new List<string>();

        foreach (var modelPath in modelPathComponentDcos) {
          this.GuardAgainstEditingReferencedLibraries(modelPath);

          var filePath = modelPath.GetPersistencePath();

          filePaths.Add(filePath);
        }

        // Every component is guarded before anything is checked in, so a single referenced-library
        // path aborts the whole batch.
        if (this.GetRootedWorkspace(filePaths.First()).CheckIn(filePaths.ToArray(), AppendRenravelVersion(comment), out var additionalFilesAffected) > 0) {
          var deletedModelFileExtension = this.Settings.DeletedModelFileExtension;
          foreach (var modelFilePath in additionalFilesAffected) {
            this.FileSystemAccessService.DeleteFile(modelFilePath + "." + deletedModelFileExtension);
          }
        }

        OnFileChanged(filePaths, FileChangeType.Rewrite);

      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "checking in files");
        throw;
      }

    }

    /// <summary>
    /// Attempts a commit project config in one atomic operation.
    /// </summary>
    /// <param name="projectDco">The project DCO.</param>
    /// <returns>whether the operation was a success.</returns>
    public override bool TryAtomicCommitProjectConfig(ProjectDco projectDco) {
      // Checks out, rewrites and checks in the project config. A TFS failure undoes the checkout
      // and returns false; any other exception is logged and rethrown with the checkout left
      // pending.
      try {
        var result = false;
        var localProjectConfigPath = this.FileSystemPathDao.GetProjectConfigPath(projectDco);
        try {
          this.CheckOut(localProjectConfigPath);

          this.ProjectDao.SerializeProjectData(projectDco).Save(localProjectConfigPath);
          this.CheckInWithRenravelVersion(localProjectConfigPath);

          result = true;
        }
        catch (TfsException ex) {
          ExceptionLogger.LogException(ex, " TFS error during automatic updating and committing the project configuration for project [{0}]", projectDco);
          this.GetRootedWorkspace(localProjectConfigPath).Undo(new[] { localProjectConfigPath });
          result = false;
        }

        return result;
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "automatic updating and committing the project configuration for project [{0}]", projectDco);
        throw;
      }
    }

    /// <summary>
    /// Updates specified project configuration file in its local location. [Review 01]
    /// This method does not save project data to the project's source location.
    /// This method does not throw an exception if the specified project configuration file does not exist in its local location.
    /// </summary>
    /// <param name="projectDco">The project's DCO representation</param>
    public override void UpdateProjectConfig(ProjectDco projectDco) {
      try {
        var localProjectConfigPath = this.FileSystemPathDao.GetProjectConfigPath(projectDco);
        this.CheckOut(localProjectConfigPath);

        this.ProjectDao.SerializeProjectData(projectDco).Save(localProjectConfigPath);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "updating the project configuration for project [{0}]", projectDco);
        throw;
      }
    }

    /// <summary>
    /// Updates specified library configuration file in its local location. [Review 01]
    /// This method does not save project data to the project's source location.
    /// This method does not throw an exception if the specified project configuration file does not exist in its local location.
    /// </summary>
    /// <param name="projectDco">The project DCO.</param>
    /// <param name="libraryDco">THe library DCO.</param>
    public override void UpdateLibraryConfig(ProjectDco projectDco, LibraryDco libraryDco) {
      try {
        var localLibraryConfigPath = this.FileSystemPathDao.GetLibraryConfigPath(projectDco, libraryDco);
        this.CheckOut(localLibraryConfigPath);

        this.LibraryDao.SerializeLibraryData(libraryDco).Save(localLibraryConfigPath);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "updating the library configuration for the library [{0}] in project [{1}]",
          new object[] {
            libraryDco, projectDco
          });
        throw;
      }
    }

    /// <summary>
    /// undoes all reacheable pending changes.
    /// </summary>
    /// <param name="projectDco">The project DCO.</param>
    /// <param name="modelPathComponentDcos">The component DCOs.</param>
    public override void Undo(ProjectDco projectDco, IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos) {

      // Undoes the given files and then removes the marker files of deleted models that do not
      // belong to those files. The workspace of the project path is the one used.
      try {
        var filePaths = new List<string>();
        var projectPath = this.FileSystemPathDao.GetProjectPath(projectDco);

        foreach (var modelPath in modelPathComponentDcos) {
          var filePath = modelPath.GetPersistencePath();

          filePaths.Add(filePath);
        }

        var localDeletedFiles = this.GetLocalProjectModelPaths(projectPath).ToList();
        var localDeletedFilesToUndo = new List<string>();

        foreach (var fileName in localDeletedFiles) {
          // Removes the trailing deleted-model extension to get back the original model path. For
          // example, with the extension "del", "A.model.del" becomes "A.model". The leading dot in
          // the pattern is unescaped and matches any character.
          var filePath = Regex.Replace(fileName, "."+this.Settings.DeletedModelFileExtension+"$", string.Empty);

          // Marker files whose model is not being undone are collected so they can be cleaned up.
          if (!filePaths.Contains(filePath))
            localDeletedFilesToUndo.Add(fileName);
        }

        var rootedWorkspace = this.GetRootedWorkspace(projectPath);
        rootedWorkspace.Undo(filePaths.ToArray());
        this.OnFileChanged(filePaths, FileChangeType.Rewrite);

        // remove devenv.user.deleted files
        rootedWorkspace.RemoveUnversionFiles(localDeletedFilesToUndo);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "undoing pending changes");
        throw;
      }
    }

    /// <summary>
    /// Undos the specified file paths.
    /// </summary>
    /// <param name="projectDco">The project DCO.</param>
    /// <param name="filePaths">The file paths to undo.</param>
    public override void Undo(ProjectDco projectDco, IEnumerable<string> filePaths) {
      try {
        var projectPath = this.FileSystemPathDao.GetProjectPath(projectDco);

        var localDeletedFiles = this.GetLocalProjectModelPaths(projectPath).ToList();
        var localDeletedFilesToUndo = new List<string>();

        foreach (var fileName in localDeletedFiles) {
          var filePath = Regex.Replace(fileName, "." + this.Settings.DeletedModelFileExtension + "$", string.Empty);

          // Contains runs on the caller's sequence, so it is enumerated once for each local marker
          // file.
          if (!filePaths.Contains(filePath))
            localDeletedFilesToUndo.Add(fileName);
        }

        var rootedWorkspace = this.GetRootedWorkspace(projectPath);
        rootedWorkspace.Undo(filePaths.ToArray());
        this.OnFileChanged(filePaths, FileChangeType.Rewrite);

        // remove devenv.user.deleted files
        rootedWorkspace.RemoveUnversionFiles(localDeletedFilesToUndo);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "undoing pending changes");
        throw;
      }
    }

    /// <summary>
    /// Adds a new file to source control.
    /// </summary>
    /// <param name="persistencePathDetailsDco">New file to add to source control.</param>
    public override void Add(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {

        this.GuardAgainstEditingReferencedLibraries(persistencePathDetailsDco);

        string persistencePath = persistencePathDetailsDco.GetPersistencePath();

        this.Add(persistencePath);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "adding file [{0}] to TFS", filePath);
        throw;
      }
    }

    /// <summary>
    /// Renames the specified file.
    /// </summary>
    /// <param name="oldPersistencePathDetailsDco">The current persistence path details.</param>
    /// <param name="newPersistencePathDetailsDco">The new persistence path details.</param>
    public override void Rename(PersistencePathDetailsDco oldPersistencePathDetailsDco, PersistencePathDetailsDco newPersistencePathDetailsDco) {
      try {

        this.GuardAgainstEditingReferencedLibraries(oldPersistencePathDetailsDco);
        this.GuardAgainstEditingReferencedLibraries(newPersistencePathDetailsDco);

        this.OnFileChanged(newPersistencePathDetailsDco.GetPersistencePath(), FileChangeType.LockEdit);

        var oldPersistencePath = oldPersistencePathDetailsDco.GetPersistencePath();
        var newPersistencePath = newPersistencePathDetailsDco.GetPersistencePath();

        this.GetRootedWorkspace(oldPersistencePath).PendRename(oldPersistencePath, newPersistencePath);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => oldPersistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "renaming file [{0}] in TFS", filePath);
        throw;
      }
    }

    /// <summary>
    /// Determines whether the model is under source control is.
    /// </summary>
    /// <param name="persistencePathDetailsDco">The persistence path details of the model.</param>
    /// <returns>
    ///   <c>true</c> if the model is under source control; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsModelUnderSourceControl(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {

        var persistencePath = persistencePathDetailsDco.GetPersistencePath();

        return this.GetRootedWorkspace(persistencePath).ExistsInTfs(persistencePath);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "determining whether file [{0}] is under source control", filePath);
        throw;
      }
    }

    /// <summary>
    /// Gets the state of the version control.
    /// </summary>
    /// <param name="persistencePathDetailsDco">The persistence path details.</param>
    /// <returns>The version control status for the specified file.</returns>
    public override VersionControlStatusInfo GetVersionControlStatus(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {

        var persistencePath = persistencePathDetailsDco.GetPersistencePath();

        Utility.TeamFoundation.SourceControlStatusInfo sourceControlStatusInfo = this.GetRootedWorkspace(persistencePath).GetSourceControlStatus(persistencePath);

        return this.ConvertSourceControlStatusInfo2VersionControlStatusInfo(sourceControlStatusInfo);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "getting version control status for file [{0}]", filePath);
        throw;
      }
    }

    /// <summary>
    /// Gets the version control status of the items at the specified paths.
    /// </summary>
    /// <param name="modelPathComponentDcos">The component DCOs.</param>
    /// <returns>The version control status for the specified files.</returns>
    public override Dictionary<PersistencePathDetailsDco, VersionControlStatusInfo> GetVersionControlStatus(
      IEnumerable<PersistencePathDetailsDco> modelPathComponentDcos) {
      try {
        // A null input gives null. A non-empty input is queried in the workspace of the first
        // path. An empty input gives an empty dictionary.
        if (modelPathComponentDcos != null) {
          var persistencePathDetailsDcos = modelPathComponentDcos as IList<PersistencePathDetailsDco> ?? modelPathComponentDcos.ToList();
          if (persistencePathDetailsDcos.Count > 0) {
            var persistencePath = persistencePathDetailsDcos.First().GetPersistencePath();
            var rootedWorkspace = this.GetRootedWorkspace(persistencePath);
            // Maps each path back to its component. Two components with the same path make
            // ToDictionary throw.
            var persistencePathDetailsDco2PersistencePath = persistencePathDetailsDcos.ToDictionary(persistencePathDetailsDco => persistencePathDetailsDco.GetPersistencePath(), persistencePathDetailsDco => persistencePathDetailsDco);

            return rootedWorkspace
              .GetSourceControlStatuses(persistencePathDetailsDco2PersistencePath.Keys).
              ToDictionary(
                statusEntry => persistencePathDetailsDco2PersistencePath[statusEntry.Key],
                statusEntry => this.ConvertSourceControlStatusInfo2VersionControlStatusInfo(statusEntry.Value));
          }

          return modelPathComponentDcos.ToDictionary(persistencePathDetailsDco => persistencePathDetailsDco, persistencePathDetailsDco => new VersionControlStatusInfo(VersionControlStatus.Read));
        }

        return null;

      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "getting version control status for files");
        throw;
      }
    }

    /// <summary>
    /// Checks in the specified file.
    /// </summary>
    /// <param name="persistencePathDetailsDco">Path of the file to check in.</param>
    public override void CheckIn(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {

        this.GuardAgainstEditingReferencedLibraries(persistencePathDetailsDco);

        string filePath = persistencePathDetailsDco.GetPersistencePath();

        this.CheckInWithRenravelVersion(filePath);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "checking in file [{0}]", filePath);
        throw;
      }
    }

    /// <summary>
    /// Ensures the specific version control configuration for interacting with the location.
    /// </summary>
    /// <param name="projectDco">The definition of the project to perform additional version control configuration on.</param>
    public override void EnsureVersionControlConfigured(ProjectDco projectDco) {
      try {
        TfsWorkspace workspace;
        var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);

        collection.UpdateWorkstationCache();
        collection.TryCreateWorkspace(this.WorkspaceName, out workspace);

        // Makes sure the shared workspace exists and maps the project's local folder to the base
        // server path. An existing mapping is left unchanged.
        if (!workspace.IsLocalPathMapped(projectDco.LocationDco.LocalProjectPath))
          workspace.TryCreateMapping(TfsPathUtil.ResolveServerPath(this.TfsLocationDco.BaseServerPath),
            projectDco.LocationDco.LocalProjectPath);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "ensuring version control configuration for project [{0}]", new object[] { projectDco });
        throw;
      }
    }

    /// <summary>
    /// Deletes the specified file.
    /// </summary>
    /// <param name="persistencePathDetailsDco">File to delete from source control.</param>
    public override void Delete(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {

        this.GuardAgainstEditingReferencedLibraries(persistencePathDetailsDco);

        string filePath = persistencePathDetailsDco.GetPersistencePath();
        // Any pending checkout is undone before the delete is pended. A file that is only pending
        // add is never deleted on the server, because it has nothing there yet.
        VersionControlStatusInfo versionControlStatus = this.GetVersionControlStatus(persistencePathDetailsDco);

        if (versionControlStatus.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser))
          this.Undo(persistencePathDetailsDco.ProjectDco, new List<PersistencePathDetailsDco>() { persistencePathDetailsDco });

        if (!versionControlStatus.IsAdd)
          this.Delete(filePath);

      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "deleting file [{0}] from TFS", filePath);
        throw;
      }
    }

    /// <summary>
    /// Determines whether the local copy of the specified file is the latest version in source control.
    /// </summary>
    /// <param name="persistencePathDetailsDco">File to check version for.</param>
    /// <returns>
    ///   <c>true</c> if the local copy of the specified file is the latest version in source control; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {
        var persistencePath = persistencePathDetailsDco.GetPersistencePath();
        return this.GetRootedWorkspace(persistencePath).IsLatestVersion(persistencePath);
      } catch (Exception ex) {
        var filePath = ExceptionLogger.Try(() => persistencePathDetailsDco.GetPersistencePath());
        ExceptionLogger.LogException(ex, "determining whether the local copy of file [{0}] is the latest version", filePath);
        throw;
      }
    }

    /// <summary>
    /// Determines whether the local copy of the specified path is the latest version in source control.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>
    ///   <c>true</c> if the local copy of the specified file is the latest version in source control; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsLatestVersion(string filePath) {
      try {
        var rootedWorkspace = this.GetRootedWorkspace(filePath);
        // The file system is asked whether the path is a directory, because the workspace query
        // needs to know.
        var isDirectory = Directory.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory;
        return rootedWorkspace.IsLatestVersion(filePath, isDirectory);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "determining whether the local copy of path [{0}] is the latest version", filePath);
        throw;
      }
    }

    /// <inheritdoc/>
    public override bool IsLatestVersion(ProjectDco projectDco) {
      try {
        var projectPath = this.FileSystemPathDao.GetProjectPath(projectDco);
        return this.GetRootedWorkspace(projectPath).IsLatestVersion(projectPath, true);
      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "determining whether the local copy of project [{0}] is the latest version", projectDco);
        throw;
      }
    }

    /// <inheritdoc/>
    public override bool IsLatestVersion(ProjectDco projectDco, LibraryDco libraryDco) {
      try {
        var libraryPath = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);
        return this.GetRootedWorkspace(libraryPath).IsLatestVersion(libraryPath, true);
      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "determining whether the local copy of library [{0}] is the latest version", libraryDco);
        throw;
      }
    }

    /// <summary>
    /// Gets the latest version of the specified file.
    /// </summary>
    /// <param name="persistencePathDetailsDco">File to download from source control.</param>
    public override void GetLatestVersion(PersistencePathDetailsDco persistencePathDetailsDco) {
      try {
        var persistencePath = persistencePathDetailsDco.GetPersistencePath();
        this.GetLatestVersion(persistencePath);
      }
      catch (Exception ex) {
        var filePath = ExceptionLogger.Try(persistencePathDetailsDco.GetPersistencePath);
        ExceptionLogger.LogException(ex, "getting the latest version of file [{0}]", filePath);
        throw;
      }
    }

    /// <summary>
    /// Get the latest version of the file from the repository for the path provided.
    /// </summary>
    /// <param name="filePath">The path for the file to return the latest version for.</param>
    public override void GetLatestVersion(string filePath) {
      try {
        this.GetRootedWorkspace(filePath).GetLatest(filePath, true);
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "getting the latest version of file [{0}]", filePath);
        throw;
      }
    }


    /// <summary>
    /// Synchronizes a shared library from another project with the one defined for the current project.
    /// </summary>
    /// <param name="libraryDco">The connecting library in the current project.</param>
    /// <param name="destinationProjectDco">The DistinationProject.</param>
    /// <param name="locationDaoFactory">The <see cref="ILocationDaoFactory" />.</param>
    /// <example>
    /// This example demonstrates how to switch to another definition of a library.
    /// <code>
    /// [Dependency]
    /// <para>
    /// public IFileLocationDaoFactory FileLocationDaoFactory { get; set; }
    /// </para>
    /// public void TransitionLibrary(IProject toProject, ILibrary toLibrary) {
    /// toProject.FileLocationDao.SynchronizeRemoteLibrary(toLibrary, InjectedProject, this.FileLocationDaoFactory);
    /// }
    /// </code>
    /// </example>
    public override void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco, ILocationDaoFactory locationDaoFactory) {
      var destinationLocationDao = (FileLocationDao)locationDaoFactory.Create(destinationProjectDco.LocationDco, false);
      this.SynchronizeRemoteLibrary(libraryDco, destinationProjectDco, destinationLocationDao);
    }

    /// <summary>
    /// Publics the library.
    /// </summary>
    /// <param name="projectDco">The project DCO.</param>
    /// <param name="libraryDco">The library DCO.</param>
    public override void PublishLibrary(ProjectDco projectDco, LibraryDco libraryDco) {

      // Localized libraries live on the server under the library name followed by ".<country
      // code>".
      var languagePart = string.Empty;
      if (libraryDco.LocalizationCountryCode != null)
        languagePart = "." + libraryDco.LocalizationCountryCode;

      var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
      var serverLibraryPath = TfsPathUtil.Combine(this.TfsLocationDco.BaseServerPath, libraryDco.Name) + languagePart;
      var localLibraryPath = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);

      // Publishing goes through a throw-away folder and a workspace named with a UTC timestamp, so
      // it never disturbs the user's own workspace or pending changes.
      var temporaryLocalPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      this.FileSystemAccessService.CreateDirectory(temporaryLocalPath);

      TfsRootedWorkspace rootedWorkspace = null;
      try {

        var temporaryServerLibraryPath = Path.Combine(temporaryLocalPath, libraryDco.Name) + languagePart;
        this.FileSystemAccessService.CreateDirectory(temporaryServerLibraryPath);

        var temporaryWorkspaceName = this.WorkspaceName + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
        // First publish: the library files are copied into the temporary mapping and added there.
        // Localization content is left out for an unlocalized library.
        if (!collection.ServerItemExists(serverLibraryPath)) {
          rootedWorkspace = this.GetRootedWorkspace(temporaryWorkspaceName, collection, this.TfsLocationDco.BaseServerPath, temporaryLocalPath);

          if (string.IsNullOrEmpty(libraryDco.LocalizationCountryCode))
            this.FileSystemAccessService.CopyFiles(localLibraryPath, temporaryServerLibraryPath, false, path => !path.Contains("Localization"));
          else
            this.FileSystemAccessService.CopyFiles(localLibraryPath, temporaryServerLibraryPath);

          rootedWorkspace.PendChange(ChangeType.Add, temporaryServerLibraryPath, true);
          rootedWorkspace.CheckIn($"Library [{libraryDco}] published from {AppendRenravelVersion()}.");

        }

        else {
          // Later publish: the current server copy is fetched into the temporary folder, then
          // local adds, deletes and updates are replayed into it. Localization paths and the $tf
          // workspace metadata folder are excluded.
          rootedWorkspace = this.GetRootedWorkspace(temporaryWorkspaceName, collection, TfsPathUtil.Combine(this.TfsLocationDco.BaseServerPath, libraryDco.Name) + languagePart, temporaryServerLibraryPath);

          rootedWorkspace.GetLatest(true);

          this.FileSystemAccessService.SynchronizeFolders(localLibraryPath, temporaryServerLibraryPath, this.CopyAddedPath, this.Delete, this.UpdateFile,
                  path => !path.Contains("Localization") && !path.Contains("$tf"));

          rootedWorkspace.CheckIn($"Library [{libraryDco}] published from {AppendRenravelVersion()}.");
        }
      } finally {
        // Cleanup removes the temporary workspace and folder. A cleanup failure is swallowed so
        // that it never hides the publish result or exception.
        try {
          rootedWorkspace?.Delete();
          this.FileSystemAccessService.PurgeDirectoryContents(temporaryLocalPath, true, false);
          this.FileSystemAccessService.RemoveDirectory(temporaryLocalPath);
        }
        catch (Exception) {
          // Failure to perform a cleanup is not a problem
        }
      }
    }

    /// <summary>
    /// Checks the availability of the location.
    /// </summary>
    /// <returns><c>true</c> if the location is available; otherwise, <c>false</c>.</returns>
    public bool CheckAvailable() {
      try {
        var tfsServer = this.GetTfsServer();

        return tfsServer.IsAvailable();
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "checking whether version control service is available");
        throw;
      }
    }


    /// <summary>
    /// Creates a new project within the location. [Review 01]
    /// </summary>
    /// <param name="projectDco">The project to create.</param>
    public override void CreateProject(ProjectDco projectDco) {
      try {
        var tfsCollection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);

        // verify the project does not already exist
        if (tfsCollection.ServerItemExists(this.GetServerProjectPath(projectDco)))
          throw new ProjectAlreadyDefinedException("A project with the name '" + projectDco.Name + "' is already defined.");

        // Maps the workspace before the files are created, so that the pend below finds them
        // inside a mapped folder.
        CreateWorkspace(this.WorkspaceName, tfsCollection, this.TfsLocationDco.BaseServerPath, projectDco.LocationDco.LocalProjectPath);
        // create the project files
        this.CreateProjectStructure(projectDco);

        TfsRootedWorkspace rootedWorkspace = this.GetRootedWorkspace(this.WorkspaceName, tfsCollection, this.GetServerProjectPath(projectDco), this.FileSystemPathDao.GetProjectPath(projectDco));

        // don't add the project_user file
        var paths = this.FileSystemAccessService.EnumerateFileSystemEntries(this.FileSystemPathDao.GetProjectPath(projectDco), "*", true).Where(
          path => path != this.FileSystemPathDao.GetProjectUserConfigPath(projectDco));
        rootedWorkspace.PendChange(ChangeType.Add, paths.ToArray());
      }
      catch (Exception ex) {
        ExceptionLogger.LogException(ex, "creating project [{0}]",
          new object[] {
            projectDco
          });
        throw;

      }
    }

    /// <summary>
    /// Returns true only when every pending change anyone holds under the project is in the
    /// excluded list and belongs to this workspace's owner. userList gets the distinct names of
    /// every user with pending changes, joined by commas.
    /// </summary>
    public override bool AreAllItemsAvailableForCheckOut(ProjectDco projectDco, IEnumerable<string> excludedFiles, out string userList) {
      try {
        var projectPath = this.FileSystemPathDao.GetProjectPath(projectDco);
        var rootedWorkspace = this.GetRootedWorkspace(projectPath);
        var userMappings = rootedWorkspace.GetPendingChangesForAllUsers(projectPath).ToList();
        var enumerable = userMappings.Select(userMapping => userMapping.Value).Distinct().ToList();
        userList = string.Join(",", enumerable);

        // Without exclusions, any pending change at all blocks checkout.
        if (excludedFiles.IsNullOrEmpty() && userMappings.Any())
          return false;

        var excludedFileList = excludedFiles?.ToList() ?? new List<string>();

        return userMappings.All(entry => excludedFileList.Contains(entry.Key) && entry.Value == rootedWorkspace.OwnerDisplayName);

      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "determining whether all items belonging to project [{0}] are available for checkout", projectDco);
        throw;
      }
    }

    /// <summary>
    /// Deletes the specified file. [Review 01]
    /// </summary>
    /// <param name="filePath">File to delete.</param>
    /// <param name="keepDeletedFile">if set to <c>true</c> no physical file deletion is performed.</param>
    protected internal override void Delete(string filePath, bool keepDeletedFile) {
      // With keepDeletedFile set, the file is renamed to a deleted-model marker instead of being
      // removed. Directories are never renamed.
      this.OnFileChanged(filePath, FileChangeType.LockDelete);
      this.GetRootedWorkspace(filePath).PendChange(ChangeType.Delete, filePath);
      if (keepDeletedFile) {
        if (!this.FileSystemAccessService.IsDirectory(filePath))
          this.RenameDeletedFile(filePath);
      }
      else
        this.FileSystemAccessService.DeleteFile(filePath);
    }

    /// <summary>
    /// Checks out the specified file.
    /// </summary>
    /// <param name="filePath">File to check out from server</param>
    protected internal override void CheckOut(string filePath) {
      this.OnFileChanged(filePath, FileChangeType.LockEdit);
      this.GetRootedWorkspace(filePath).PendChange(ChangeType.Edit, filePath);
    }

    /// <summary>
    /// Add a new file to source control.
    /// </summary>
    /// <param name="filePath">Path of the file to add to source control.</param>
    protected internal override void Add(string filePath) {
      this.OnFileChanged(filePath, FileChangeType.LockAdd);
      this.GetRootedWorkspace(filePath).PendChange(ChangeType.Add, filePath);
    }

    private static string AppendRenravelVersion() {
      return $"[Renravel {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion}]";
    }

    /// <summary>
    /// Appends the product version of this assembly to the comment. An empty comment becomes the
    /// version tag alone.
    /// </summary>
    private static string AppendRenravelVersion(string comment) {
      string renravelVersionComment = $"[Renravel {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion}]";
      if (!comment.IsEmpty())
        return $"{comment} {renravelVersionComment}";
      else
        return renravelVersionComment;
    }

    /// <summary>
    /// Reuses or creates the named workspace and ensures the local folder exists and is mapped. The
    /// TryCreate result is ignored, so the workspace out value is expected to be set either way.
    /// </summary>
    private static TfsWorkspace CreateWorkspace(string workspaceName, TfsCollection collection, string workspaceServerPath, string workspaceLocalPath) {
      TfsWorkspace tfsWorkspace;
      collection.TryCreateWorkspace(workspaceName, out tfsWorkspace);

      if (!Directory.Exists(workspaceLocalPath))
        Directory.CreateDirectory(workspaceLocalPath);

      if (!tfsWorkspace.IsLocalPathMapped(workspaceLocalPath))
        tfsWorkspace.TryCreateMapping(TfsPathUtil.ResolveServerPath(workspaceServerPath),
          workspaceLocalPath);
      return tfsWorkspace;
    }

    /// <summary>
    /// Flag precedence: Add, then Delete, then Rename, then Edit. A pending change with several
    /// flags reports only the first that applies.
    /// </summary>
    private ComponentChangeType GetComponentChangeType(TfsPendingChange pendingChange) {

      if (pendingChange.IsAdd)
        return ComponentChangeType.Add;

      if (pendingChange.IsDelete)
        return ComponentChangeType.Delete;

      if (pendingChange.IsRename)
        return ComponentChangeType.Rename;

      if (pendingChange.IsEdit)
        return ComponentChangeType.Edit;

      return ComponentChangeType.None;
    }

    private TfsPendingChangeCollection GetTfsPendingChanges(ProjectDco projectDco) {
      var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);

      TfsRootedWorkspace rw =
        this.GetRootedWorkspace(this.WorkspaceName, collection, this.GetServerProjectPath(projectDco),
          this.FileSystemPathDao.GetProjectPath(projectDco));

      return rw.GetPendingChanges();
    }

    /// <summary>
    /// Synchronizes a shared library from another project with the one defined for the current project.
    /// </summary>
    /// <param name="libraryDco">The connecting library in the current project.</param>
    /// <param name="destinationProjectDco">The destination project.</param>
    private void SynchronizeRemoteLibrary(LibraryDco libraryDco, ProjectDco destinationProjectDco, FileLocationDao destinationLocationDao) {

      // Pulls the shared library from its server path into a temporary folder and syncs it into
      // the destination project's local copy, pending the matching changes through
      // destinationLocationDao.
      var collection = this.GetTfsServer().GetCollection(this.TfsLocationDco.CollectionName, this.TfsLocationDco.BaseServerPath);
      var serverLibraryPath = TfsPathUtil.Combine(this.TfsLocationDco.BaseServerPath, libraryDco.Name);
      var localLibraryPath = this.FileSystemPathDao.GetLibraryPath(destinationProjectDco, libraryDco);
      var languagePart = string.Empty;
      if (libraryDco.LocalizationCountryCode != null)
        languagePart = "." + libraryDco.LocalizationCountryCode;

      // ensure that local project path exists and that the local library directory exists
      if (!this.FileSystemAccessService.DirectoryExists(localLibraryPath)) {
        // A newly created library folder is pended as an add in the destination.
        this.FileSystemAccessService.CreateDirectory(localLibraryPath);
        destinationLocationDao.Add(localLibraryPath);
      }

      // create a temporary local source path
      var temporaryLocalPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      this.FileSystemAccessService.CreateDirectory(temporaryLocalPath);

      try {
        // get the current library from source control to temporary location
        collection.DownloadFromServer(serverLibraryPath + languagePart, temporaryLocalPath, true);

        var addedFiles = new List<string>();
        
        // sync library files from temporary library path to real local library path
        this.FileSystemAccessService.SynchronizeFolders(Path.Combine(temporaryLocalPath, libraryDco.Name) + languagePart, localLibraryPath,
           
          // add
          (source, destination) => {
            if (this.FileSystemAccessService.IsDirectory(source))
              this.FileSystemAccessService.CreateDirectory(destination);
            else {
              this.FileSystemAccessService.CopyFile(source, destination);
            }
            addedFiles.Add(destination);
          },

          // delete
          file => {
            destinationLocationDao.Delete(file, false);
          },

          // update
          (file, updatedFile) => {
            destinationLocationDao.CheckOut(file);
            this.FileSystemAccessService.CopyFile(updatedFile, file);
          },

          // additional checks
          path => (libraryDco.LocalizationCountryCode != null || !path.StartsWith("Localization")));

        var rootedWorkspace = this.GetRootedWorkspace(this.FileSystemPathDao.GetProjectPath(destinationProjectDco));
        // Adds are pended only when the destination is itself a TFS location.
        if (addedFiles.Count > 0 && destinationLocationDao is TfsLocationDao) {
          // only pend add -> file is added when PendAdd is called
          this.OnFileChanged(addedFiles, FileChangeType.LockAdd);
          rootedWorkspace.PendChange(ChangeType.Add, addedFiles.ToArray());
        }
      }
      finally {
        try {
          this.FileSystemAccessService.PurgeDirectoryContents(temporaryLocalPath, true, false);
          this.FileSystemAccessService.RemoveDirectory(temporaryLocalPath);
        }
        catch (Exception) {
          // Failure to perform a cleanup is not a problem
        }
      }
    }

    /// <summary>
    /// Updates the local copy of the library with the latest version from source control.
    /// </summary>
    /// <param name="projectDco">Contains the information that describes the project.</param>
    /// <param name="libraryDco">The library.</param>
    private void SynchronizeLocalLibrary(ProjectDco projectDco, LibraryDco libraryDco) {
      try {
        var localLibraryPath = this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco);

        var getLocalProjectModelPaths = this.GetLocalProjectModelPaths(localLibraryPath);
        this.GetRootedWorkspace(localLibraryPath).SynchronizeWithServer(getLocalProjectModelPaths);

      }
      catch (Exception ex) {
        var libraryName = ExceptionLogger.Try(() => libraryDco.Name);
        ExceptionLogger.LogException(ex, "synchronizing local library [{0}]", libraryName);
        throw;
      }
    }

    private VersionControlStatusInfo ConvertSourceControlStatusInfo2VersionControlStatusInfo(SourceControlStatusInfo sourceControlStatusInfo) {
      return new VersionControlStatusInfo((VersionControlStatus)sourceControlStatusInfo.SourceControlStatus) {
        CheckedOutTo = sourceControlStatusInfo.CheckedOutTo,
        IsAdd = sourceControlStatusInfo.IsAdd,
        IsDelete = sourceControlStatusInfo.IsDelete
      };
    }

    private IEnumerable<string> GetLocalProjectModelPaths(string projectPath) {
      return this.FileSystemAccessService.EnumerateFileSystemEntriesByExtension(projectPath, new[] { this.Settings.DeletedModelFileExtension }, false, true);
    }

    private TfsRootedWorkspace GetRootedWorkspace(string workspaceName, TfsCollection collection, string workspaceServerPath,
      string workspaceLocalPath) {
      return CreateWorkspace(workspaceName, collection, workspaceServerPath, workspaceLocalPath)
        .CreateRootedWorkspace(workspaceLocalPath);
    }

    private TfsRootedWorkspace GetRootedWorkspace(string localItemPath) {
      return TfsRootedWorkspace.GetWorkspaceForLocalPath(localItemPath, this.GetTfsServer());
    }

    /// <summary>
    /// Lazily creates the server for this URI and caches it for the life of the process.
    /// </summary>
    private TfsServer GetTfsServer() {
      TfsServer tfsServer;

      lock (TFSSERVER_CACHE) {
        if (!TFSSERVER_CACHE.TryGetValue(this.TfsLocationDco.ServerUri, out tfsServer)) {
          tfsServer = this.CreateTfsServer(this.TfsLocationDco.ServerUri);
          TFSSERVER_CACHE[this.TfsLocationDco.ServerUri] = tfsServer;
        }
      }

      return tfsServer;
    }

    private TfsServer CreateTfsServer(Uri serverUri) {
      try {
        return new TfsServer(serverUri);
      }
      catch (FileNotFoundException e) {
        // A missing client assembly shows up as FileNotFoundException and is turned into a clearer
        // exception.
        throw new TfsLibrariesNotInstalledException("TFS Client Object Model libraries are not installed.  Please visit http://visualstudiogallery.msdn.microsoft.com/a37e19fb-3052-4fc9-bef7-4a4682069a75 to install.", e);
      }
    }

    private string GetServerProjectPath(ProjectDco projectDco) {
      // A null group puts the project directly under the base path.
      var path = Path.Combine(projectDco.Group ?? string.Empty, projectDco.Name);
      return TfsPathUtil.BuildAbsoluteServerPath(this.TfsLocationDco.BaseServerPath, path);
    }

    private string GetDesiredServerLibraryPath(ProjectDco projectDco, LibraryDco libraryDco) {
      // The server path of the library is derived from where its local folder sits relative to the
      // project folder.
      return TfsPathUtil.TranslateLocalPath(this.FileSystemPathDao.GetLibraryPath(projectDco, libraryDco), this.FileSystemPathDao.GetProjectPath(projectDco), this.GetServerProjectPath(projectDco));
    }

    private void CheckInWithRenravelVersion(string localProjectConfigPath) {
      this.GetRootedWorkspace(localProjectConfigPath).CheckIn(AppendRenravelVersion());
      OnFileChanged(localProjectConfigPath, FileChangeType.Rewrite);
    }

    private IEnumerable<EditedComponentDco> GetEditedComponentsFor(ProjectDco projectDco, Func<string, LibraryDco> getLibraryForFile,
      Dictionary<FileDetailDco, ComponentChangeType> edited2Components) {
      var result = new List<EditedComponentDco>();
      // Every interface declared beside IEditableComponentDao that extends it and is registered gets
      // a chance to claim the changed files. A file claimed by no DAO produces no entry.
      var editableComponentDaos = typeof(IEditableComponentDao).Assembly.GetInterfacesExtending<IEditableComponentDao>();

      foreach (var editableComponentDao in editableComponentDaos) {
        if (ServiceFactory.Current.IsRegistered(editableComponentDao)) {
          Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos;
          ((IEditableComponentDao)ServiceFactory.Current.Create(editableComponentDao))
            .LoadComponentDefinitions(projectDco, getLibraryForFile, edited2Components.Select(file => file.Key), out editableComponentDcos);

          foreach (var editableComponentDco in editableComponentDcos) {
            var changeType = edited2Components[editableComponentDco.Key];
            result.Add(new EditedComponentDco(editableComponentDco.Value, changeType));
          }
        }
      }

      return result;
    }

    private void CopyAddedPath(string source, string destination) {
      if (this.FileSystemAccessService.IsDirectory(source)) {
        this.FileSystemAccessService.CreateDirectory(destination);
        this.Add(destination);
      }
      else if (Path.GetExtension(source).RemoveAll(".") != this.Settings.DeletedModelFileExtension) {
        this.FileSystemAccessService.CopyFile(source, destination);
        this.Add(destination);
      }
    }

    private void UpdateFile(string file, string updatedFile) {
      this.CheckOut(file);
      this.FileSystemAccessService.CopyFile(updatedFile, file);
    }

    /// <summary>
    /// TFS location DAO transaction.
    /// </summary>
    private class TfsLocationDaoTransaction : ILocationDaoTransaction {

      private readonly TfsLocationDao tfsLocationDao;
      private readonly TfsPendingChangeCollection initialPendingChanges;
      private readonly ProjectDco projectDco;

      public TfsLocationDaoTransaction(TfsLocationDao tfsLocationDao, ProjectDco projectDco) {
        this.tfsLocationDao = tfsLocationDao;
        this.projectDco = projectDco;
        // Snapshots the pending changes when the transaction starts. Commit and Rollback act only
        // on changes under those local items.
        this.initialPendingChanges = tfsLocationDao.GetTfsPendingChanges(projectDco);
      }

      /// <summary>
      /// Commits this instance.
      /// </summary>
      public void Commit() {

        var collection = this.tfsLocationDao.GetTfsServer().GetCollection(this.tfsLocationDao.TfsLocationDco.CollectionName, this.tfsLocationDao.TfsLocationDco.BaseServerPath);
        var rootedWorkspace = this.tfsLocationDao.GetRootedWorkspace(this.tfsLocationDao.WorkspaceName, collection, this.tfsLocationDao.GetServerProjectPath(this.projectDco), this.tfsLocationDao.FileSystemPathDao.GetProjectPath(this.projectDco));

        // Checks in only the changes under the snapshot's items, leaving later unrelated changes
        // pending.
        var toCheckIn = rootedWorkspace.GetPendingChanges(this.initialPendingChanges.Select(pendingChange => pendingChange.LocalItem));
        rootedWorkspace.CheckIn(toCheckIn, TfsLocationDao.AppendRenravelVersion());

        // After the check-in, local files and folders of items deleted on the server are removed
        // from disk.
        foreach (var deleted in rootedWorkspace.FindDeletedItems())
        {
          if (this.tfsLocationDao.FileSystemAccessService.IsDirectory(deleted))
          {
            this.tfsLocationDao.FileSystemAccessService.PurgeDirectoryContents(deleted, true, false);
            this.tfsLocationDao.FileSystemAccessService.RemoveDirectory(deleted);
          }

          if (this.tfsLocationDao.FileSystemAccessService.FileExists(deleted))
          {
            this.tfsLocationDao.FileSystemAccessService.DeleteFile(deleted);
          }
        }
      }

      /// <summary>
      /// Rollbacks this instance.
      /// </summary>
      public void Rollback() {
        var collection = this.tfsLocationDao.GetTfsServer().GetCollection(this.tfsLocationDao.TfsLocationDco.CollectionName, this.tfsLocationDao.TfsLocationDco.BaseServerPath);
        var rootedWorkspace = this.tfsLocationDao.GetRootedWorkspace(this.tfsLocationDao.WorkspaceName, collection, this.tfsLocationDao.GetServerProjectPath(this.projectDco), this.tfsLocationDao.FileSystemPathDao.GetProjectPath(this.projectDco));

        // Undoes the snapshot's pending changes and then deletes local files that exist only
        // locally and are not pending, undoing the files created during the transaction.
        var pendingChanges = rootedWorkspace.GetPendingChanges(this.initialPendingChanges.Select(pendingChange => pendingChange.LocalItem));
        rootedWorkspace.Undo(pendingChanges.Select(pendingChange => pendingChange.LocalItem).ToArray());

        foreach (var path in rootedWorkspace.RetrieveTreeDifferences().OnlyLocalNonPending) {
          if (this.tfsLocationDao.FileSystemAccessService.FileExists(path))
            this.tfsLocationDao.FileSystemAccessService.DeleteFile(path);
        }
      }
    }
  }
}
