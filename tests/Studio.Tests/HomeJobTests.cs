/*
 * Drives the library and implementation homes of a headless studio end to end. Each test writes
 * and opens a fresh project, navigates to a home and runs the command a user would click. It then
 * fills the dialog that opens and checks the outcome in the current project or the model services.
 * Dialogs appear either in the shell's dialog region or in a view model's own modal-window region,
 * depending on the command. Each studio is disposed, which deletes its temporary root.
 */
using System;
using System.IO;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View.Home;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Jobs of the library and implementation homes, started from the home's own commands, ending in the model services.</summary>
    public class HomeJobTests
    {
        /// <summary>Project Acme/Shop with the core library every project carries, plus the given libraries.</summary>
        private static IProjectDefinition OpenProject(HeadlessStudio studio, params string[] libraries)
        {
            // Projects go under the studio's temporary root, so disposing the studio removes them.
            var location = new Renravel.Common.LocationSettings(Renravel.Common.Configuration.LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(studio.Root, "projects") };
            // The studio's settings list the project's location (a reload reads the project file back through them).
            typeof(MiriRa.Configuration.Settings).GetProperty("ProjectLocations").SetValue(MiriRa.Configuration.Settings.Current, new[] { location });
            // The core library comes first, then the named ones, each with a fresh GUID
            // identifier; with no names, only the core library is written.
            var libraryDcos = new[] { "VelroLor.Core" }.Concat(libraries).Select(name => new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), name)).ToList();
            // Every written library's id is attached to the project, so loading it brings them all
            // in.
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                LocationDco = LocationDco.FromLocationSettings(location),
                DefaultTheme = "washington",
                AttachedLibraryIds = libraryDcos.Select(library => library.Id).ToArray(),
            };
            var locationDao = studio.Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            // The project must exist at the location before its libraries are created under it.
            locationDao.CreateProject(projectDco);
            libraryDcos.ForEach(library => locationDao.CreateLibrary(projectDco, library));
            // The tests then read this project back through ProjectDefinition.Current and the
            // homes.
            return ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current);
        }

        [Fact]
        public void LibraryHomeAddsLibrary()
        {
            using (var studio = new HeadlessStudio())
            {
                OpenProject(studio);
                NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
                var home = (LibraryHomeViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<ILibraryHomeViewModel>().Single();

                home.AddLibraryCommand.Execute();
                // The add-library dialog opens in the shell's dialog region, not in the home's own
                // regions.
                var dialog = studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IAddLibraryViewModel>().Single();
                dialog.LibraryName = "Billing";
                ((DataEditorViewModel)dialog).OkButtonCommand.Execute();

                // The new library must appear alike in the library service, the current project
                // and the home's list.
                var billing = LibraryDefinitionService.Current.RetrieveLibraries().Single(library => library.Name == "Billing");
                Assert.Contains(billing, ProjectDefinition.Current.Libraries);
                Assert.Contains(billing, home.Libraries);
            }
        }

        [Fact]
        public void LibraryHomeEditsDependencies()
        {
            using (var studio = new HeadlessStudio())
            {
                OpenProject(studio, "Sales", "Billing");
                NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
                var home = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<ILibraryHomeViewModel>().Single();

                // The dependency editor for Billing opens in the home's own ViewBoundModalWindow
                // region. The headless view declared that region when the home was given its
                // region manager.
                home.EditDependenciesCommand.Execute(home.Libraries.Single(library => library.Name == "Billing"));
                var dialog = (DependencyEditorViewModel)home.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IDependencyEditorViewModel>().Single();
                // Checking Sales and confirming must leave Billing with Sales among its
                // dependencies.
                dialog.AvailableDependencies.Single(library => library.LibraryDco.Name == "Sales").IsChecked = true;
                dialog.OkButtonCommand.Execute();

                var billing = ProjectDefinition.Current.Libraries.Single(library => library.Name == "Billing");
                Assert.Contains(billing.Dependencies, library => library.Name == "Sales");
            }
        }

        [Fact]
        public void ImplementationHomeAddsCategory()
        {
            using (var studio = new HeadlessStudio())
            {
                OpenProject(studio, "Sales");
                NavigationService.Current.NavigateTo<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
                var home = (ImplementationHomeViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IImplementationHomeViewModel>().Single();

                home.AddCategoryCommand.Execute();
                // Unlike the dependency editor, the category dialog opens in the shell's dialog
                // region.
                var dialog = (CategoryEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ICategoryEditorViewModel>().Single();
                dialog.CategoryName = "Orders";
                dialog.OkButtonCommand.Execute();

                // The category is stored as a category tag and also becomes the home's selected
                // category.
                Assert.Contains(TagAggregationService.Current.RetrieveCategoryTags(GlobalContext.Current), tag => tag.TagName == "Orders");
                Assert.Equal("Orders", home.SelectedCategory.Name);
            }
        }

        [Fact]
        public void ImplementationHomeListsCategoryEntityAndOffersItsRemoval()
        {
            using (var studio = new HeadlessStudio())
            {
                // The entity Customer is created in Sales under category Orders by saving through
                // the entity editor, as a user would.
                var library = OpenProject(studio, "Sales").Libraries.Single(l => l.Name == "Sales");
                NavigationService.Current.NavigateTo<Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters, Renravel.UI.View.EntityEditor.IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters(library.Id) { Name = "Customer", CategoryName = "Orders" });
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<Renravel.UI.View.EntityEditor.IEntityEditorViewModel>().Single();
                // Without waiting for the editor's version-control status, the save would be
                // skipped.
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();
                var id = editor.EntityDefinition.Id;

                NavigationService.Current.NavigateTo<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
                var home = (ImplementationHomeViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IImplementationHomeViewModel>().Single();
                // Clicking the Orders tag fills the selected category's model definitions, which
                // must hold exactly the saved entity.
                home.ClickCategoryCommand.Execute(home.CategoryTags.Single(tag => tag.Name == "Orders"));
                // The entity tab lists the category's entities (the home filters on ModelType.Entity).
                var customer = home.SelectedCategoryModelDefinitions.Single();
                Assert.Equal(id, customer.Id);

                // Delete goes to the refactoring dialog with this entity as its source.
                home.DeleteModelCommand.Execute(customer);
                // The refactoring dialog opens in a view model's own modal-window region. Each
                // workspace view model's region is therefore searched, and exactly one dialog must
                // be found.
                var refactoring = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<Renravel.Infrastructure.Composition.IViewModel>()
                    .SelectMany(view => view.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<Renravel.UI.View.Refactoring.IApplyRefactoringViewModel>()).Single();
                // The dialog's source must be the entity whose deletion was requested.
                Assert.Equal(id, refactoring.RefactoringSource.Id);
            }
        }
    }
}
