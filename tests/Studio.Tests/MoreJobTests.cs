using System.IO;
using System.Windows;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using Renravel.Common.Identifiers;
using System.Linq;
using MiriRa.WebService;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.ServiceProcess;
using Renravel.UI.View.ServiceProcessExplorer;
using Renravel.UI.View.ServiceReferenceEditor;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Issue 11's remaining jobs (third round): REST service process editor, service-process explorer.</summary>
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
