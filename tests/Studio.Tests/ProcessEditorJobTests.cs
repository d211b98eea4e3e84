/*
 * Drives the studio's editors through their view models' commands and the handlers their views
 * would call, each test in its own HeadlessStudio. The helpers at the end build the chain most
 * tests start from: SavedEntity opens a new one-library project and saves an entity, SavedBehavior
 * adds a behavior to it, and SavedRestReference saves a REST reference with one address. An editor
 * or dialog is found as the single active view of its type, either in the primary workspace or in
 * a region of the editor's own region manager, which HeadlessView adds once the view model is
 * given it. Diagram tests set the diagram model and raise ViewLoaded themselves, as a diagram view
 * does when it is set up and then loaded.
 */
using System.IO;
using System.Linq;
using MiriRa.Process;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.ProcessEditor;
using Renravel.UI.View.ProcessExplorer;
using Renravel.UI.View.InheritanceDiagram;
using Renravel.UI.View.ExternalReferenceEditor;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.WebService;
using Renravel.Common.Identifiers;
using Renravel.UI.View.ServiceProcessExplorer;
using Renravel.UI.View.ServiceReferenceEditor;
using System.Windows;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Jobs of the process and external reference editors, the process and service-process explorers and the diagrams, driven as the studio drives them.</summary>
    public class ProcessEditorJobTests
    {
        [Fact]
        public void ProcessEditorEditsNodeOfNewBehaviorAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var entity = SavedEntity(studio, "Customer");
                // Selecting the Behaviors tab places the behavior list in the entity editor's own
                // tab region, which is where Tab looks for it.
                var behaviors = HeadlessStudio.Tab<IEntityBehaviorListEditorViewModel>(entity, ModelEditorTabItemType.BehaviorList, RegionNames.ModelEditorBehaviorListTabRegion);
                // The new behavior opens in a process editor in the primary workspace; OfType
                // skips the entity editor that is also open there.
                behaviors.AddCommand.Execute();
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single();
                editor.ProcessName = "Validate";
                // The diagram's selection, then its double click (the view's code-behind).
                editor.SelectedElements = editor.DiagramModel.Nodes.OfType<CreateNode>().ToList();
                // EditNodeCommand acts on SelectedElements, so the create node has to be selected
                // before it runs.
                editor.EditNodeCommand.Execute();
                // The node's editor opens as a dialog in the process editor's own modal-window
                // region, not in the shell's dialog region.
                var node = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<ICreateNodeEditorViewModel>().Single();
                ((ProcessNodeViewModelBase)node).Description = "Collect the validations";
                ((DataEditorViewModel)node).OkButtonCommand.Execute();
                // OK runs before the save so that the description is part of the stored model,
                // which the last assertion checks.
                editor.SaveCommand.Execute();

                // Reading the process back through the service by id shows what was stored, not
                // what the editor holds.
                var saved = ProcessDefinitionService.Current.FindById(editor.ProcessDefinition.Id);
                Assert.Equal("Validate", saved.Name);
                Assert.Equal("Collect the validations", saved.RetrieveProcessModel().Nodes.OfType<CreateNode>().Single().Description);
            }
        }

        [Fact]
        public void EventLookupNodeEditorTypesItsSourceByResultType()
        {
            using (var studio = new HeadlessStudio())
            {
                var entity = SavedEntity(studio, "Customer");
                var behaviors = HeadlessStudio.Tab<IEntityBehaviorListEditorViewModel>(entity, ModelEditorTabItemType.BehaviorList, RegionNames.ModelEditorBehaviorListTabRegion);
                behaviors.AddCommand.Execute();
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single();
                // An Event Lookup added at the create node's bottom connection point, then double clicked.
                editor.CreateNodeFromCreatePointCommand.Execute(new CreateNodeRequest(typeof(EventLookupNode), Mindscape.WpfDiagramming.Edge.Bottom, editor.DiagramModel.Nodes.OfType<CreateNode>().Single()));
                editor.SelectedElements = editor.DiagramModel.Nodes.OfType<EventLookupNode>().ToList();
                editor.EditNodeCommand.Execute();
                // The concrete view model is needed because ResultType and SourceTypeDefinition
                // are read and set on it here.
                var node = (Renravel.UI.View.ProcessEditor.EventLookup.EventLookupNodeEditorViewModel)editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<Renravel.UI.View.ProcessEditor.EventLookup.IEventLookupNodeEditorViewModel>().Single();

                // The same node switches its source type each time ResultType is set: Single gives
                // an event-detail type and Array a list type.
                node.ResultType = ResultType.Single;
                Assert.IsType<MiriRa.TypeDefinition.EventDetailTypeDefinition>(node.SourceTypeDefinition);
                node.ResultType = ResultType.Array;
                Assert.IsType<MiriRa.TypeDefinition.ListTypeDefinition>(node.SourceTypeDefinition);
            }
        }

        [Fact]
        public void ProcessExplorerShowsBehaviorDiagram()
        {
            using (var studio = new HeadlessStudio())
            {
                var process = SavedBehavior(studio, "Validate");
                // The explorer is opened with the stored behavior's id, the same id the assertion
                // compares.
                NavigationService.Current.NavigateTo<ProcessExplorerNavigationParameters, IProcessExplorerViewModel>(RegionNames.PrimaryWorkSpace, new ProcessExplorerNavigationParameters(process.Id));
                var explorer = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessExplorerViewModel>().Single();
                // The diagram model is set before RaiseViewLoaded, as the view sets it at set-up,
                // before it is loaded.
                explorer.DiagramModel = ViewDiagram();
                explorer.RaiseViewLoaded();

                Assert.Equal(process.Id, explorer.DiagramModel.Nodes.OfType<ProcessHierarchicalNode>().Single().CurrentModelDefinition.Id);
            }
        }

        [Fact]
        public void InheritanceDiagramConnectsDerivedEntityToItsBase()
        {
            using (var studio = new HeadlessStudio())
            {
                // Customer is saved before Member's editor opens, so it can be found among
                // Member's base entities.
                var customer = SavedEntity(studio, "Customer").EntityDefinition;
                // Member goes into Customer's library, the project's only one.
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(customer.LibraryDefinition.Id) { Name = "Member" });
                var member = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single(editor => editor.EntityDefinition.Name == "Member");
                ((EntityEditorViewModel)member).IsDerived = true;
                ((EntityEditorViewModel)member).BaseEntity = ((EntityEditorViewModel)member).BaseEntities.Single(entity => entity.Name == "Customer");
                member.SaveCommand.Execute();
                // As the shell's entity inheritance diagram command does.
                NavigationService.Current.NavigateTo<InheritanceDiagramNavigationParameters, IInheritanceDiagramViewModel>(RegionNames.PrimaryWorkSpace, new InheritanceDiagramNavigationParameters(Renravel.Common.ModelType.Entity));
                var diagram = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IInheritanceDiagramViewModel>().Single();
                diagram.DiagramModel = ViewDiagram();
                diagram.RaiseViewLoaded();

                // One derived entity gives exactly one connection, running from the base,
                // Customer, to the derived entity, Member.
                var connection = diagram.DiagramModel.Connections.Single();
                Assert.Equal("Customer", ((InheritableModelHierarchicalNode)connection.FromConnectionPoint.Connectable).Name);
                Assert.Equal("Member", ((InheritableModelHierarchicalNode)connection.ToConnectionPoint.Connectable).Name);
            }
        }

        [Fact]
        public void ExternalReferenceEditorSavesNewReference()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // As the implementation home's new external reference does.
                NavigationService.Current.NavigateTo<ExternalReferenceEditorNavigationParameters, IExternalReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ExternalReferenceEditorNavigationParameters(library.Id, string.Empty));
                var editor = (ExternalReferenceEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IExternalReferenceEditorViewModel>().Single();
                editor.Name = "Payments";
                // Without this wait the editor's version-control status may still be Unknown, and
                // the save would be skipped.
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                Assert.Equal("Payments", MiriRa.ExternalService.ExternalReferenceDefinitionService.Current.FindById(editor.ModelDefinition.Id).Name);
            }
        }

        [Fact]
        public void ServiceProcessExplorerOpensRestServiceProcessFromItsReference()
        {
            using (var studio = new HeadlessStudio())
            {
                var reference = SavedRestReference(studio);
                // The REST service process editor can't choose a method under Mono (it loads the service's methods through Dispatcher.Invoke(Action, DispatcherPriority), which Mono lacks): the process is saved as it would save it.
                var process = new RestServiceProcessDefinition("GetOrders", GuidIdentifier.NewGuid, reference.LibraryDefinition.LibraryDco) { ServiceReference = reference, MethodName = "GetOrders" };
                // The process reaches the reference's only address through its process reference,
                // which SavedRestReference set up with the local file.
                process.ServiceAddressProcessReference.ServiceAddress = reference.ServiceAddresses.Single();
                // Saved under the context of the project that SavedRestReference opened.
                RestServiceProcessDefinitionService.Current.Save(process, ProjectDefinition.Current.Context);

                // The reference opened from the explorer, its Behaviors tab, a row's "Call graph" button.
                Renravel.UI.ModelNavigationService.Current.Navigate(reference, ProjectDefinition.Current.Context);
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IRestServiceReferenceEditorViewModel>().Single();
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.BehaviorList));
                var behaviors = editor.RegionManager.Regions[RegionNames.ModelEditorBehaviorListTabRegion].ActiveViews.OfType<IRestServiceProcessListEditorViewModel>().Single();
                // The list's only behavior is the process saved above; the call-graph command
                // opens the explorer in the primary workspace.
                behaviors.ProcessCallGraphCommand.Execute((IServiceProcessDefinition)behaviors.Behaviors.Single());
                var explorer = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IServiceProcessExplorerViewModel>().Single();
                // What the view does on load.
                explorer.DiagramModel = ViewDiagram();
                explorer.RaiseViewLoaded();

                // The explorer's single service process node has to be that same process.
                Assert.Equal(process.Id, explorer.DiagramModel.Nodes.OfType<ServiceProcessHierarchicalNode>().Single().CurrentModelDefinition.Id);
            }
        }

        /// <summary>A behavior added to a new entity through its behavior list and saved from the process editor.</summary>
        private static IProcessDefinition SavedBehavior(HeadlessStudio studio, string name)
        {
            // Each call opens a new project, so the behavior is always added to a new Customer
            // entity.
            var behaviors = HeadlessStudio.Tab<IEntityBehaviorListEditorViewModel>(SavedEntity(studio, "Customer"), ModelEditorTabItemType.BehaviorList, RegionNames.ModelEditorBehaviorListTabRegion);
            behaviors.AddCommand.Execute();
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single();
            editor.ProcessName = name;
            // The wait comes before every save; the process editor needs it too.
            HeadlessStudio.AwaitEditorStatus();
            editor.SaveCommand.Execute();
            return ProcessDefinitionService.Current.FindById(editor.ProcessDefinition.Id);
        }

        /// <summary>A REST reference with one local OpenAPI address, saved through its editor.</summary>
        private static IRestServiceReferenceDefinition SavedRestReference(HeadlessStudio studio)
        {
            var library = studio.OpenProject().Libraries.Single();
            // CreateDirectory does nothing when Root already exists, so the write below cannot
            // fail on a missing folder.
            Directory.CreateDirectory(studio.Root);
            var openApi = Path.Combine(studio.Root, "orders.json");
            // A small OpenAPI 3 document with one server and one GET operation whose operationId,
            // GetOrders, is the method name the REST process test uses.
            File.WriteAllText(openApi, @"{ ""openapi"": ""3.0.0"", ""info"": { ""title"": ""Orders"", ""version"": ""1"" }, ""servers"": [ { ""url"": ""http://localhost/orders"" } ],
  ""paths"": { ""/orders"": { ""get"": { ""operationId"": ""GetOrders"", ""responses"": { ""200"": { ""description"": ""ok"" } } } } } }");
            // Opens a new REST reference named Orders in category Services, in the project's only
            // library.
            NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(library.Id, ServiceReferenceType.Rest) { ServiceReferenceName = "Orders", CategoryName = "Services" });
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IRestServiceReferenceEditorViewModel>().Single();
            HeadlessStudio.AwaitEditorStatus();
            // The reference is saved once before its Reference tab is used and again after the
            // address is added.
            editor.SaveCommand.Execute();
            editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Reference));
            var list = editor.RegionManager.Regions[RegionNames.ServiceReferenceEditorReferenceTabRegion].ActiveViews.OfType<IRestReferenceDetailListEditorViewModel>().Single();
            list.AddServiceAddressCommand.Execute();
            // Last picks the most recently added detail editor if more than one of that type is
            // active.
            var dialog = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IRestReferenceDetailEditorViewModel>().Last();
            dialog.Name = "Orders";
            // The address is the path of the local OpenAPI file written above.
            dialog.Address = openApi;
            ((DataEditorViewModel)(object)dialog).OkButtonCommand.Execute();
            HeadlessStudio.AwaitEditorStatus();
            // A second wait and save store the new address with the reference.
            editor.SaveCommand.Execute();
            editor.CloseCommand.Execute();
            // The reference is read back by id, so callers get the stored definition and its saved
            // addresses.
            return RestServiceReferenceDefinitionService.Current.FindById(((RestServiceReferenceEditorViewModel)editor).ModelDefinition.Id);
        }

        /// <summary>The diagram model a diagram view gives its view model when it is set up (before it is loaded).</summary>
        private static HierarchicalDiagramModel ViewDiagram() => new HierarchicalDiagramModel(() => new Rect(0, 0, 1000, 800), viewport => { });

        /// <summary>An entity created and saved through its editor; returns the open editor.</summary>
        private static IEntityEditorViewModel SavedEntity(HeadlessStudio studio, string name) => studio.SaveEntity(studio.OpenProject().Libraries.Single(), name);
    }
}
