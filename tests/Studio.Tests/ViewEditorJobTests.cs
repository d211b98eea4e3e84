/*
 * Tests that drive the view-model editors for view elements, element packs, compatibilities and
 * views through their own commands, starting each one by the navigation the studio uses. The tests
 * then check the result through the definition services, or on the dialog's own view element
 * definition. Each test builds a HeadlessStudio in a using block and opens a project first. Tests
 * needing an implementation project use OpenImplementationProject, which writes one through the
 * Dal, loads it, and relies on it becoming ProjectDefinition.Current. AddViewElement then saves
 * the elements those editors need. NewDisplayField and EditedUiAction bring a dialog up to the
 * point where a test picks its own settings. Every test that saves an editor calls
 * HeadlessStudio.AwaitEditorStatus between opening the editor and executing SaveCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.View;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.ViewEditor;
using Renravel.UI.View.ViewEditorCommon;
using Renravel.UI.View.ViewElementCompatibilityEditor;
using Renravel.UI.View.ViewElementCreator;
using Renravel.UI.View.ViewElementEditor;
using Renravel.UI.View.ViewElementPackEditor;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>View editor jobs: each editor driven through its own commands, as the studio navigates to it, to the saved model.</summary>
    public class ViewEditorJobTests
    {
        [Fact]
        public void ViewElementCreatorOpensTheElementEditorThatSavesTheElement()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();

                // The namespace explorer's "add view element".
                NavigationService.Current.NavigateTo<ViewElementCreatorNavigationParameters, IViewElementCreatorViewModel>(RegionNames.DialogRegion, new ViewElementCreatorNavigationParameters(library.Id));
                // The creator opens in the dialog region, while the editor it navigates to appears
                // in the primary workspace.
                var creator = studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IViewElementCreatorViewModel>().Single();
                creator.ViewElementName = "Rating";
                creator.NavigateToViewElementEditorCommand.Execute();
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementEditorViewModel>().Single();
                // The editor's status is awaited before SaveCommand, as in every saving test here.
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The saved element is looked up by name among the library's view element
                // definitions. Single() fails if none or more than one is called Rating.
                var saved = ViewElementDefinitionService.Current.RetrieveDefinitions(library.Context).Single(element => element.Name == "Rating");
                // The element lands in the library whose id was passed to the creator's navigation
                // parameters.
                Assert.Equal(library.Id, saved.LibraryDefinition.Id);
            }
        }

        [Fact]
        public void ViewElementEditorAddsScriptThroughItsDialogAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();

                // Without an element id the parameters open a new element named Rating. The
                // library id is given both to the constructor and as LibraryId.
                NavigationService.Current.NavigateTo<ViewElementEditorNavigationParameters, IViewElementEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewElementEditorNavigationParameters(library.Id) { Name = "Rating", LibraryId = library.Id });
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementEditorViewModel>().Single();
                ((ViewElementEditorViewModel)editor).HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.OptionList));
                // The options editor is read from the element editor's own region manager. The tab
                // selection just before it is what the test relies on to fill that tab region.
                var options = editor.RegionManager.Regions[RegionNames.ViewElementEditorOptionsTabRegion].ActiveViews.OfType<IOptionsEditorViewModel>().Single();
                // Add Script opens the script dialog in the shared dialog region, not in the
                // editor's own regions.
                options.AddScriptCommand.Execute();
                var script = studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IScriptEditorViewModel>().Single();
                script.Script = "rating.js";
                ((DataEditorViewModel)script).OkButtonCommand.Execute();
                // After the dialog's OK, the editor's status is awaited before saving.
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The saved element is found by the id of the component the editor was editing.
                var saved = ViewElementDefinitionService.Current.FindById(editor.EditableComponent.Id);
                // The script name given in the dialog becomes a referenced resource of the saved
                // element.
                Assert.Contains(saved.ReferencedResources, resource => resource.Name == "rating.js");
            }
        }
        [Fact]
        public void DisplayFieldEditorAddsANewFieldInItsTrimmedGroups()
        {
            using (var studio = new HeadlessStudio())
            {
                var field = NewDisplayField(studio, studio.OpenProject().Libraries.Single());
                // The editor type is picked from the dialog's offered EditorTypes by name.
                // Single() fails if TextBox is not offered exactly once.
                field.EditorType = field.EditorTypes.Single(type => type.Name == "TextBox");
                // The grouping text is comma-separated with a space after the comma.
                field.Grouping = "Layout, Size";
                field.OkButtonCommand.Execute();

                // OK splits the text and trims each part, so "Layout, Size" becomes ["Layout",
                // "Size"]. The new element has no fields before, so Single() finds the added one.
                Assert.Equal(new[] { "Layout", "Size" }, field.ViewElementDefinition.LocalDisplayFieldDetails.Single().Grouping);
            }
        }

        [Fact]
        public void DisplayFieldEditorAddsANewResourceChooserWithItsExtensions()
        {
            using (var studio = new HeadlessStudio())
            {
                var field = NewDisplayField(studio, studio.OpenProject().Libraries.Single());
                field.EditorType = field.EditorTypes.Single(type => type.Name == "ResourceChooser");
                // For a ResourceChooser the extensions text is kept as an editor parameter.
                field.Extensions = "png";
                field.OkButtonCommand.Execute();

                // The parameter keyed "Extensions" must carry the text unchanged, "png".
                Assert.Equal("png", field.ViewElementDefinition.LocalDisplayFieldDetails.Single().LocalViewElementDisplayFieldEditorParameters.Single(parameter => parameter.Key == "Extensions").Value);
            }
        }

        [Fact]
        public void DisplayFieldEditorAddsANewElementChooserBeforeAnElementIsChosen()
        {
            using (var studio = new HeadlessStudio())
            {
                var field = NewDisplayField(studio, studio.OpenProject().Libraries.Single());
                field.EditorType = field.EditorTypes.Single(type => type.Name == "ViewElementChooser");
                // OK is pressed without choosing any element for the chooser.
                field.OkButtonCommand.Execute();

                // The field is still added, found by its name Size, with the editor type stored as
                // its name string.
                Assert.Equal("ViewElementChooser", field.ViewElementDefinition.LocalDisplayFieldDetails.Single(added => added.FieldName == "Size").EditorType);
            }
        }

        [Fact]
        public void UiActionEditorKeepsAStaticParameterEditOfACancelledDialogOutOfTheAction()
        {
            using (var studio = new HeadlessStudio())
            {
                var dialog = EditedUiAction(studio, studio.OpenProject().Libraries.Single());
                // Edit is applied to the action's one static parameter, the Size parameter that
                // EditedUiAction saved.
                dialog.EditStaticUiParameterCommand.Execute(dialog.StaticUiParameters.Single());
                dialog.NewStaticUiParameterLabel = "Width";
                // OK and then Cancel are both executed on the same action dialog.
                dialog.OkButtonCommand.Execute();
                dialog.CancelButtonCommand.Execute();

                // The action on the dialog's element must still carry the label Size, so the
                // relabel to Width is kept out of it.
                Assert.Equal("Size", dialog.ViewElementDefinition.UiActions.Single().StaticUiParameterListInput.StaticUiParameters.Single().Label);
            }
        }

        [Fact]
        public void UiActionEditorRelabelsTheDynamicParameterInputOfAnEditedActionWhenItBecomesAnElementChooser()
        {
            using (var studio = new HeadlessStudio())
            {
                var dialog = EditedUiAction(studio, studio.OpenProject().Libraries.Single());
                // The "Element chooser list" check box.
                dialog.DynamicUiParameterListInput.IsUiParameterBuilderList = true;

                // Marking the dynamic input as an element chooser list changes its label field's
                // caption to "Element Label".
                Assert.Equal("Element Label", dialog.DynamicUiParameterLabelFieldLabel);
            }
        }

        [Fact]
        public void UiActionEditorDisablesOkWhenTheStaticParameterBuilderOpensWithoutAnEditorType()
        {
            using (var studio = new HeadlessStudio())
            {
                var dialog = EditedUiAction(studio, studio.OpenProject().Libraries.Single());
                // A button bound to OK asks the command again when it raises CanExecuteChanged.
                bool? okEnabled = null;
                // Records CanExecute each time CanExecuteChanged fires, so okEnabled holds the
                // last answer. It stays null if the event never fires, and xUnit's Assert.False
                // fails on null, so the test also requires the event to be raised.
                dialog.OkButtonCommand.CanExecuteChanged += (sender, args) => okEnabled = dialog.OkButtonCommand.CanExecute();
                // The static parameter list's Add.
                dialog.AddStaticUiParameterCommand.Execute();

                // The last answer after Add must be false, meaning OK is disabled.
                Assert.False(okEnabled);
            }
        }

        [Fact]
        public void ElementPackEditorSavesANewPack()
        {
            using (var studio = new HeadlessStudio())
            {
                // A pack editor needs an implementation project, not the project that OpenProject
                // opens.
                var library = OpenImplementationProject(studio);
                // The generic pack element every pack copies its type from (a project's core library brings it).
                AddViewElement(library, "ElementPack");

                // The namespace explorer's "add element pack".
                NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewElementPackEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewEditorNavigationParameters(library.Id));
                // The cast to ViewElementContainerEditorViewModelBase exposes ViewName,
                // EditableComponent and SaveCommand.
                var editor = (ViewElementContainerEditorViewModelBase)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementPackEditorViewModel>().Single();
                editor.ViewName = "Toolbar";
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The saved pack is found by the id of the component the editor was editing.
                var saved = ViewElementPackDefinitionService.Current.FindById(editor.EditableComponent.Id);
                Assert.Equal("Toolbar", saved.Name);
            }
        }

        [Fact]
        public void CompatibilityEditorSavesTheLibrarysCompatibility()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();

                // The namespace explorer's "edit view element compatibilities".
                NavigationService.Current.NavigateTo<ViewElementCompatibilityEditorNavigationParameters, IViewElementCompatibilityEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewElementCompatibilityEditorNavigationParameters(library.Id));
                // The compatibility editor is opened for the project's single library and saved
                // without any change.
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementCompatibilityEditorViewModel>().Single();
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // Even an unchanged save must leave a compatibility record for the library.
                Assert.NotNull(ViewElementCompatibilityService.Current.FindCompatibility(library));
            }
        }
        [Fact]
        public void ViewEditorCreatesAViewAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = OpenImplementationProject(studio);
                // The page regions a new view has (a project's core library brings their elements).
                foreach (var region in new[] { "Header", "Region", "Content", "Footer" })
                    AddViewElement(library, region);

                // The implementation home's "add view".
                NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewEditorNavigationParameters(ProjectDefinition.Current.ImplementationLibrary.Id) { CategoryName = "View" });
                // The cast to ViewEditorViewModel exposes PageSelectedCommand and ViewDefinition.
                var editor = (ViewEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewEditorViewModel>().Single();
                editor.ViewName = "Orders";
                // A click on the page shows the view's properties.
                editor.PageSelectedCommand.Execute();
                // The properties editor appears once, in the view editor's own properties region.
                Assert.Single(editor.RegionManager.Regions[RegionNames.ViewEditorPropertiesRegion].ActiveViews.OfType<IViewPropertiesEditorViewModel>());
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The view is found by the id of the definition the editor holds.
                var saved = ViewDefinitionService.Current.FindById(editor.ViewDefinition.Id);
                Assert.Equal("Orders", saved.Name);
                // The navigation used ProjectDefinition.Current's implementation library, so this
                // checks that it is the library OpenImplementationProject returned.
                Assert.Equal(library.Id, saved.LibraryDefinition.Id);
                // The first save gives the view its load behaviour.
                Assert.Contains(ProcessDefinitionService.Current.RetrieveDefinitions(library.Context), process => process.Name == "OnLoadView");
            }
        }

        /// <summary>The element editor's display field tab: its Add opens the field dialog, where the user names the field Size.</summary>
        private static DisplayFieldEditorViewModel NewDisplayField(HeadlessStudio studio, ILibraryDefinition library)
        {
            // Opens a new element Rating in the project's library, as in the script test.
            NavigationService.Current.NavigateTo<ViewElementEditorNavigationParameters, IViewElementEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewElementEditorNavigationParameters(library.Id) { Name = "Rating", LibraryId = library.Id });
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementEditorViewModel>().Single();
            ((ViewElementEditorViewModel)editor).HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.DisplayFieldList));
            editor.RegionManager.Regions[RegionNames.ViewElementEditorDisplayFieldListTabRegion].ActiveViews.OfType<IDisplayFieldListEditorViewModel>().Single().AddDisplayFieldCommand.Execute();
            // Add opens the field dialog in the shared dialog region.
            var field = (DisplayFieldEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IDisplayFieldEditorViewModel>().Single();
            field.FieldName = "Size";
            field.Label = "Size";
            // The dialog is returned before OK, so each caller picks its own editor type and
            // settings first.
            return field;
        }

        /// <summary>View element Rating with UI action Check (its static parameter Size), saved, opened in its editor, and the dialog the options tab's Edit opens for the action.</summary>
        private static UiActionEditorViewModel EditedUiAction(HeadlessStudio studio, ILibraryDefinition library)
        {
            // One id is shared by the element and its entity definition.
            var id = GuidIdentifier.NewGuid;
            // The element is built directly, with its two collections set to empty instances, as
            // AddViewElement does.
            var element = new ViewElementDefinition("Rating", id, library.LibraryDco, new NamespaceInfo(null, library, ModelType.ViewElement), new ViewElementEntityDefinition(string.Empty, id, library.LibraryDco))
            {
                LocalDisplayFieldDetails = new ObservableCollection<ViewElementDisplayField>(),
                PropertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection(),
            };
            // The action gets both a static and a dynamic parameter input, which the UI action
            // tests edit.
            var action = new ViewElementUiActionDefinition(library.LibraryDco) { Instruction = "Check", Description = "Checks the rating", StaticUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.StaticUiParameterList), DynamicUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.DynamicUiParameterList) };
            // The one static parameter is labelled Size with editor type TextBox, and the cancel
            // test checks that this label survives.
            action.StaticUiParameterListInput.AddStaticUiParameter(new ViewElementUiActionStaticUiParameterInputDefinition("Size", "Size", null, "TextBox"));
            element.UiActions.Add(action);
            // The element is saved before navigating, so the editor can load it by the id passed
            // to the next navigation.
            LibraryDefinitionService.Current.SaveModel(element, library.Context, ProjectDefinition.Current);

            NavigationService.Current.NavigateTo<ViewElementEditorNavigationParameters, IViewElementEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewElementEditorNavigationParameters(library.Id, id));
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IViewElementEditorViewModel>().Single();
            ((ViewElementEditorViewModel)editor).HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.OptionList));
            var options = editor.RegionManager.Regions[RegionNames.ViewElementEditorOptionsTabRegion].ActiveViews.OfType<IOptionsEditorViewModel>().Single();
            // Edit is applied to the element's only UI action, and the dialog it opens is
            // returned.
            options.EditUiActionCommand.Execute(options.UiActions.Single());
            return (UiActionEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IUiActionEditorViewModel>().Single();
        }

        /// <summary>An implementation project (its implementation library "Sales", as the project editor creates it), written through the Dal and opened as the studio does.</summary>
        private static ILibraryDefinition OpenImplementationProject(HeadlessStudio studio)
        {
            // Projects are written to the local file system under the studio root's projects
            // folder.
            var location = new LocationSettings(LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(studio.Root, "projects") };
            // Each library and the project get fresh identifiers, parsed from new GUID strings.
            var coreDco = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Core");
            var libraryDco = new LibraryDco(LibraryType.Implementation, Identifier.Parse(Guid.NewGuid().ToString()), "Sales");
            // The implementation project's type, name and owner are fixed here, and its settings
            // follow in the initializer.
            var projectDco = new ProjectDco(ProjectType.Implementation, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                LocationDco = LocationDco.FromLocationSettings(location),
                DefaultTheme = "washington",
                ImplementationLibraryId = libraryDco.Id,
                // the project's user entity, saved below
                IdentityTokenDco = new IdentityTokenDco { Type = "Entity", ModelId = Identifier.Parse(Guid.NewGuid().ToString()) },
                // the core library an implementation project is created with
                ReferencedLibraryIds = new[] { coreDco.Id },
            };
            // The location DAO comes from the studio's container, through a factory keyed by the
            // project's location.
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            // The project is created first, then each library under it, core before Sales.
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, coreDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            // Loading goes through the project definition service, as the studio opens a project.
            // ImplementationLibrary is the Sales library, because ImplementationLibraryId points
            // to it.
            var library = ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current).ImplementationLibrary;
            // The user entity takes the identity token's ModelId, so the token refers to this
            // saved entity.
            var user = new EntityDefinition("User", projectDco.IdentityTokenDco.ModelId, library.LibraryDco) { Namespace = new NamespaceInfo(library, ModelType.Entity) };
            // Saving uses ProjectDefinition.Current, which the tests expect to be the project just
            // loaded.
            LibraryDefinitionService.Current.SaveModel(user, library.Context, ProjectDefinition.Current);
            return library;
        }

        /// <summary>The view element the view containers' toolbox needs (a project's core library brings them), saved as the element editor saves it.</summary>
        private static void AddViewElement(ILibraryDefinition library, string name)
        {
            // As in EditedUiAction, one id serves the element and its entity definition.
            var id = GuidIdentifier.NewGuid;
            var element = new ViewElementDefinition(name, id, library.LibraryDco, new NamespaceInfo(null, library, ModelType.ViewElement), new ViewElementEntityDefinition(string.Empty, id, library.LibraryDco))
            {
                LocalDisplayFieldDetails = new ObservableCollection<ViewElementDisplayField>(),
                PropertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection(),
            };
            // Each call saves one more element under the given name, so a name passed twice saves
            // two elements.
            LibraryDefinitionService.Current.SaveModel(element, library.Context, ProjectDefinition.Current);
        }
    }
}
