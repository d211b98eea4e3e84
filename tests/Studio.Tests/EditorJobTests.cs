using System.Linq;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.View.EntityEditor;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Issue 11's jobs: each editor driven through its own commands, as the studio navigates to it, to the saved model.</summary>
    public class EditorJobTests
    {
        [Fact]
        public void EntityEditorAddsPropertyAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();

                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
                // The view hands the tab the user selects to its view model.
                ((EntityEditorViewModel)editor).HandleEntityEditorTabControlOnSelectionChanged(new Renravel.UI.View.ModelEditorTabItem(Renravel.UI.View.ModelEditorTabItemType.PropertyList));
                var properties = editor.RegionManager.Regions[RegionNames.ModelEditorPropertyListTabRegion].ActiveViews.OfType<IEntityPropertyListEditorViewModel>().Single();
                properties.AddPropertyCommand.Execute();
                var property = editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IEntityPropertyEditorViewModel>().Single();
                property.Name = "Email";
                property.SelectedDataType = property.DataTypes.OfType<TextTypeDefinition>().First();
                ((Renravel.Infrastructure.UserInterface.DataEditorViewModel)property).OkButtonCommand.Execute();
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                var saved = EntityDefinitionService.Current.FindById(editor.EntityDefinition.Id);
                Assert.Equal("Customer", saved.Name);
                Assert.IsType<TextTypeDefinition>(((SimpleEntityDefinitionProperty)saved.Properties.Single(p => p.Name == "Email")).DataType);
            }
        }
    }
}
