/*
 * Drives the studio's project-level screens headlessly: each test opens a HeadlessStudio in a
 * using block and disposes it at the end. Helpers write projects and libraries through the Dal's
 * location DAOs into folders under studio.Root, then point the static Settings at those folders by
 * reflection so that the chooser, the project editor and the repository services find them. Tests
 * navigate through NavigationService.Current and take the view model from a named region's active
 * views. They set its properties and execute its commands as a user would, then assert against the
 * static Current services and the regions. Await pumps the dispatcher while a view model's
 * background work completes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View.Home;
using Renravel.UI.View.NamespaceExplorer;
using Renravel.UI.View.ProjectChooser;
using Renravel.UI.View.ProjectEditor;
using Renravel.UI.View.Refactoring;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Project jobs (chooser, project editor, model selector, namespace explorer, refactoring), driven as the studio drives them.</summary>
    public class ProjectJobTests
    {
        [Fact]
        public void ProjectChooserOpensAWrittenProjectOnItsHome()
        {
            using (var studio = new HeadlessStudio())
            {
                // The project exists only on disk here; ProjectDefinition.Current is expected to
                // point at it only after the dialog's OK.
                var projectDco = WriteImplementationProject(studio);
                // The shell's start: the chooser in the workspace, its Open tile.
                NavigationService.Current.NavigateTo<IProjectChooserViewModel>(RegionNames.PrimaryWorkSpace);
                // Single() fails the test if the navigation left no chooser in the workspace, or
                // more than one.
                var chooser = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProjectChooserViewModel>().Single();
                // The tile is found by its visible title, so a changed title breaks this lookup
                // rather than the chooser.
                chooser.ProjectChooserMenuItems.Single(item => item.Title == "Open").OnClickCommand.Execute(null);

                // The Open tile puts the open-project dialog in the dialog region. The cast to the
                // concrete type reaches CurrentProject and OkButtonCommand.
                var dialog = (OpenProjectViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IOpenProjectViewModel>().Single();
                // The dialog groups its projects by location. Flattening them and matching the Dco
                // Id picks the project written above, even if other projects share its name or
                // location.
                dialog.CurrentProject = dialog.Locations.SelectMany(location => location.Projects).Single(project => project.ProjectDco.Id == projectDco.Id);
                dialog.OkButtonCommand.Execute();

                Assert.Equal(projectDco.Id, ProjectDefinition.Current.Id);
                // "Shop" is the implementation library WriteImplementationProject wrote, so this
                // shows that the opened definition was read from that project's files.
                Assert.Equal("Shop", ProjectDefinition.Current.ImplementationLibrary.Name);
                // The open ends on the implementation home, not on a library home.
                Assert.Single(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IImplementationHomeViewModel>());
            }
        }

        [Fact]
        public void ProjectEditorCreatesImplementationProjectThroughTheModelSelector()
        {
            using (var studio = new HeadlessStudio())
            {
                // The editor offers the libraries of the repository, so Sales is published there
                // before the New tile is used.
                PublishLibrary(studio, "Sales");
                // The returned settings are kept so that their Name can select the matching entry
                // in the editor's ProjectLocations.
                var location = ListProjectLocation(studio);
                NavigationService.Current.NavigateTo<IProjectChooserViewModel>(RegionNames.PrimaryWorkSpace);
                var chooser = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProjectChooserViewModel>().Single();
                chooser.ProjectChooserMenuItems.Single(item => item.Title == "New").OnClickCommand.Execute(null);

                var editor = (ProjectEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProjectEditorViewModel>().Single();
                // The editor loads its libraries in the background. The lookups below only see
                // them once AreLibrariesLoading turns false.
                Await(() => !editor.AreLibrariesLoading);
                editor.ProjectType = ProjectType.Implementation;
                editor.ProjectGroup = "Acme";
                editor.ProjectName = "Shop";
                editor.ProjectLocation = editor.ProjectLocations.Single(dco => dco.Name == location.Name);
                // Checking Sales makes it a referenced library of the new project, which the
                // Contains assertion below checks.
                editor.AvailableLibraries.Single(library => library.Name == "Sales").IsChecked = true;
                editor.CreateProjectEditorCommand.Execute();

                // Create does not write the project directly; it moves the workspace to the model
                // selector, whose OK finishes the job.
                var selector = (ProjectModelSelectorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProjectModelSelectorViewModel>().Single();
                // The dependency analysis hands its results to the screen through Dispatcher.Invoke, which under Mono runs them but
                // never returns, so the commands it enables after that stay disabled: the test waits for the results, then runs OK.
                var analyzed = false;
                // The |= keeps the flag true once the property has been reported; a later change
                // of another property would otherwise reset it.
                selector.PropertyChanged += (sender, args) => analyzed |= args.PropertyName == "ExistingEntityDependencies";
                Await(() => analyzed);
                selector.OkCommand.Execute();

                // The editor generates the project's Id itself, so the written project is found by
                // group and name among everything the Dal lists.
                var written = ProjectDefinitionService.Current.LoadProjects().Single(project => project.Group == "Acme" && project.Name == "Shop");
                Assert.Equal(written.Id, ProjectDefinition.Current.Id);
                Assert.Equal("Shop", ProjectDefinition.Current.ImplementationLibrary.Name);
                Assert.Contains(ProjectDefinition.Current.Libraries, library => library.Name == "Sales");
                Assert.Single(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IImplementationHomeViewModel>());
            }
        }

        [Fact]
        public void LibraryHomePublishesLibraryToTheRepository()
        {
            using (var studio = new HeadlessStudio())
            {
                // The repository is set in Settings before the publish so that the command writes
                // under studio.Root.
                var repository = ListLibraryRepository(studio);
                // The opened project must have exactly one library; that library is the one
                // published.
                var sales = studio.OpenProject().Libraries.Single();
                NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
                var home = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<ILibraryHomeViewModel>().Single();

                // The library is the command's parameter. The publish waits on a confirmation box,
                // which Confirm answers.
                home.PublishLibraryCommand.Execute(sales);
                Confirm(studio);

                Assert.Contains(LibraryRepositoryService.Current.RetrieveAvailableLibraries(), library => library.Id == sales.Id);
                // The repository is also checked on disk: the publish leaves a folder named after
                // the library under the repository path.
                Assert.True(Directory.Exists(Path.Combine(repository.LocalProjectPath, "Sales")));
            }
        }

        [Fact]
        public void NamespaceExplorerMovesEntityToAnotherLibrary()
        {
            using (var studio = new HeadlessStudio())
            {
                // Two libraries are written so that the move dialog has a target other than the
                // entity's own library.
                var project = OpenLibraryProject(studio, "Sales", "Billing");
                var customer = SaveEntity(project.Libraries.Single(library => library.Name == "Sales"), "Customer");
                // With the root node selected, SelectedNamespaceModels holds just the Customer
                // entity. Single() relies on that.
                var explorer = OpenNamespaceExplorerOnRoot(studio, customer.LibraryDefinition);

                // Editing the model's namespace opens the move dialog in the dialog region.
                explorer.EditModelNamespaceCommand.Execute(explorer.SelectedNamespaceModels.Single());
                var dialog = (MoveEntityViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IMoveEntityViewModel>().Single();
                dialog.LibraryDefinition = dialog.Libraries.Single(library => library.Name == "Billing");
                dialog.OkButtonCommand.Execute();

                // The entity is read back from the service, so the move has to be saved, not only
                // shown in the dialog.
                Assert.Equal("Billing", EntityDefinitionService.Current.FindById(customer.Id).LibraryDefinition.Name);
            }
        }

        [Fact]
        public void NamespaceExplorerDeletesEntityThroughTheRefactoringDialog()
        {
            using (var studio = new HeadlessStudio())
            {
                var project = OpenLibraryProject(studio, "Sales");
                var customer = SaveEntity(project.Libraries.Single(), "Customer");
                var explorer = OpenNamespaceExplorerOnRoot(studio, customer.LibraryDefinition);

                explorer.DeleteModelCommand.Execute(explorer.SelectedNamespaceModels.Single());
                // The refactoring dialog opens in the explorer's own modal window region, not in
                // the studio's dialog region, so it is found through explorer.RegionManager.
                var refactoring = (ApplyRefactoringViewModel)explorer.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IApplyRefactoringViewModel>().Single();
                refactoring.OkButtonCommand.Execute();
                // The removal's warning asks first.
                Confirm(studio);

                // FindById returns null once the entity has been removed.
                Assert.Null(EntityDefinitionService.Current.FindById(customer.Id));
            }
        }

        [Fact]
        public void NamespaceExplorerOpensTheServiceReferenceCreatorWithNoNamespaceSelected()
        {
            using (var studio = new HeadlessStudio())
            {
                // The explorer opens on the root of the only library of a fresh library project.
                var explorer = OpenNamespaceExplorerOnRoot(studio, OpenLibraryProject(studio, "Sales").Libraries.Single());
                // Per the test's name, hiding the entity panel leaves no namespace selected. The
                // creator must still open from that state.
                explorer.HideEntityPanelCommand.Execute();

                explorer.AddServiceReferenceCommand.Execute();

                // Single() also fails if a second creator was opened.
                Assert.Single(studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<Renravel.UI.View.ServiceReferenceCreator.IServiceReferenceCreatorViewModel>());
            }
        }

        [Fact]
        public void EntityCreatorTakesTheProjectContextWhileTheWorkspaceLibraryIsNotSet()
        {
            using (var studio = new HeadlessStudio())
            {
                var project = studio.OpenProject();
                // A namespace explorer in the workspace before it is navigated to: it has no library yet.
                var explorer = studio.Container.Resolve<INamespaceExplorerViewModel>();
                studio.Region(RegionNames.PrimaryWorkSpace).Add(explorer);
                studio.Region(RegionNames.PrimaryWorkSpace).Activate(explorer);

                // The creator gets the library's Id and "Orders" through its navigation
                // parameters. The workspace view it could take a context from is the explorer that
                // has no library.
                NavigationService.Current.NavigateTo<Renravel.UI.View.EntityCreator.EntityCreatorNavigationParameters, Renravel.UI.View.EntityCreator.IEntityCreatorViewModel>(RegionNames.DialogRegion, new Renravel.UI.View.EntityCreator.EntityCreatorNavigationParameters(project.Libraries.Single().Id, "Orders") { CategoryName = "Orders" });
                var creator = studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<Renravel.UI.View.EntityCreator.IEntityCreatorViewModel>().Single();

                // The creator falls back to the open project's context.
                Assert.Equal(project.Context, creator.OperatingContext);
            }
        }

        [Fact]
        public void ProcessOfAnEntityMissingFromTheImplementationLibraryIsKept()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = OpenLibraryProject(studio, "Sales").Libraries.Single();
                // The process is owned by an entity "Partner" that exists only in memory and was
                // never saved to the library.
                var process = new MiriRa.Process.ProcessDefinition("Calculate", GuidIdentifier.NewGuid, library.LibraryDco, new EntityDefinition("Partner", library.LibraryDco));

                // Assert.Same: when no implementation version is found, the service hands back the
                // very instance it was given.
                Assert.Same(process, MiriRa.Analysis.ImplementationManagementService.Current.GetImplementationVersionOfProcess(library, process));
            }
        }

        /// <summary>
        /// An implementation project Acme/Shop (its implementation library "Shop", as the project editor creates it, and the
        /// core library), written through the Dal in a location the studio's settings list; not opened.
        /// </summary>
        private static ProjectDco WriteImplementationProject(HeadlessStudio studio)
        {
            // ListProjectLocation also lists this folder in Settings, which is where the chooser's
            // dialog looks for projects.
            var location = ListProjectLocation(studio);
            // Each call parses fresh Guids into Identifiers, so projects written by separate tests
            // never share ids.
            var coreDco = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Core");
            var libraryDco = new LibraryDco(LibraryType.Implementation, Identifier.Parse(Guid.NewGuid().ToString()), "Shop");
            var projectDco = new ProjectDco(ProjectType.Implementation, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                // The LocationDco is derived from the listed settings, so the Dal writes exactly
                // where the dialog reads.
                LocationDco = LocationDco.FromLocationSettings(location),
                DefaultTheme = "washington",
                ImplementationLibraryId = libraryDco.Id,
                ReferencedLibraryIds = new[] { coreDco.Id },
            };
            // One DAO for the project's location writes the project and then each library against
            // that project's Dco.
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, coreDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            return projectDco;
        }

        /// <summary>The local project location the studio's settings list (the chooser and project editor offer their projects/locations).</summary>
        private static LocationSettings ListProjectLocation(HeadlessStudio studio)
        {
            // The folder lies under studio.Root, so each studio instance keeps its own projects.
            var location = new LocationSettings(LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(studio.Root, "projects") };
            // Settings.Current's ProjectLocations is replaced by reflection with a one-element
            // array. Any location listed earlier in the same studio is dropped.
            typeof(MiriRa.Configuration.Settings).GetProperty("ProjectLocations").SetValue(MiriRa.Configuration.Settings.Current, new[] { location });
            return location;
        }

        /// <summary>Library project Acme/Shop with the given libraries, written through the Dal and opened as the studio does.</summary>
        private static IProjectDefinition OpenLibraryProject(HeadlessStudio studio, params string[] libraries)
        {
            // One LibraryDco is made per name, in the order given. Repeated names give separate
            // libraries with equal names.
            var libraryDcos = libraries.Select(name => new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), name)).ToList();
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                // This call re-lists the local location in Settings, the same as
                // WriteImplementationProject does.
                LocationDco = LocationDco.FromLocationSettings(ListProjectLocation(studio)),
                DefaultTheme = "washington",
                AttachedLibraryIds = libraryDcos.Select(library => library.Id).ToArray(),
            };
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            libraryDcos.ForEach(library => locationDao.CreateLibrary(projectDco, library));
            // The definition is loaded from what was just written, with the global context,
            // instead of the Dco objects being reused.
            return ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current);
        }

        /// <summary>An entity in the library's root namespace, saved as the entity editor saves it.</summary>
        private static IEntityDefinition SaveEntity(ILibraryDefinition library, string name)
        {
            // A NamespaceInfo built from the library alone places the entity in the library's root
            // namespace.
            var entity = new EntityDefinition(name, GuidIdentifier.NewGuid, library.LibraryDco) { Namespace = new NamespaceInfo(library, ModelType.Entity) };
            LibraryDefinitionService.Current.SaveModel(entity, library.Context, ProjectDefinition.Current);
            // The entity is read back so that the caller gets the instance the service holds, with
            // its LibraryDefinition filled in.
            return EntityDefinitionService.Current.FindById(entity.Id);
        }

        /// <summary>The library home's Open: the library's namespace explorer, its diagram set up and loaded as its view does, the root node clicked.</summary>
        private static NamespaceExplorerViewModel OpenNamespaceExplorerOnRoot(HeadlessStudio studio, ILibraryDefinition library)
        {
            NavigationService.Current.NavigateTo<NamespaceExplorerNavigationParameters, INamespaceExplorerViewModel>(RegionNames.PrimaryWorkSpace, new NamespaceExplorerNavigationParameters(library.Id));
            var explorer = (NamespaceExplorerViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<INamespaceExplorerViewModel>().Single();
            // The view normally builds this model. The first lambda gives it a fixed 1000 by 800
            // area; the second ignores viewport changes.
            explorer.DiagramModel = new HierarchicalDiagramModel(() => new Rect(0, 0, 1000, 800), viewport => { });
            // Raising the loaded event makes the explorer fill the diagram; without it the
            // root-node lookup below finds no nodes.
            explorer.RaiseViewLoaded();
            // Exactly one root namespace node is expected. Selecting it fills
            // SelectedNamespaceModels.
            explorer.UpdateSelectedNamespace(explorer.DiagramModel.Nodes.OfType<NamespaceNode>().Single(node => node.IsRoot));
            return explorer;
        }

        /// <summary>Library "<paramref name="name"/>" of another project, published to the library repository the settings name (the project editor offers its libraries).</summary>
        private static void PublishLibrary(HeadlessStudio studio, string name)
        {
            // The repository is also written into Settings, which is where the project editor
            // reads its available libraries.
            var repository = LocationDco.FromLocationSettings(ListLibraryRepository(studio));
            var libraryDco = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), name);
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Base", "Acme")
            {
                // The owning project sits in its own folder, apart from both the repository and
                // ListProjectLocation's folder, so it is not among the listed projects.
                LocationDco = new LocationDco(LocationType.LocalFileSystem, "Elsewhere") { LocalProjectPath = Path.Combine(studio.Root, "elsewhere") },
                DefaultTheme = "washington",
                AttachedLibraryIds = new[] { libraryDco.Id },
            };
            // The factory hands out a DAO per location. The project's location gets the project
            // and the library, and the repository's DAO receives the publish.
            var factory = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>();
            factory.Create(projectDco.LocationDco).CreateProject(projectDco);
            factory.Create(projectDco.LocationDco).CreateLibrary(projectDco, libraryDco);
            factory.Create(repository).PublishLibrary(projectDco, libraryDco);
        }

        /// <summary>The local library repository the studio's settings name.</summary>
        private static LocationSettings ListLibraryRepository(HeadlessStudio studio)
        {
            var repository = new LocationSettings(LocationType.LocalFileSystem, "Repository") { LocalProjectPath = Path.Combine(studio.Root, "repository") };
            // Settings.Current's LibraryRepositoryLocation is set by reflection. A later call
            // replaces it.
            typeof(MiriRa.Configuration.Settings).GetProperty("LibraryRepositoryLocation").SetValue(MiriRa.Configuration.Settings.Current, repository);
            return repository;
        }

        /// <summary>The Yes/OK of the confirmation message box the studio shows in its message region.</summary>
        private static void Confirm(HeadlessStudio studio)
        {
            // Single() fails if no confirmation box is showing, or more than one.
            studio.Region(RegionNames.MessageRegion).ActiveViews.OfType<IConfirmationMessageBoxViewModel>().Single().ConfirmCommand.Execute();
        }

        /// <summary>Runs the test thread's dispatcher (the studio's UI thread) until the background work a view model started is done.</summary>
        private static void Await(Func<bool> condition)
        {
            // Waiting is capped at 30 seconds of wall-clock time; after that the Assert below
            // fails with "timed out".
            var deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                // A nested frame runs the dispatcher's queued work. The Background-priority
                // callback, queued after that work, ends the frame, so PushFrame returns once the
                // queue up to that priority has run.
                var frame = new System.Windows.Threading.DispatcherFrame();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => frame.Continue = false));
                System.Windows.Threading.Dispatcher.PushFrame(frame);
                // The 20 ms pause lets background threads move on. The condition is therefore
                // checked about every 20 ms, roughly 1500 times before the deadline.
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
