/*
 * These tests drive the studio's entity, enumeration and data transfer editors without a window,
 * the way the studio itself drives them. Each test opens its own HeadlessStudio and project, then
 * navigates through NavigationService.Current. It finds the resulting view model among the active
 * views of a named region and sets the properties a user would type. It then executes the command
 * a button would run and reads the result back through the static definition services. State is
 * shared only through those static Current singletons and the studio's regions. Editors that save
 * right after opening go through Settled first, and the helpers at the end build the saved entity,
 * behaviour, enumeration and external reference that several tests need.
 */
using System.IO;
using System.Linq;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.DataTransferCreator;
using Renravel.UI.View.DataTransferEditor;
using Renravel.UI.View.EntityCreator;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.EnumerationEntityEditor;
using Renravel.UI.View.ProcessEditor;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Jobs of the entity, enumeration and data transfer editors and creators, driven as the studio drives them.</summary>
    public class EntityEditorJobTests
    {
        /// <summary>
        /// Walks the dialog path: the creator opens in the dialog region, and its command opens a
        /// new entity editor in the primary workspace. The category given at navigation must come
        /// back on the saved entity.
        /// </summary>
        [Fact]
        public void EntityCreatorOpensNewEntityEditor()
        {
            // Each test builds its studio inside a using block, so its disposal runs even when an
            // assertion throws.
            using (var studio = new HeadlessStudio())
            {
                // Single() throws unless the opened project has exactly one library, and every
                // test here relies on that layout.
                var library = studio.OpenProject().Libraries.Single();

                // As the namespace explorer's Add Entity does.
                NavigationService.Current.NavigateTo<EntityCreatorNavigationParameters, IEntityCreatorViewModel>(RegionNames.DialogRegion, new EntityCreatorNavigationParameters(library.Id, "Orders") { CategoryName = "Orders" });
                // Single() fails unless navigation put exactly one creator into the dialog region.
                var creator = (EntityCreatorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IEntityCreatorViewModel>().Single();
                creator.EntityName = "Customer";
                creator.NavigateToEntityEditorCommand.Execute();
                // The editor is read from the primary workspace, not the dialog region, and is
                // passed through Settled before its Save.
                var editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single());
                editor.SaveCommand.Execute();

                // The entity is read back through EntityDefinitionService rather than the editor's
                // own instance, so the assertions check what the service returns after Save.
                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                Assert.Equal("Customer", saved.Name);
                // The CategoryName given at navigation must become a tag of TagType.Category named
                // Orders. A Default tag with the same name would not satisfy this check.
                Assert.Contains(saved.Tags, tag => tag.TagType == TagType.Category && tag.TagName == "Orders");
            }
        }

        /// <summary>
        /// Opens the editor directly with no creator, adds a property through the property list
        /// tab's modal editor and checks the saved data type.
        /// </summary>
        [Fact]
        public void EntityEditorAddsPropertyAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();

                // Passing a Name and no EntityId asks for a new entity. The event test below
                // passes EntityId instead to reopen a saved one.
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                // This editor is not passed through Settled. HeadlessStudio.AwaitEditorStatus is
                // called before its Save instead.
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
                // Tab is given the editor, the tab type and the region whose view model the test
                // needs. The property list lives in ModelEditorPropertyListTabRegion.
                var properties = HeadlessStudio.Tab<IEntityPropertyListEditorViewModel>(editor, ModelEditorTabItemType.PropertyList, RegionNames.ModelEditorPropertyListTabRegion);
                properties.AddPropertyCommand.Execute();
                // The property editor opens in the entity editor's own ViewBoundModalWindow
                // region, reached through editor.RegionManager, not in the studio's dialog region.
                var property = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IEntityPropertyEditorViewModel>().Single();
                property.Name = "Email";
                // First() takes the first text type offered. The assertion only checks the type,
                // so which one is chosen does not matter.
                property.SelectedDataType = property.DataTypes.OfType<TextTypeDefinition>().First();
                ((DataEditorViewModel)property).OkButtonCommand.Execute();
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                Assert.Equal("Customer", saved.Name);
                // The cast to SimpleEntityDefinitionProperty throws if Email was saved as another
                // kind of property, which fails the test just as a wrong data type would.
                Assert.IsType<TextTypeDefinition>(((SimpleEntityDefinitionProperty)saved.Properties.Single(p => p.Name == "Email")).DataType);
            }
        }

        [Fact]
        public void EntityEditorAddsBehavior()
        {
            using (var studio = new HeadlessStudio())
            {
                // SavedEntity returns an editor whose entity Customer has already been through one
                // Save, so the tab actions start from a stored definition.
                var editor = SavedEntity(studio);

                AddBehavior(studio, editor, "Approve");

                // No entity Save follows AddBehavior. The assertion depends on the process
                // editor's Save alone making Approve appear among the saved entity's
                // ProcessProperties.
                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                Assert.Contains(saved.ProcessProperties, process => process.Name == "Approve");
            }
        }

        /// <summary>
        /// Covers the refused path of Save. A data entry that cannot be read as an integer must
        /// bring up a confirmation box, and the editor's IsSaving must be false afterwards.
        /// </summary>
        [Fact]
        public void EntityEditorIsNoLongerSavingOnceItsDataIsRefused()
        {
            using (var studio = new HeadlessStudio())
            {
                var editor = SavedEntity(studio);
                // Age is added only to the in-memory definition, with false as the third argument.
                // The property and the row below therefore reach Save together.
                var age = editor.EntityDefinition.Properties.AddSimpleProperty("Age", new IntegerTypeDefinition(), false);
                // A row of the data tab whose age is not a number.
                var entry = new MiriRa.Data.DataEntry(MiriRa.Data.DataEntryType.DataEntry, GuidIdentifier.NewGuid, new[] { age.Id }, editor.EntityDefinition);
                // "many" is not an integer, and that is what makes Save refuse the data.
                entry.DataValues[age.Id].Value = "many";
                editor.EntityDefinition.DataEntries.Add(entry);
                editor.SaveCommand.Execute();

                // Exactly one confirmation box must be in the message region; none or two fail the
                // test.
                Assert.Single(studio.Region(RegionNames.MessageRegion).ActiveViews.OfType<IConfirmationMessageBoxViewModel>());
                // IsSaving is read on EditorViewModelBase, so the editor must be of that base type
                // for this cast to succeed.
                Assert.False(((Renravel.Infrastructure.Composition.EditorViewModelBase)editor).IsSaving);
            }
        }

        /// <summary>
        /// Adds a tag through the tag list tab's dialog and expects it saved with TagType.Default,
        /// unlike the Category tag a creator adds.
        /// </summary>
        [Fact]
        public void EntityEditorAddsTagAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var editor = SavedEntity(studio);

                var tags = HeadlessStudio.Tab<IEntityTagListEditorViewModel>(editor, ModelEditorTabItemType.TagList, RegionNames.ModelEditorTagListTabRegion);
                ((TagListEditorViewModel<IEntityDefinition>)tags).AddTagCommand.Execute();
                // The tag editor opens in the studio's dialog region, unlike the property editor,
                // which opens in the entity editor's modal region.
                var tag = (TagEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ITagEditorViewModel>().Single();
                tag.TagName = "Important";
                tag.OkButtonCommand.Execute();
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                // Both the tag type and the name must match, so a Category tag named Important
                // would not pass.
                Assert.Contains(saved.Tags, savedTag => savedTag.TagType == TagType.Default && savedTag.TagName == "Important");
            }
        }

        /// <summary>
        /// An event must point at a process property, so a behaviour is added first. The entity
        /// editor is then reopened before the event tab is used, for the reasons given in the
        /// comment below.
        /// </summary>
        [Fact]
        public void EntityEditorAddsEventAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var editor = SavedEntity(studio);
                // The user closes the behaviour's process editor and the entity editor and opens the entity again: under Mono a
                // second tab selection fails (its DependencyObject.Equals throws), and a headless process editor left open would
                // take the tab's navigation (every headless view declares every region).
                AddBehavior(studio, editor, "Approve").CloseCommand.Execute();
                // With the old editor closed, the Single() search of the primary workspace below
                // meets one editor.
                editor.CloseCommand.Execute();
                // EntityId reopens the saved Customer instead of creating a new one. Its library
                // id is taken from the definition itself.
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(editor.EntityDefinition.LibraryDefinition.Id) { EntityId = editor.EntityDefinition.Id });
                // The variable now holds the reopened editor, so the event tab and the final Save
                // act on it. Like any freshly opened editor it is settled first.
                editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single());

                // The event list has its own region, EntityEditorEventListTabRegion. The cast to
                // EventListEditorViewModel is what exposes AddCommand here.
                var events = (EventListEditorViewModel)HeadlessStudio.Tab<IEventListEditorViewModel>(editor, ModelEditorTabItemType.EventList, RegionNames.EntityEditorEventListTabRegion);
                events.AddCommand.Execute();
                var @event = (EventEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IEventEditorViewModel>().Single();
                @event.DisplayName = "Approved";
                // Single() holds because exactly one behaviour, Approve, was added. A second
                // behaviour would make it throw.
                @event.ProcessProperty = @event.ProcessProperties.Single();
                // ExecutionPriority is set before OK, though only the link to the behaviour is
                // asserted.
                @event.ExecutionPriority = 1;
                @event.OkButtonCommand.Execute();
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                // The saved event is found by DisplayName, and its ProcessProperty must resolve to
                // the behaviour named Approve.
                Assert.Equal("Approve", saved.Events.Single(e => e.DisplayName == "Approved").ProcessProperty.Name);
            }
        }

        [Fact]
        public void EntityEditorDetailDiagramShowsTheEntity()
        {
            using (var studio = new HeadlessStudio())
            {
                var editor = SavedEntity(studio);

                // Tab returns the diagram's view model, and the cast reaches
                // ArrangeDiagramCommand, the size properties and LoadDiagram.
                var diagram = (EntityDetailDiagramViewModel)HeadlessStudio.Tab<IEntityDetailDiagramViewModel>(editor, ModelEditorTabItemType.Diagram, RegionNames.EntityEditorDiagramTabRegion);
                // What the view's code-behind does: its arrange command, then on load the surface's size and LoadDiagram.
                diagram.ArrangeDiagramCommand = new Prism.Commands.DelegateCommand(() => { });
                // The arrange command above does nothing, so no arranging happens when the diagram
                // loads.
                diagram.DiagramHeight = 400;
                diagram.DiagramWidth = 600;
                diagram.LoadDiagram();

                // Other EntityGraphNodes may be present, but exactly one must carry IsCurrent, and
                // it must be the edited entity.
                var node = diagram.DiagramModel.Nodes.OfType<EntityGraphNode>().Single(n => n.IsCurrent);
                Assert.Equal(editor.EntityDefinition.Id, node.EntityDefinition.Id);
            }
        }

        /// <summary>
        /// The icon editor is navigated into HiddenRegion with a picked file. A CategoryIcon is
        /// then built for the same category and library to find where the icon should be stored.
        /// </summary>
        [Fact]
        public void CategoryIconEditorSavesTheIcon()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // The picked file is written under studio.Root.
                var picked = Path.Combine(studio.Root, "icon.png");
                // Only byte equality with the stored copy is checked, so the content itself is not
                // interpreted.
                File.WriteAllBytes(picked, new byte[] { 0x89, 0x50, 0x4E, 0x47 });

                // As the tag editor's OK does once an icon file is picked.
                NavigationService.Current.NavigateTo<CategoryIconEditorNavigationParameters, ICategoryIconEditorViewModel>(RegionNames.HiddenRegion, new CategoryIconEditorNavigationParameters(picked, "Billing", library.Id, false, false));

                // This CategoryIcon is built apart from the editor, from the tag Billing of
                // TagType.Category, the library's Dco and false. Its persistence path is where the
                // saved icon must be.
                var icon = new CategoryIcon(new Tag("Billing", TagType.Category), library.LibraryDco, false);
                // ReadAllBytes throws if nothing was stored at that path, which also fails the
                // test.
                Assert.Equal(File.ReadAllBytes(picked), File.ReadAllBytes(icon.PersistencePathDetails.GetPersistencePath()));
            }
        }

        /// <summary>
        /// Makes two navigations with the same file, category and library. Only the last argument
        /// differs: false, then true.
        /// </summary>
        [Fact]
        public void CategoryIconEditorDeletesTheIcon()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                var picked = Path.Combine(studio.Root, "icon.png");
                File.WriteAllBytes(picked, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
                // This first navigation stores the icon, so the second one has something to
                // remove.
                NavigationService.Current.NavigateTo<CategoryIconEditorNavigationParameters, ICategoryIconEditorViewModel>(RegionNames.HiddenRegion, new CategoryIconEditorNavigationParameters(picked, "Billing", library.Id, false, false));

                // As the tag editor's OK does when an icon was picked and then deleted.
                NavigationService.Current.NavigateTo<CategoryIconEditorNavigationParameters, ICategoryIconEditorViewModel>(RegionNames.HiddenRegion, new CategoryIconEditorNavigationParameters(picked, "Billing", library.Id, false, true));

                var icon = new CategoryIcon(new Tag("Billing", TagType.Category), library.LibraryDco, false);
                // After the navigation with true as its last argument, no file may remain at the
                // icon's persistence path.
                Assert.False(File.Exists(icon.PersistencePathDetails.GetPersistencePath()));
            }
        }

        /// <summary>
        /// The template tab's Add opens a process template editor. Once named and saved, its
        /// process must be a signature provider owned by the entity.
        /// </summary>
        [Fact]
        public void EntityEditorAddsProcessTemplate()
        {
            using (var studio = new HeadlessStudio())
            {
                var editor = SavedEntity(studio);

                // Templates use the same EntityBehaviorListEditorViewModel type as behaviours, but
                // they are requested for the TemplateList tab in
                // EntityEditorTemplateListTabRegion.
                var templates = (EntityBehaviorListEditorViewModel)HeadlessStudio.Tab<IEntityBehaviorListEditorViewModel>(editor, ModelEditorTabItemType.TemplateList, RegionNames.EntityEditorTemplateListTabRegion);
                templates.AddCommand.Execute();
                // The template editor is found in the dialog region, whereas a behaviour's process
                // editor is in the primary workspace. It is settled because it is saved at once.
                var template = Settled((ProcessTemplateEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IProcessTemplateEditorViewModel>().Single());
                template.ProcessName = "Check";
                template.SaveCommand.Execute();

                // The process is read from ProcessDefinitionService by its own id, and Owner must
                // be the entity being edited.
                var saved = ProcessDefinitionService.Current.FindById(template.ProcessDefinition.Id);
                Assert.True(saved.IsSignatureProvider);
                Assert.Equal(editor.EntityDefinition.Id, saved.Owner.Id);
            }
        }

        /// <summary>
        /// Saves while the Diagram tab is selected and checks that the enumeration is stored under
        /// its name.
        /// </summary>
        [Fact]
        public void EnumerationEditorSavesOnDiagramTab()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                NavigationService.Current.NavigateTo<EnumerationEntityEditorNavigationParameters, IEnumerationEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EnumerationEntityEditorNavigationParameters(library.Id) { Name = "Level", CategoryName = "Sales" });
                var editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEnumerationEntityEditorViewModel>().Single());
                // HandleTabControlOnSelectionChanged is handed a new ModelEditorTabItem, which
                // selects the tab with no tab control present.
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Diagram));
                editor.SaveCommand.Execute();

                // EnumerationEntityDefinition is read through the concrete type, hence the cast.
                Assert.Equal("Level", EntityDefinitionService.Current.FindById(((EnumerationEntityEditorViewModel)editor).EnumerationEntityDefinition.Id).Name);
            }
        }

        /// <summary>
        /// Types a value into the blank row, has it validated and checks that the saved entries
        /// hold it.
        /// </summary>
        [Fact]
        public void EnumerationEditorAddsEntryAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                NavigationService.Current.NavigateTo<EnumerationEntityEditorNavigationParameters, IEnumerationEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EnumerationEntityEditorNavigationParameters(library.Id) { Name = "Level", CategoryName = "Sales" });
                var editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEnumerationEntityEditorViewModel>().Single());
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.EnumerationList));
                var entries = (EnumerationEntryListEditorViewModel)editor.RegionManager.Regions[RegionNames.EntityEditorEnumerationListTabRegion].ActiveViews.OfType<IEnumerationEntryListEditorViewModel>().Single();
                // The user types into the grid's blank row; the view's CellEditEnding hands the row on.
                var row = entries.EnumerationEntryViewItems.Single(item => item.IsPlaceHolder);
                // The first key of the placeholder row is the column that gets filled. The
                // assertion reads the saved entries by this same key.
                var key = row.DataValues.Keys.First();
                row.DataValues[key] = "Gold";
                // ValidatePropertyUpdate is non-public and found by name through reflection. If it
                // is renamed or made static, GetMethod returns null and Invoke throws a
                // NullReferenceException.
                typeof(EnumerationEntryListEditorViewModel).GetMethod("ValidatePropertyUpdate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(entries, new object[] { row });
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(((EnumerationEntityEditorViewModel)editor).EnumerationEntityDefinition.Id);
                Assert.Contains(saved.EnumerationEntries, entry => entry.DataValues[key] == "Gold");
            }
        }

        /// <summary>
        /// Enters the same key twice and expects exactly one confirmation box. No Save is run.
        /// </summary>
        [Fact]
        public void EnumerationEditorReportsADuplicateKey()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                NavigationService.Current.NavigateTo<EnumerationEntityEditorNavigationParameters, IEnumerationEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EnumerationEntityEditorNavigationParameters(library.Id) { Name = "Level", CategoryName = "Sales" });
                var editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEnumerationEntityEditorViewModel>().Single());
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.EnumerationList));
                var entries = (EnumerationEntryListEditorViewModel)editor.RegionManager.Regions[RegionNames.EntityEditorEnumerationListTabRegion].ActiveViews.OfType<IEnumerationEntryListEditorViewModel>().Single();
                // The user types the same key into two rows of the grid.
                foreach (var attempt in new[] { 1, 2 })
                {
                    // Single() requires exactly one placeholder row on each pass of the loop.
                    var row = entries.EnumerationEntryViewItems.Single(item => item.IsPlaceHolder);
                    // The column is taken from ModelDefinition.EnumerationEntries.Key, not from
                    // the row's first key as in the other enumeration tests.
                    row.DataValues[entries.ModelDefinition.EnumerationEntries.Key] = "Gold";
                    typeof(EnumerationEntryListEditorViewModel).GetMethod("ValidatePropertyUpdate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(entries, new object[] { row });
                }

                Assert.Single(studio.Region(RegionNames.MessageRegion).ActiveViews.OfType<IConfirmationMessageBoxViewModel>());
            }
        }

        /// <summary>
        /// Publishes a property edit after a row is filled, as the property editor's OK would, and
        /// checks that the row still reaches the saved definition.
        /// </summary>
        [Fact]
        public void EnumerationEditorKeepsEntryThroughPropertyEdit()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                NavigationService.Current.NavigateTo<EnumerationEntityEditorNavigationParameters, IEnumerationEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EnumerationEntityEditorNavigationParameters(library.Id) { Name = "Level", CategoryName = "Sales" });
                var editor = Settled(studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEnumerationEntityEditorViewModel>().Single());
                var definition = ((EnumerationEntityEditorViewModel)editor).EnumerationEntityDefinition;
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.EnumerationList));
                var entries = (EnumerationEntryListEditorViewModel)editor.RegionManager.Regions[RegionNames.EntityEditorEnumerationListTabRegion].ActiveViews.OfType<IEnumerationEntryListEditorViewModel>().Single();
                var row = entries.EnumerationEntryViewItems.Single(item => item.IsPlaceHolder);
                var key = row.DataValues.Keys.First();
                row.DataValues[key] = "Gold";
                typeof(EnumerationEntryListEditorViewModel).GetMethod("ValidatePropertyUpdate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(entries, new object[] { row });
                // The property editor's OK on an edit that keeps the property's name.
                var property = definition.Properties.SimpleProperties.Single(p => p.Name == key);
                // The event goes out through the static CompositeEventBase with the definition's
                // id, a clone, the property itself and PropertyChangeType.Edit. The name is
                // therefore the same on both sides.
                CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.PublishEvent(new PropertyUpdatedEventData(definition.Id, property.Clone(), property, PropertyChangeType.Edit));
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(definition.Id);
                Assert.Contains(saved.EnumerationEntries, entry => entry.DataValues[key] == "Gold");
            }
        }

        /// <summary>
        /// The data transfer editor needs an originator, so an external reference and the Yes/No
        /// enumeration are saved into the library before it opens.
        /// </summary>
        [Fact]
        public void DataTransferEditorAddsPropertyAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                var originator = ExternalReference(library);
                // The result is discarded; the enumeration only has to be saved into the library
                // before the editor opens.
                YesNoQuestion(library);
                // The parameters carry the library id and the originator's id. The editor is
                // requested through IExternalReferenceDataTransferEditorViewModel.
                NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IExternalReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace, new DataTransferEditorNavigationParameters(library.Id, originator.Id) { DataTransferName = "Order", CategoryName = "Sales" });
                var editor = Settled((DataTransferEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IExternalReferenceDataTransferEditorViewModel>().Single());
                // The PropertyList tab is selected before its region's active views are read.
                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.PropertyList));
                var properties = editor.RegionManager.Regions[RegionNames.ModelEditorPropertyListTabRegion].ActiveViews.OfType<IDataTransferPropertyListEditorViewModel>().Single();
                properties.AddPropertyCommand.Execute();
                var property = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IDataTransferPropertyEditorViewModel>().Single();
                property.Name = "Total";
                // DecimalTypeDefinition is chosen, and the assertion checks that exact type on the
                // saved property.
                property.SelectedDataType = property.DataTypes.OfType<DecimalTypeDefinition>().First();
                ((DataEditorViewModel)property).OkButtonCommand.Execute();
                editor.SaveCommand.Execute();

                // The data transfer is read back through DataTransferDefinitionService by
                // ModelDefinition.Id.
                var saved = DataTransferDefinitionService.Current.FindById(editor.ModelDefinition.Id);
                Assert.Equal("Order", saved.Name);
                Assert.IsType<DecimalTypeDefinition>(saved.Properties.DataTransferProperties.Single(p => p.Name == "Total").DataType);
            }
        }

        /// <summary>
        /// Drives the data transfer creator dialog into a new editor and checks that the chosen
        /// originator is saved.
        /// </summary>
        [Fact]
        public void DataTransferCreatorOpensNewDataTransferEditor()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                var originator = ExternalReference(library);

                // As the namespace explorer's Add Data Transfer does.
                NavigationService.Current.NavigateTo<DataTransferCreatorNavigationParameters, IDataTransferCreatorViewModel>(RegionNames.DialogRegion, new DataTransferCreatorNavigationParameters(library.Id) { CategoryName = "Sales" });
                var creator = (DataTransferCreatorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IDataTransferCreatorViewModel>().Single();
                creator.DataTransferName = "Order";
                // OriginatorModels.Single() requires exactly one offered originator: the reference
                // saved just above.
                creator.OriginatorModel = creator.OriginatorModels.Single();
                creator.NavigateToDataTransferEditorCommand.Execute();
                var editor = Settled((DataTransferEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IExternalReferenceDataTransferEditorViewModel>().Single());
                editor.SaveCommand.Execute();

                var saved = DataTransferDefinitionService.Current.FindById(editor.ModelDefinition.Id);
                Assert.Equal("Order", saved.Name);
                // The saved Originator must be the external reference created for this test.
                Assert.Equal(originator.Id, saved.Originator.Id);
            }
        }

        /// <summary>A new entity Customer, saved through its editor, its editor still open.</summary>
        private static IEntityEditorViewModel SavedEntity(HeadlessStudio studio) => studio.SaveEntity(studio.OpenProject().Libraries.Single(), "Customer");

        /// <summary>
        /// An opened editor asks for its version-control status in the background, and Save writes nothing until it is in
        /// (a user never saves that fast): wait for it.
        /// </summary>
        private static T Settled<T>(T editor) where T : Renravel.Infrastructure.Composition.IEditorViewModel
        {
            // SpinUntil polls until the status leaves Unknown or 10000 ms pass. Its result is
            // ignored, so after a timeout the editor is returned anyway and the failure shows up
            // in the test's later steps.
            System.Threading.SpinWait.SpinUntil(() => editor.VersionControlStatusInfo.VersionControlStatus != Renravel.Dal.Interface.VersionControlStatus.Unknown, 10000);
            return editor;
        }
        /// <summary>The behaviour tab's Add: a process editor for a new behaviour, named and saved.</summary>
        private static IProcessEditorViewModel AddBehavior(HeadlessStudio studio, IEntityEditorViewModel editor, string name)
        {
            // The cast reaches AddCommand. Behaviours live on the BehaviorList tab in
            // ModelEditorBehaviorListTabRegion.
            var behaviors = (EntityBehaviorListEditorViewModel)HeadlessStudio.Tab<IEntityBehaviorListEditorViewModel>(editor, ModelEditorTabItemType.BehaviorList, RegionNames.ModelEditorBehaviorListTabRegion);
            behaviors.AddCommand.Execute();
            // The behaviour's process editor opens in the primary workspace beside the entity
            // editor. Single() needs it to be the only process editor there.
            var process = Settled((ProcessEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single());
            process.ProcessName = name;
            // The process editor is returned still open, so a caller can close it, as the event
            // test does.
            process.SaveCommand.Execute();
            return process;
        }

        /// <summary>The Yes/No enumeration the studio's system library brings, which the data transfer property editor offers.</summary>
        private static void YesNoQuestion(ILibraryDefinition library)
        {
            // The enumeration gets the fixed SystemIdentifiers.YesNoQuestionId, the library's Dco
            // and a Common namespace.
            var yesNo = new MiriRa.Enumeration.EnumerationEntityDefinition("YesNoQuestion", MiriRa.SystemIdentifiers.YesNoQuestionId, library.LibraryDco, new NamespaceInfo("Common", library, Renravel.Common.ModelType.EnumerationEntity));
            // The Description property is added first, so that the name passed to
            // CreateEnumerationEntryCollection names an existing property.
            yesNo.Properties.AddSimpleProperty(nameof(IModelDefinition.Description), GuidIdentifier.NewGuid, new EnumerationIndicatorTypeDefinition(), isOptional: false);
            yesNo.CreateEnumerationEntryCollection(nameof(IModelDefinition.Description));
            // The enumeration is saved through LibraryDefinitionService with the global bounded
            // context and the current project.
            LibraryDefinitionService.Current.SaveModel(yesNo, MiriRa.BoundedContext.GlobalContext.Current, ProjectDefinition.Current);
        }

        /// <summary>An external reference in the library: the originator a data transfer needs.</summary>
        private static IExternalReferenceDefinition ExternalReference(ILibraryDefinition library)
        {
            // Each call gets a fresh id and an Erp namespace in the given library.
            var reference = new ExternalReferenceDefinition("Erp", GuidIdentifier.NewGuid, library.LibraryDco, new NamespaceInfo("Erp", library, Renravel.Common.ModelType.ExternalReference));
            // The reference carries a Sales category tag, the category the data transfer tests
            // also use.
            reference.Tags.Add(new Tag("Sales", TagType.Category));
            // It is saved the same way as the Yes/No enumeration, before any editor asks for
            // originators.
            LibraryDefinitionService.Current.SaveModel(reference, MiriRa.BoundedContext.GlobalContext.Current, ProjectDefinition.Current);
            return reference;
        }
    }
}
