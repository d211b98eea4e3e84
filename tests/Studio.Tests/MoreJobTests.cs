using System.IO;
using System.Linq;
using System.Windows;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.WebService;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.ServiceProcess;
using Renravel.UI.View.ServiceProcessExplorer;
using Renravel.UI.View.ServiceReferenceEditor;
using Renravel.UI.View.Synchronization;
using Renravel.UI.View;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Issue 11's remaining jobs (third round): service-process explorer, version-control synchronization.</summary>
    public class MoreJobTests
    {
        [Fact]
        public void ServiceProcessExplorerOpensRestServiceProcessFromItsReference()
        {
            using (var studio = new HeadlessStudio())
            {
                var reference = SavedRestReference(studio);
                // The REST service process editor can't choose a method under Mono (see jobs-C.md): the process is saved as it would save it.
                var process = new RestServiceProcessDefinition("GetOrders", GuidIdentifier.NewGuid, reference.LibraryDefinition.LibraryDco) { ServiceReference = reference, MethodName = "GetOrders" };
                process.ServiceAddressProcessReference.ServiceAddress = reference.ServiceAddresses.Single();
                RestServiceProcessDefinitionService.Current.Save(process, ProjectDefinition.Current.Context);

                // The reference opened from the explorer, its Behaviors tab, a row's "Call graph" button.
                Renravel.UI.ModelNavigationService.Current.Navigate(reference, ProjectDefinition.Current.Context);
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IRestServiceReferenceEditorViewModel>().Single();
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.BehaviorList));
                var behaviors = editor.RegionManager.Regions[RegionNames.ModelEditorBehaviorListTabRegion].ActiveViews.OfType<IRestServiceProcessListEditorViewModel>().Single();
                behaviors.ProcessCallGraphCommand.Execute((IServiceProcessDefinition)behaviors.Behaviors.Single());
                var explorer = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IServiceProcessExplorerViewModel>().Single();
                // What the view does on load.
                explorer.DiagramModel = new HierarchicalDiagramModel(() => new Rect(0, 0, 1000, 800), viewport => { });
                explorer.RaiseViewLoaded();

                Assert.Equal(process.Id, explorer.DiagramModel.Nodes.OfType<ServiceProcessHierarchicalNode>().Single().CurrentModelDefinition.Id);
            }
        }

        [Fact]
        public void SynchronizationChecksInSavedEntityToTheTeamServer()
        {
            using (var studio = new HeadlessStudio())
            {
                var server = Path.Combine(studio.Root, "server");
                var library = OpenTeamProject(studio, server).Libraries.Single();
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                var entity = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
                HeadlessStudio.AwaitEditorStatus();
                entity.SaveCommand.Execute();

                // ShellViewModel's synchronize command, then sync-up mode, the model's row, a comment and Synchronize.
                NavigationService.Current.NavigateTo<ISynchronizationViewModel>(RegionNames.DialogRegion);
                var synchronization = (SynchronizationViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ISynchronizationViewModel>().Single();
                synchronization.IsSyncUpModeSelected = true;
                synchronization.PendingChanges.Single(change => change.EditableComponent?.Id == entity.EntityDefinition.Id).IsIncluded = true;
                synchronization.Comment = "Customer";
                Assert.DoesNotContain(Directory.EnumerateFiles(server, "*", SearchOption.AllDirectories), file => File.ReadAllText(file).Contains("Customer"));
                synchronization.SynchronizeCommand.Execute();

                Assert.Contains(Directory.EnumerateFiles(server, "*", SearchOption.AllDirectories), file => File.ReadAllText(file).Contains("Customer"));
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
            Directory.CreateDirectory(Path.Combine(server, "Collection", "$", "Base"));
            var libraryDco = new LibraryDco(LibraryType.Library, Identifier.Parse(System.Guid.NewGuid().ToString()), "Sales");
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(System.Guid.NewGuid().ToString()), "Shop", "Acme") { LocationDco = LocationDco.FromLocationSettings(location), DefaultTheme = "washington", AttachedLibraryIds = new[] { libraryDco.Id } };
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            locationDao.CheckIn(new[] { location.LocalProjectPath }, "Created");
            return ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current);
        }

        /// <summary>A REST reference with one local OpenAPI address, saved through its editor.</summary>
        private static IRestServiceReferenceDefinition SavedRestReference(HeadlessStudio studio)
        {
            var library = studio.OpenProject().Libraries.Single();
            Directory.CreateDirectory(studio.Root);
            var openApi = Path.Combine(studio.Root, "orders.json");
            File.WriteAllText(openApi, @"{ ""openapi"": ""3.0.0"", ""info"": { ""title"": ""Orders"", ""version"": ""1"" }, ""servers"": [ { ""url"": ""http://localhost/orders"" } ],
  ""paths"": { ""/orders"": { ""get"": { ""operationId"": ""GetOrders"", ""responses"": { ""200"": { ""description"": ""ok"" } } } } } }");
            NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(library.Id, ServiceReferenceType.Rest) { ServiceReferenceName = "Orders", CategoryName = "Services" });
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IRestServiceReferenceEditorViewModel>().Single();
            HeadlessStudio.AwaitEditorStatus();
            editor.SaveCommand.Execute();
            editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Reference));
            var list = editor.RegionManager.Regions[RegionNames.ServiceReferenceEditorReferenceTabRegion].ActiveViews.OfType<IRestReferenceDetailListEditorViewModel>().Single();
            list.AddServiceAddressCommand.Execute();
            var dialog = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IRestReferenceDetailEditorViewModel>().Last();
            dialog.Name = "Orders";
            dialog.Address = openApi;
            ((DataEditorViewModel)(object)dialog).OkButtonCommand.Execute();
            HeadlessStudio.AwaitEditorStatus();
            editor.SaveCommand.Execute();
            editor.CloseCommand.Execute();
            return RestServiceReferenceDefinitionService.Current.FindById(((RestServiceReferenceEditorViewModel)editor).ModelDefinition.Id);
        }
    }
}
