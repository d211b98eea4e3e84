/*
 * Exercises the studio's build pipeline against a temporary folder. The constructor builds a Unity
 * container by hand. It registers the settings and a silent event manager, maps interfaces by
 * reflection, points the common service locator at the container, and copies the generated app's
 * runtime assembly into CoreDlls. Each test writes a small project through the data access layer
 * with WriteProject and wraps it in a RenravelProject whose build and error events
 * NewRenravelProject collects into _stages and _errors. The test then checks identity settings,
 * stage events or reported errors. Dispose restores the working directory and deletes the
 * GUID-named root, so test instances never share project files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using Unity;
using Xunit;

namespace Build.Tests
{
    /// <summary>
    /// Adapts the Unity container to the CommonServiceLocator base class, so code that asks
    /// ServiceLocator.Current for a service gets it from this test's container; the base class
    /// routes its single and all-instance lookups through the two overrides below.
    /// </summary>
    internal class UnityLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityLocator(IUnityContainer container) { _container = container; }

        /// <summary>
        /// A null key resolves the unnamed registration, and a name picks a named one, such as the
        /// serializers that InitializeModel registers under their type names.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        /// <summary>
        /// Yields what Unity's ResolveAll returns for the type, which covers the named serializer
        /// and translator registrations made in InitializeModel.
        /// </summary>
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }

    /// <summary>Test double for the studio's IEventManager (026 EventManager): drops what is published.</summary>
    internal class SilentEventManager : IEventManager
    {
        /// <summary>
        /// Publishing does nothing, so build code that raises studio events runs without a Prism
        /// event aggregator behind it.
        /// </summary>
        public void Publish<TEvent, TPayload>(TPayload payload) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase { }

        /// <summary>
        /// The handler is never stored or called, and every caller receives null as its
        /// subscription token.
        /// </summary>
        public Prism.Events.SubscriptionToken Subscribe<TEvent, TPayload>(Action<TPayload> eventHandler, Predicate<TPayload> filter, Prism.Events.ThreadOption threadOption) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase => null;

        public Prism.Events.SubscriptionToken SubscribeWhenActive<TEvent, TPayload>(Prism.IActiveAware activeAwareObject, Action<TPayload> eventHandler, Predicate<TPayload> filter) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase => null;

        public void Unsubscribe<TEvent>(Prism.Events.SubscriptionToken token) where TEvent : Prism.Events.EventBase, new() { }
    }

    public partial class BuildTests : IDisposable
    {
        /// <summary>
        /// Each test instance roots its projects and build output in its own temporary folder,
        /// named with a GUID in N format (32 hex digits, no dashes), which Dispose deletes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "Build.Tests." + Guid.NewGuid().ToString("N"));
        private readonly IUnityContainer _container = new UnityContainer();
        /// <summary>
        /// _stages and _errors receive every build-stage and error event in arrival order; the
        /// tests inspect them after Build returns.
        /// </summary>
        private readonly List<RenravelBuildDetail> _stages = new List<RenravelBuildDetail>();
        private readonly List<RenravelErrorDetail> _errors = new List<RenravelErrorDetail>();
        /// <summary>
        /// Captured before any test code runs, so Dispose can put the process back where it
        /// started.
        /// </summary>
        private readonly string _startDirectory = Directory.GetCurrentDirectory();

        public BuildTests()
        {
            // The studio's Settings constructor roots its default folders at the Windows system drive, which Mono
            // does not have: the test uses the same class with its build folder set directly.
            var settings = (MiriRa.Configuration.Settings)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MiriRa.Configuration.Settings));
            // GetUninitializedObject skips every constructor and field initializer, so only
            // BuildPath and ThemeResourceBasePath are set here and every other member of Settings
            // keeps its default of null, zero or false.
            typeof(MiriRa.Configuration.Settings).GetProperty("BuildPath").SetValue(settings, Path.Combine(_root, "build"));
            typeof(MiriRa.Configuration.Settings).GetProperty("ThemeResourceBasePath").SetValue(settings, Path.Combine("View", "Styles", "skins"));
            _container.RegisterInstance<Renravel.Common.Configuration.ISettings>(settings);
            _container.RegisterInstance<IEventManager>(new SilentEventManager());
            // From here on, each request for ServiceLocator.Current gets a new UnityLocator over
            // this test's container.
            ServiceLocator.SetLocatorProvider(() => new UnityLocator(_container));
            // Cleared first so that a ServiceFactory left by an earlier test instance is not the
            // one registered; the container receives whatever the getter returns after the reset.
            ServiceFactory.Current = null;
            _container.RegisterInstance(ServiceFactory.Current);
            new Renravel.Common.AssemblyInitializer(_container).Initialize();
            // Runs between the two assembly initializers and fills in the model assembly's
            // registrations by reflection; see InitializeModel.
            InitializeModel();
            new Renravel.Dal.AssemblyInitializer(_container).Initialize();

            // The studio ships the generated app's runtime in CoreDlls beside itself.
            var coreDlls = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoreDlls")).FullName;
            // The overwrite flag is true because every test instance copies to the same CoreDlls
            // folder under the test binaries' base directory.
            File.Copy(typeof(VelroLor.Core.Configuration.AppSettings).Assembly.Location, Path.Combine(coreDlls, "VelroLor.Core.dll"), true);
        }

        /// <summary>
        /// What MiriRa.AssemblyInitializer registers, skipping the types Mono cannot load (those built on WPF).
        /// </summary>
        private void InitializeModel()
        {
            var model = typeof(MiriRa.AssemblyInitializer).Assembly;
            // These two diagram services are registered by hand, the relocator only under the name
            // ProcessDiagram.
            _container.RegisterType<Mindscape.WpfDiagramming.Foundation.IDiagramNodeRemover, MiriRa.Common.DiagramNodeRemover>()
                      .RegisterType<Mindscape.WpfDiagramming.Foundation.IDiagramConnectionRelocator, MiriRa.Process.ProcessDiagramConnectionRelocator>("ProcessDiagram");
            // Each serializer or translator contract gets one named registration per concrete
            // implementation, named by the implementing type's simple name. Several
            // implementations can therefore live side by side and be resolved by name or all
            // together.
            foreach (var named in new[] { typeof(IProcessNodeXmlSerializer), typeof(IProcessNodeConnectionXmlSerializer), typeof(MiriRa.Translation.ITranslator) })
            {
                foreach (var type in Implementations(model, named)) _container.RegisterType(named, type, type.Name);
            }
            // The model's own interfaces are matched to implementations in the same assembly; any
            // contract already registered above is skipped.
            MapInterfaces(model, model);
            // Registered before the following passes, which skip contracts that already have a
            // registration.
            _container.RegisterType<IProjectLocationService, ProjectLocationService>()
                      .RegisterType<MiriRa.Data.IDataChangeProjectLocationService, MiriRa.Data.DataChangeProjectLocationService>();
            // Contracts declared beside ISettings are filled from the model assembly. The
            // diagramming library's contracts are filled from the assembly that holds
            // DiagramConnectionBuilder.
            MapInterfaces(typeof(Renravel.Common.Configuration.ISettings).Assembly, model);
            MapInterfaces(typeof(Mindscape.WpfDiagramming.Foundation.IDiagramConnectionBuilder).Assembly, typeof(MiriRa.Common.DiagramConnectionBuilder).Assembly);
        }

        /// <summary>
        /// If some types cannot load, GetTypes throws ReflectionTypeLoadException, whose Types
        /// array holds null where loading failed; the non-null entries are the types that did load
        /// and are kept.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException exception) { return exception.Types.Where(type => type != null); }
        }

        /// <summary>
        /// Only concrete classes count: interfaces and abstract types are dropped, so the container
        /// can construct every result.
        /// </summary>
        private static List<Type> Implementations(Assembly assembly, Type contract) =>
            LoadableTypes(assembly).Where(type => !type.IsInterface && !type.IsAbstract && Implements(type, contract)).ToList();

        private static bool Implements(Type type, Type contract)
        {
            // If the assignability check throws TypeLoadException, the type is counted as not
            // implementing the contract instead of aborting the scan.
            try { return contract.IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }

        /// <summary>
        /// Registers each interface in contracts that has no registration yet, but only when
        /// exactly one concrete class in implementations implements it. With zero or two or more
        /// candidates the interface stays unregistered, so an ambiguous contract needs a hand-made
        /// registration before this runs. A class carrying SingletonAttribute, directly or
        /// inherited, gets a container-controlled lifetime, meaning one instance per container.
        /// Every other class gets a new instance on each resolve.
        /// </summary>
        private void MapInterfaces(Assembly contracts, Assembly implementations)
        {
            foreach (var contract in LoadableTypes(contracts).Where(type => type.IsInterface && !_container.IsRegistered(type)))
            {
                var found = Implementations(implementations, contract);
                if (found.Count != 1) continue;
                if (found[0].GetCustomAttributes(typeof(Renravel.Common.Attribute.SingletonAttribute), true).Any())
                    _container.RegisterType(contract, found[0], new Unity.Lifetime.ContainerControlledLifetimeManager());
                else
                    _container.RegisterType(contract, found[0]);
            }
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_startDirectory); // ProjectGenerator leaves it in the build folder when MSBuild throws
            // The whole root goes recursively, projects and build output alike; the existence
            // check covers a test that never wrote there.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        /// <summary>Writes library project Acme/Shop with library Sales: entities User (the identity) and Order, User's process Register.</summary>
        private IProjectDefinition WriteProject(out ProcessDefinition register, out EntityDefinition user, bool withBehavior = true)
        {
            // Projects are written to the local file system under the test root; the location DCO
            // built from this setting tells the DAO factory where to write.
            var location = new LocationSettings(LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(_root, "projects") };
            var libraryDco = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Sales");
            // The identity token names a model id that no entity has yet; the User entity below
            // takes that same id and so becomes the project's identity.
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                LocationDco = LocationDco.FromLocationSettings(location),
                DefaultTheme = "washington",
                AttachedLibraryIds = new[] { libraryDco.Id },
                IdentityTokenDco = new IdentityTokenDco { Type = "Entity", ModelId = Identifier.Parse(Guid.NewGuid().ToString()) }
            };
            // The project and library are first written to disk, then read back through
            // ProjectDefinitionService, so the returned definition is the one the studio would
            // load.
            var locationDao = _container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            var project = ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, MiriRa.BoundedContext.GlobalContext.Current);
            // Single holds because exactly one library id is attached to the project.
            var library = project.Libraries.Single();

            // User reuses the token's ModelId; replacing that id on the token breaks the link
            // between the project and its identity entity.
            user = new EntityDefinition("User", projectDco.IdentityTokenDco.ModelId, libraryDco) { Namespace = new NamespaceInfo(library, ModelType.Entity) };
            user.Properties.AddSimpleProperty("Name", new TextTypeDefinition(), false);
            var order = new EntityDefinition("Order", Identifier.Parse(Guid.NewGuid().ToString()), libraryDco) { Namespace = new NamespaceInfo(library, ModelType.Entity) };
            order.Properties.AddSimpleProperty("Quantity", new IntegerTypeDefinition(), false);
            LibraryDefinitionService.Current.SaveModel(user, project.Context, project);
            LibraryDefinitionService.Current.SaveModel(order, project.Context, project);
            // Register belongs to User. With withBehavior false it is still built and returned
            // through the out parameter but never saved, so the library holds only the two
            // entities.
            register = new ProcessDefinition("Register", Identifier.Parse(Guid.NewGuid().ToString()), libraryDco, user);
            if (withBehavior) LibraryDefinitionService.Current.SaveModel(register, project.Context, project);
            return project;
        }

        private RenravelProject NewRenravelProject(IProjectDefinition project)
        {
            // Both handlers are attached before any build runs, so every stage and error lands in
            // the test's lists.
            var renravelProject = new RenravelProject(project.GetLocalPath(), project);
            renravelProject.RenravelBuildEvent += (sender, args) => _stages.Add(args.BuildDetail);
            renravelProject.RenravelErrorEvent += (sender, args) => _errors.Add(args.ErrorDetail);
            return renravelProject;
        }

        [Fact]
        public void IdentityEntityThatCannotBeFoundLeavesTheIdentitySettingsEmpty()
        {
            var project = WriteProject(out _, out _);
            // The token now points at a fresh id that no saved entity has.
            project.IdentityTokenSetting.IdentityTokenDco.ModelId = Identifier.Parse(Guid.NewGuid().ToString());

            var renravelProject = NewRenravelProject(project);

            Assert.False(renravelProject.IsDefaultUser);
            Assert.Null(renravelProject.IdentityModel);
        }

        [Fact]
        public void IdentityEntityOtherThanUserInAProjectWithoutUserIsNoDefaultUser()
        {
            var project = WriteProject(out _, out var user);
            // The clone keeps User's id, so saving it as Customer leaves the identity entity named
            // Customer and no entity called User.
            var renamed = (EntityDefinition)user.Clone();
            renamed.Name = "Customer";
            LibraryDefinitionService.Current.SaveModel(renamed, project.Context, project);

            var renravelProject = NewRenravelProject(project);

            Assert.False(renravelProject.IsDefaultUser);
            // IdentityModel is a name ending in the entity's name, so only that suffix is checked.
            Assert.EndsWith("Customer", renravelProject.IdentityModel);
        }

        [Fact]
        public void LibraryProjectGoesThroughEveryStageToMSBuild()
        {
            // Without Register there is no behaviour model to fail, so the build can get as far as
            // MSBuild.
            var project = WriteProject(out _, out _, withBehavior: false);
            // A snapshot taken before the build; the set difference afterwards isolates the
            // project file written during it.
            var tempFiles = Directory.GetFiles(Path.GetTempPath(), "*.tmp");

            // MSBuild 17 refuses to run in-process under Mono, so the build ends at the generated project.
            Assert.False(NewRenravelProject(project).Build());

            Assert.Contains(_stages, detail => detail.Stage == RenravelBuildStage.GeneratingIl && detail.Type == RenravelBuildEventType.End && detail.Complete);
            Assert.Contains(_stages, detail => detail.Stage == RenravelBuildStage.CompilingIl && detail.Type == RenravelBuildEventType.End && detail.Complete);
            // BuildingProject only begins, since MSBuild throws once it is reached.
            Assert.Contains(_stages, detail => detail.Stage == RenravelBuildStage.BuildingProject && detail.Type == RenravelBuildEventType.Begin);
            // Exactly one error, and it is MSBuild's platform exception, so every earlier stage
            // succeeded.
            Assert.IsType<PlatformNotSupportedException>(Assert.Single(_errors).Exception);
            // The project text ProjectGenerator hands to MSBuild, and the C# the grammars wrote beside it.
            var csproj = Directory.GetFiles(Path.GetTempPath(), "*.tmp").Except(tempFiles).Select(File.ReadAllText).Single(text => text.Contains("<AssemblyName>Acme.Shop-Project</AssemblyName>"));
            Assert.Contains("<Configuration Condition=\" '$(Configuration)' == '' \">Release</Configuration>", csproj);
            // The grammar output under the root includes a generated file for the Order entity.
            Assert.Contains(Directory.GetFiles(_root, "*.cs", SearchOption.AllDirectories), file => Path.GetFileName(file).Contains("Order"));
        }

        [Fact]
        public void UiEntityWithNoLibraryEntityOfItsNameKeepsItsName()
        {
            var project = WriteProject(out _, out _, withBehavior: false);
            var renravelProject = NewRenravelProject(project);
            // A UI entity name that no library entity of the project matches.
            renravelProject.UiEntities = new List<string> { "Acme.Shop.Billing.Invoice" };

            Assert.False(renravelProject.Build());

            // The build leaves that unmatched name exactly as it was given.
            Assert.Equal(new[] { "Acme.Shop.Billing.Invoice" }, renravelProject.UiEntities);
            Assert.IsType<PlatformNotSupportedException>(Assert.Single(_errors).Exception);
        }

        [Fact]
        public void ModelErrorEndsInTheStudiosErrorList()
        {
            // With the default withBehavior, Register is saved without any diagram.
            var project = WriteProject(out var register, out _);

            Assert.False(NewRenravelProject(project).Build());

            // Register has no diagram yet, so its IL cannot be generated.
            var error = Assert.Single(_errors, detail => detail.ModelDefinition?.Id == register.Id);
            // The category, display item (owner > process), library and message are the values the
            // studio's error list shows for this model.
            Assert.Equal(("Behavior", "User > Register", "Sales", "Diagram must contain a start node."), (error.Category, error.IlItem, error.LibraryName, error.Message));
            Assert.Contains(_stages, detail => detail.Stage == RenravelBuildStage.GeneratingIl && detail.Type == RenravelBuildEventType.Begin);
            // The model error does not cut the stage sequence short: the last event reported is
            // still Complete.
            Assert.Equal(RenravelBuildStage.Complete, _stages.Last().Stage);
        }

        [Fact]
        public void CompileErrorInGeneratedRepositoryPointsAtItsEntity()
        {
            var project = WriteProject(out _, out var user);
            var renravelProject = NewRenravelProject(project);

            // What the project's MSBuild logger hands on for an error in a generated file (paths as on Windows).
            var compileError = new Microsoft.Build.Framework.BuildErrorEventArgs("", "CS0103", @"C:\Build\Acme\Shop\B1\CSharp\Library\Sales\Repository\UserRepository.cs", 9, 4, 0, 0, "The name 'Nmae' does not exist", "", "csc");
            // BuildErrorMessageDetail maps the generated file's path back to its source: the
            // Library\Sales\Repository\UserRepository.cs part identifies the entity User of
            // library Sales.
            var detail = CSharpErrorMessageDetail.BuildErrorMessageDetail(compileError);
            // Raised directly on the project in the way the MSBuild logger would, with the model
            // definition found from the path attached.
            renravelProject.RaiseErrorEvent(new RenravelCompilationErrorEventArgs(detail.SubCategory, compileError.ColumnNumber, detail.ComponentDisplay, detail.Library, compileError.LineNumber, compileError.Message, string.Empty) { ModelDefinition = detail.AssociatedModelDefinition });

            var error = Assert.Single(_errors);
            // Line and column come back one higher than the compiler reported: 9 and 4 become 10
            // and 5.
            Assert.Equal(("Entity", "User", "Sales", 10, 5), (error.Category, error.IlItem, error.LibraryName, error.Line, error.Column));
            Assert.Equal(user.Id, error.ModelDefinition.Id);
        }
    }
}
