/*
 * Drives a headless studio end to end. OpenTeamProject creates a team project whose server is a
 * folder under the studio root and checks it in. The test then saves a new entity in the entity
 * editor and pushes it through the synchronization dialog. The server folder's files are searched
 * for the entity's name before and after synchronizing. OpenTeamProject must run first, since the
 * editor opens on the library it creates.
 */
using System.IO;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Project;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.Synchronization;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Version-control synchronization: a saved model checked in to a team server through the synchronization screen.</summary>
    public class SynchronizationJobTests
    {
        [Fact]
        public void SynchronizationChecksInSavedEntityToTheTeamServer()
        {
            using (var studio = new HeadlessStudio())
            {
                var server = Path.Combine(studio.Root, "server");
                // Single asserts that the project has exactly one library, the Sales library
                // attached by OpenTeamProject.
                var library = OpenTeamProject(studio, server).Libraries.Single();
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                var entity = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
                HeadlessStudio.AwaitEditorStatus();
                entity.SaveCommand.Execute();

                // ShellViewModel's synchronize command, then sync-up mode, the model's row, a comment and Synchronize.
                NavigationService.Current.NavigateTo<ISynchronizationViewModel>(RegionNames.DialogRegion);
                // The cast throws InvalidCastException if the dialog holds another
                // ISynchronizationViewModel implementation, and Single fails if more than one such
                // view is active.
                var synchronization = (SynchronizationViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ISynchronizationViewModel>().Single();
                synchronization.IsSyncUpModeSelected = true;
                // Single fails unless the save left exactly one pending change for this entity.
                // Changes without an EditableComponent yield null here and are skipped.
                synchronization.PendingChanges.Single(change => change.EditableComponent?.Id == entity.EntityDefinition.Id).IsIncluded = true;
                synchronization.Comment = "Customer";
                // This is the baseline: nothing that OpenTeamProject checked in contains
                // "Customer", since its names are Acme, Shop, Sales and Created. The match
                // asserted afterwards therefore comes from this synchronization.
                Assert.DoesNotContain(Directory.EnumerateFiles(server, "*", SearchOption.AllDirectories), file => File.ReadAllText(file).Contains("Customer"));
                synchronization.SynchronizeCommand.Execute();

                Assert.Contains(Directory.EnumerateFiles(server, "*", SearchOption.AllDirectories), file => File.ReadAllText(file).Contains("Customer"));
                // A change that has been synchronized no longer appears in the pending list.
                Assert.DoesNotContain(synchronization.PendingChanges, change => change.EditableComponent?.Id == entity.EntityDefinition.Id);
            }
        }

        /// <summary>Project Acme/Shop with library Sales in a team location whose server is a local folder, checked in and opened as the studio does.</summary>
        private static IProjectDefinition OpenTeamProject(HeadlessStudio studio, string server)
        {
            // Settings' defaults the harness's uninitialized Settings lacks: the workspace's name, where a library keeps its themes.
            typeof(MiriRa.Configuration.Settings).GetProperty("TfsWorkspaceName").SetValue(MiriRa.Configuration.Settings.Current, "Studio.Tests");
            typeof(MiriRa.Configuration.Settings).GetProperty("ThemeResourceBasePath").SetValue(MiriRa.Configuration.Settings.Current, Path.Combine("View", "Styles", "skins"));
            var location = new LocationSettings(LocationType.TeamFoundationServer, "Team") { LocalProjectPath = Path.Combine(studio.Root, "workspace"), ServerUri = new System.Uri(server), CollectionName = "Collection", BaseServerPath = "$/Base" };
            // Mirrors CollectionName and BaseServerPath under the server folder, with "$/Base"
            // split into a "$" folder and a "Base" folder.
            Directory.CreateDirectory(Path.Combine(server, "Collection", "$", "Base"));
            var libraryDco = new LibraryDco(LibraryType.Library, Identifier.Parse(System.Guid.NewGuid().ToString()), "Sales");
            // AttachedLibraryIds links the Sales library, which is the one the test's
            // Libraries.Single() finds. Fresh Guids give each run new identifiers.
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(System.Guid.NewGuid().ToString()), "Shop", "Acme") { LocationDco = LocationDco.FromLocationSettings(location), DefaultTheme = "washington", AttachedLibraryIds = new[] { libraryDco.Id } };
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            // CreateLibrary takes the project, so it follows CreateProject. Checking in the local
            // project path then puts both on the server before the definition is loaded from that
            // location.
            locationDao.CheckIn(new[] { location.LocalProjectPath }, "Created");
            return ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current);
        }
    }
}
