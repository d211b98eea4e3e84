/*
 * Integration tests for the storage data-access layer. They run against a local-folder location
 * and a version-controlled location whose server is also a folder under a per-test temporary root.
 * The constructor fills a Unity container with a proxy for ISettings and an event recorder, points
 * the global ServiceLocator at that container, and runs the Common and Dal assembly initialisers,
 * so the DAOs resolved later come from these registrations. xUnit creates a new instance for each
 * test, so each test gets a fresh root and container, and Dispose deletes the whole root tree. The
 * CreateProject and OpenProject helpers write a project with one library and one entity through a
 * location DAO, then read it back the way the studio does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using CommonServiceLocator;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Utility.TeamFoundation;
using Renravel.Utility.TeamFoundation.Exceptions;
using Unity;
using Xunit;

namespace Storage.Tests
{
    /// <summary>
    /// Test double for the studio's ISettings (003 Settings): model extensions as 003 sets them, the test's locations.
    /// </summary>
    internal class SettingsProxy : RealProxy
    {
        /// <summary>
        /// Locations returned for ProjectLocations, set once by the constructor.
        /// </summary>
        private readonly LocationSettings[] _locations;

        public SettingsProxy(LocationSettings[] locations) : base(typeof(ISettings)) { _locations = locations; }

        /// <summary>
        /// Every ISettings member call lands here; property reads arrive under their getter names
        /// such as get_ProjectLocations, and any member not listed returns null.
        /// </summary>
        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            // Single-argument calls carry a model type, which is kept as text for the branches
            // below.
            var modelType = call.ArgCount == 1 ? Convert.ToString(call.Args[0]) : null;
            object result;
            switch (call.MethodName)
            {
                case "get_ProjectLocations": result = _locations; break;
                case "get_DeletedModelFileExtension": result = "deleted"; break;
                case "get_EntityModelFileExtension": result = "emx"; break;
                case "get_TfsWorkspaceName": result = "StorageTests"; break;
                // Entity models map to emx; any other model type maps to its lowercased name, so
                // its files use that extension.
                case "GetFileExtensionForModel": result = ModelType.Entity.Equals(call.Args[0]) ? "emx" : modelType.ToLowerInvariant(); break;
                case "GetStorageFolderNameForModel": result = modelType; break;
                default: result = null; break;
            }

            // Wraps the result as the call's return value, with no out arguments and no exception.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// Test double for the studio's IEventManager (026 EventManager): keeps what is published.
    /// </summary>
    internal class RecordingEventManager : IEventManager
    {
        /// <summary>
        /// Payloads in publication order, which tests search for expected events.
        /// </summary>
        public readonly List<EventDataBase> Published = new List<EventDataBase>();

        /// <summary>
        /// Publishing only records the payload; subscriptions return null tokens and never invoke
        /// their handlers.
        /// </summary>
        public void Publish<TEvent, TPayload>(TPayload payload) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase => Published.Add(payload);

        public Prism.Events.SubscriptionToken Subscribe<TEvent, TPayload>(Action<TPayload> eventHandler, Predicate<TPayload> filter, Prism.Events.ThreadOption threadOption) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase => null;

        public Prism.Events.SubscriptionToken SubscribeWhenActive<TEvent, TPayload>(Prism.IActiveAware activeAwareObject, Action<TPayload> eventHandler, Predicate<TPayload> filter) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase => null;

        public void Unsubscribe<TEvent>(Prism.Events.SubscriptionToken token) where TEvent : Prism.Events.EventBase, new() { }
    }

    /// <summary>
    /// Lets the global ServiceLocator resolve services from the test's Unity container, by type and
    /// optional key.
    /// </summary>
    internal class UnityLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityLocator(IUnityContainer container) { _container = container; }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }

    public class StorageTests : IDisposable
    {
        /// <summary>
        /// A unique root per instance keeps tests apart even when they run in the same process.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "Storage.Tests." + Guid.NewGuid().ToString("N"));
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly RecordingEventManager _events = new RecordingEventManager();
        private readonly LocationSettings _local;
        private readonly LocationSettings _team;

        public StorageTests()
        {
            _local = new LocationSettings(LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(_root, "local") };
            // The version-controlled location uses a folder path as its server address; its
            // collection and base path become folders below it.
            _team = new LocationSettings(LocationType.TeamFoundationServer, "Team")
            {
                LocalProjectPath = Path.Combine(_root, "workspace"),
                ServerUri = new Uri(Path.Combine(_root, "server")),
                CollectionName = "Collection",
                BaseServerPath = "$/Base"
            };
            // Pre-creates the server folder for the collection and base path; checked-in files end
            // up below it, as the last assertion in the team test shows.
            Directory.CreateDirectory(Path.Combine(_root, "server", "Collection", "$", "Base"));

            // The transparent proxy is what implements ISettings, with each call routed to
            // SettingsProxy.Invoke.
            _container.RegisterInstance((ISettings)new SettingsProxy(new[] { _local, _team }).GetTransparentProxy());
            _container.RegisterInstance<IEventManager>(_events);
            // The locator provider is process-wide, so each test instance points it back at its
            // own container.
            ServiceLocator.SetLocatorProvider(() => new UnityLocator(_container));
            // The static factory is cleared before the initialisers run; like the locator
            // provider, it is shared across the process.
            ServiceFactory.Current = null;
            new Renravel.Common.AssemblyInitializer(_container).Initialize();
            // Common is initialised before Dal; afterwards the container resolves the location
            // factory and the project, library and path DAOs used below.
            new Renravel.Dal.AssemblyInitializer(_container).Initialize();
        }

        public void Dispose()
        {
            // Recursive delete also removes the server folder and any other workspace folders.
            Directory.Delete(_root, true);
        }

        private T Get<T>() => _container.Resolve<T>();

        /// <summary>
        /// Builds the version-control DAO directly from the team settings, using dependencies
        /// resolved from the container.
        /// </summary>
        private TfsLocationDao TeamDao() => new TfsLocationDao((TfsLocationDco)LocationDco.FromLocationSettings(_team), Get<ISettings>(), Get<ILibraryDao>(), Get<IProjectDao>(), Get<IFileSystemPathDao>());

        /// <summary>Creates project Sales/Shop with its own library Orders holding the entity Order, through the location's DAO.</summary>
        private PersistencePathDetailsDco CreateProject(ILocationDao locationDao, LocationSettings location)
        {
            // Library and project get fresh identifiers, so no two tests produce the same ids.
            var library = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Orders");
            var project = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Sales")
            {
                LocationDco = LocationDco.FromLocationSettings(location),
                AttachedLibraryIds = new[] { library.Id }
            };
            // The project is created before its library, since CreateLibrary takes the project.
            locationDao.CreateProject(project);
            locationDao.CreateLibrary(project, library);
            var model = new PersistencePathDetailsDco(project, library, ComponentType.Model, ModelType.Entity, Identifier.Parse(Guid.NewGuid().ToString()));
            // The model's folder and file must exist before Add registers the model with the
            // location.
            Directory.CreateDirectory(Path.GetDirectoryName(model.GetPersistencePath()));
            WriteEntity(model, "Order");
            locationDao.Add(model);
            return model;
        }

        /// <summary>
        /// The entity file is a minimal XML definition; OpenProject reports its EntityName, so
        /// rewriting it changes the listed name.
        /// </summary>
        private static void WriteEntity(PersistencePathDetailsDco model, string name)
            => File.WriteAllText(model.GetPersistencePath(), new XElement("EntityDefinition", new XAttribute("EntityId", model.ModelIdentifier), new XAttribute("EntityName", name)).ToString());

        /// <summary>Opens the project from its Project.config as the studio does and lists libraries with their model names.</summary>
        private List<string> OpenProject(PersistencePathDetailsDco model)
        {
            // Loads the project from its Project.config path, then lists each library's models as
            // Library/Model.
            var project = Get<IProjectDao>().LoadProject(Get<IFileSystemPathDao>().GetProjectConfigPath(model.ProjectDco));
            return Get<ILibraryDao>().RetrieveLibraryData(project)
                .SelectMany(library => Get<ILibraryDao>().RetrieveModels(project, library).Select(dco => library.Name + "/" + dco.Name)).ToList();
        }

        [Fact]
        public void LocalProjectIsListedSavedAndDeleted()
        {
            // For local-folder settings the factory returns the local file-system DAO, as the next
            // assertion checks.
            var locationDao = Get<ILocationDaoFactory>().Create(LocationDco.FromLocationSettings(_local));
            var model = CreateProject(locationDao, _local);

            Assert.IsType<LocalFileSystemLocationDao>(locationDao);
            Assert.Equal(new[] { "Orders/Order" }, OpenProject(model));
            Assert.True(File.Exists(Get<IFileSystemPathDao>().GetProjectMaskConfigPath(model.ProjectDco)));

            WriteEntity(model, "PurchaseOrder");
            Assert.Equal(new[] { "Orders/PurchaseOrder" }, OpenProject(model));

            // Deleting keeps the file renamed with the deleted extension that the settings proxy
            // supplies, and the model drops out of the listing.
            locationDao.Delete(model);
            Assert.Empty(OpenProject(model));
            Assert.True(File.Exists(model.GetPersistencePath() + ".deleted"));
        }

        [Fact]
        public void TeamProjectOpensThroughVersionControlAndReportsCheckOutStatus()
        {
            var locationDao = TeamDao();
            var model = CreateProject(locationDao, _team);
            // Checks in the whole local project, then removes the local copy so the project can
            // only come back from the server.
            locationDao.CheckIn(new[] { _team.LocalProjectPath }, "Created");
            Directory.Delete(_team.LocalProjectPath, true);

            var project = locationDao.GetProjectData().Single();
            // PrepareProjectLoad fetches the project into the workspace before it can be opened
            // from Project.config.
            locationDao.PrepareProjectLoad(project);
            Assert.Equal(new[] { "Orders/Order" }, OpenProject(model));
            Assert.Equal(VersionControlStatus.Available, locationDao.GetVersionControlStatus(model).VersionControlStatus);

            locationDao.CheckOut(model);
            // Checking out publishes a LockEdit file-change event for the model's path.
            Assert.Contains(_events.Published.OfType<FileChangedEventData>(), change => change.FilePath == model.GetPersistencePath() && change.FileChangeType == FileChangeType.LockEdit);
            Assert.Equal(VersionControlStatus.CheckedOutToCurrentUser, locationDao.GetVersionControlStatus(model).VersionControlStatus);
            WriteEntity(model, "PurchaseOrder");
            locationDao.CheckIn(model);

            Assert.Equal(VersionControlStatus.Available, locationDao.GetVersionControlStatus(model).VersionControlStatus);
            Assert.Equal(1, locationDao.GetProjectData().Count());
            // The server copy is found by swapping the workspace root for the server base folder;
            // it must hold the name written before check-in.
            Assert.Contains("PurchaseOrder", File.ReadAllText(model.GetPersistencePath().Replace(_team.LocalProjectPath, Path.Combine(_root, "server", "Collection", "$", "Base"))));
        }

        [Fact]
        public void UnreachableTeamServerGivesOfflineLocation()
        {
            // The server address points to a folder that does not exist, so the factory returns
            // the offline DAO.
            var unreachable = new LocationSettings(LocationType.TeamFoundationServer, "Team") { ServerUri = new Uri(Path.Combine(_root, "missing")), CollectionName = "Collection" };

            Assert.IsType<OfflineTfsLocationDao>(Get<ILocationDaoFactory>().Create(LocationDco.FromLocationSettings(unreachable)));
        }

        [Fact]
        public void ItemsLockedInAnotherWorkspaceAreRefused()
        {
            var locationDao = TeamDao();
            var model = CreateProject(locationDao, _team);
            var configPath = Get<IFileSystemPathDao>().GetProjectConfigPath(model.ProjectDco);
            locationDao.CheckIn(new[] { _team.LocalProjectPath }, "Created");

            var otherPath = Path.Combine(_root, "other");
            Directory.CreateDirectory(otherPath);
            // A second workspace maps the same base path to another folder and pends edits on both
            // the model and the project config, locking them there.
            new TfsServer(_team.ServerUri).GetCollection("Collection", "$/Base").TryCreateWorkspace("Other", out var workspace);
            workspace.CreateMapping("$/Base", otherPath);
            var other = workspace.CreateRootedWorkspace(otherPath);
            other.GetLatest();
            other.PendChange(ChangeType.Edit, model.GetPersistencePath().Replace(_team.LocalProjectPath, otherPath));
            other.PendChange(ChangeType.Edit, configPath.Replace(_team.LocalProjectPath, otherPath));

            // With those locks held elsewhere, the model reads as unavailable, checking out
            // throws, committing the config fails, and this workspace has no pending changes.
            Assert.Equal(VersionControlStatus.Unavailable, locationDao.GetVersionControlStatus(model).VersionControlStatus);
            Assert.Throws<TfsException>(() => locationDao.CheckOut(model));
            Assert.False(locationDao.TryAtomicCommitProjectConfig(model.ProjectDco));
            Assert.Equal(0, locationDao.GetPendingChangeCount(model.ProjectDco, false));
        }

        [Fact]
        public void ForcedGetWithOutputDownloadsTheFilesItReports()
        {
            var locationDao = TeamDao();
            var model = CreateProject(locationDao, _team);
            locationDao.CheckIn(new[] { _team.LocalProjectPath }, "Created");

            var otherPath = Path.Combine(_root, "other");
            Directory.CreateDirectory(otherPath);
            new TfsServer(_team.ServerUri).GetCollection("Collection", "$/Base").TryCreateWorkspace("Other", out var workspace);
            workspace.CreateMapping("$/Base", otherPath);
            // The forced get must list the model among the new files and actually write it into
            // the other folder.
            workspace.GetLatestWithOutput(otherPath, out var newFiles, out _, true);

            var otherModel = model.GetPersistencePath().Replace(_team.LocalProjectPath, otherPath);
            Assert.Contains(otherModel, newFiles);
            Assert.True(File.Exists(otherModel));
        }

        [Fact]
        public void MappingAFolderMappedByAnotherWorkspaceFails()
        {
            var otherPath = Path.Combine(_root, "other");
            Directory.CreateDirectory(otherPath);
            var collection = new TfsServer(_team.ServerUri).GetCollection("Collection", "$/Base");
            collection.TryCreateWorkspace("Other", out var workspace);
            workspace.CreateMapping("$/Base", otherPath);
            // The third workspace tries to map a folder that Other already maps, which must fail.
            collection.TryCreateWorkspace("Third", out var third);

            Assert.Throws<TfsException>(() => third.CreateMapping("$/Base", otherPath));
        }

        [Fact]
        public void SynchronizingReportsNoExcludedFileForDeletion()
        {
            var otherPath = Path.Combine(_root, "other");
            Directory.CreateDirectory(otherPath);
            new TfsServer(_team.ServerUri).GetCollection("Collection", "$/Base").TryCreateWorkspace("Other", out var workspace);
            workspace.CreateMapping("$/Base", otherPath);
            // A local file ending in the deleted extension, which synchronisation must leave
            // alone.
            var marker = Path.Combine(otherPath, "Order.emx.deleted");
            File.WriteAllText(marker, string.Empty);
            List<string> toDelete = null;

            // The callback receives the files proposed for deletion; the assertion needs it to
            // have been called, since toDelete starts as null.
            workspace.CreateRootedWorkspace(otherPath).SynchronizeWithServer(new[] { marker }, files => toDelete = files.ToList(), out _, out _);

            Assert.DoesNotContain(marker, toDelete);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void DeletingModelNeverCheckedInRemovesItsFile()
        {
            var locationDao = TeamDao();
            var model = CreateProject(locationDao, _team);
            // Creating the project leaves pending changes that were never checked in; the count is
            // taken before the delete.
            var pending = locationDao.GetPendingChangeCount(model.ProjectDco, false);

            // Deleting a model that was never checked in removes its file outright, without a
            // .deleted copy, and drops one pending change.
            locationDao.Delete(model);

            Assert.False(File.Exists(model.GetPersistencePath()));
            Assert.False(File.Exists(model.GetPersistencePath() + ".deleted"));
            Assert.Equal(pending - 1, locationDao.GetPendingChangeCount(model.ProjectDco, false));
        }
    }
}
