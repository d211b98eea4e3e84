using System.Linq;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Refactoring;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.ProcessEditor;
using Renravel.UI.View.Refactoring;
using Renravel.UI.View.Shell;
using Renravel.UI.View.Validation;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Issue 11, group F's tools (second round): refactoring, usage navigation, the shell's open-views list.</summary>
    public class ToolJobTests
    {
        [Fact]
        public void RenamingAnEntityRefactorsTheProcessThatUsesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var (customer, process) = EntityWithBehavior(studio);
                ((EntityEditorViewModel)customer).Name = "Client";
                HeadlessStudio.AwaitEditorStatus();
                customer.SaveCommand.Execute();

                // The impact analysis dialog the save opens over the editor lists the behavior that uses the entity.
                var dialog = customer.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IApplyRefactoringViewModel>().Single();
                Assert.Contains(process.Id, dialog.RefactoringRequests.Single().Targets.Select(target => target.Usage.UsageLocation.ModelDefinition.Id));
                ((DataEditorViewModel)dialog).OkButtonCommand.Execute();

                Assert.Equal("Client", EntityDefinitionService.Current.FindById(customer.EntityDefinition.Id).Name);
                Assert.Equal("Client", ProcessDefinitionService.Current.FindById(process.Id).Owner.Name);
            }
        }

        [Fact]
        public void UsageInTheRefactoringDialogOpensTheProcessEditor()
        {
            using (var studio = new HeadlessStudio())
            {
                var (customer, process) = EntityWithBehavior(studio);
                ((EntityEditorViewModel)customer).Name = "Client";
                HeadlessStudio.AwaitEditorStatus();
                customer.SaveCommand.Execute();
                var dialog = (ApplyRefactoringViewModel)customer.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IApplyRefactoringViewModel>().Single();

                // The location button of the dialog's usage list.
                dialog.NavigateToLocationCommand.Execute(dialog.RefactoringRequests.Single().Targets.Select(target => target.Usage.UsageLocation).OfType<ProcessDefinitionUsageLocation>().Single());

                Assert.Equal(process.Id, studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single().ProcessDefinition.Id);
            }
        }

        [Fact]
        public void OpenViewsListSwitchesToAndClosesAView()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // The shell window is the application's first window, made before its view model.
                System.Windows.Application.Current.MainWindow = new System.Windows.Window();
                var shell = (ShellViewModel)Renravel.Common.ServiceLocation.ServiceFactory.Current.Create<IShellViewModel>();
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                NavigationService.Current.NavigateTo<IValidationViewModel>(RegionNames.PrimaryWorkSpace);
                var workspace = studio.Region(RegionNames.PrimaryWorkSpace);
                var customer = workspace.Views.OfType<IEntityEditorViewModel>().Single();
                var warnings = workspace.Views.OfType<IValidationViewModel>().Single();

                // The open-views toggle, then an item of its list and the item's close button.
                shell.ViewNavigationDisplayVisible = true;
                Assert.Equal(new IViewModel[] { customer, warnings }, shell.AvailableViews);
                shell.NavigateToViewCommand.Execute(customer);
                Assert.StartsWith("EntityEditorViewModel", workspace.NavigationService.Journal.CurrentEntry.Uri.OriginalString);
                shell.ViewNavigationDisplayVisible = true;
                shell.CloseViewFromNavigationCommand.Execute(warnings);

                Assert.Equal(new IViewModel[] { customer }, shell.AvailableViews);
                Assert.DoesNotContain(warnings, workspace.Views.OfType<IValidationViewModel>());
            }
        }

        /// <summary>
        /// Entity Customer saved through its editor with behavior Validate added from its behavior list and saved from the
        /// process editor, which is then closed: the entity editor is the open view.
        /// </summary>
        private static (IEntityEditorViewModel, IProcessDefinition) EntityWithBehavior(HeadlessStudio studio)
        {
            var library = studio.OpenProject().Libraries.Single();
            NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
            var customer = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
            HeadlessStudio.AwaitEditorStatus();
            customer.SaveCommand.Execute();
            ((EntityEditorViewModel)customer).HandleEntityEditorTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.BehaviorList));
            customer.RegionManager.Regions[RegionNames.ModelEditorBehaviorListTabRegion].ActiveViews.OfType<IEntityBehaviorListEditorViewModel>().Single().AddCommand.Execute();
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single();
            editor.ProcessName = "Validate";
            HeadlessStudio.AwaitEditorStatus();
            editor.SaveCommand.Execute();
            NavigationService.Current.Close(editor);
            return (customer, ProcessDefinitionService.Current.FindById(editor.ProcessDefinition.Id));
        }
    }
}
