/*
 * Tests the refactoring that follows an entity change, driven through the entity editor and its
 * behavior list. EntityWithBehavior builds the shared setup: a saved Customer entity whose
 * behavior Validate is a saved process, with the entity editor left as the open view. Tests change
 * or remove something, find the ApplyRefactoringViewModel in the editor's own modal window region,
 * press its OK, and read the result back through the Current services. Two tests call
 * UsageFinderService directly with in-memory models in the candidate list.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.ProcessEditor;
using Renravel.UI.View.Refactoring;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The refactoring dialog an entity's rename opens: its impact analysis and its usage navigation.</summary>
    public class RefactoringJobTests
    {
        [Fact]
        public void RenamingAnEntityRefactorsTheProcessThatUsesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                // The rename goes through the concrete editor's Name, as the name field would set
                // it.
                var (customer, process) = EntityWithBehavior(studio);
                ((EntityEditorViewModel)customer).Name = "Client";
                HeadlessStudio.AwaitEditorStatus();
                // Saving a renamed entity opens the impact analysis instead of writing the rename
                // at once.
                customer.SaveCommand.Execute();

                // The impact analysis dialog the save opens over the editor lists the behavior that uses the entity.
                var dialog = customer.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IApplyRefactoringViewModel>().Single();
                // The process shows up among the targets through the model definition of its usage
                // location.
                Assert.Contains(process.Id, dialog.RefactoringRequests.Single().Targets.Select(target => target.Usage.UsageLocation.ModelDefinition.Id));
                ((DataEditorViewModel)dialog).OkButtonCommand.Execute();

                Assert.Equal("Client", EntityDefinitionService.Current.FindById(customer.EntityDefinition.Id).Name);
                // The process's Owner name follows the rename, which shows that the refactoring
                // rewrote the process as well.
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

                // The location command leaves the process editor for that process in the
                // workspace.
                Assert.Equal(process.Id, studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single().ProcessDefinition.Id);
            }
        }

        [Fact]
        public void RemovingABehaviorRemovesItsProcess()
        {
            using (var studio = new HeadlessStudio())
            {
                var (customer, process) = EntityWithBehavior(studio);
                // This region is filled because EntityWithBehavior selected the behavior list tab.
                var behaviors = customer.RegionManager.Regions[RegionNames.ModelEditorBehaviorListTabRegion].ActiveViews.OfType<IEntityBehaviorListEditorViewModel>().Single();
                // The behavior's row as the list builds it from the entity's behavior property.
                behaviors.DeleteCommand.Execute(new BehaviorViewItem(customer.EntityDefinition.ProcessProperties.Single(), Renravel.Dal.Interface.VersionControlStatus.Added));
                // A local project asks before the behavior is deleted, then opens the refactoring dialog.
                studio.Region(RegionNames.MessageRegion).ActiveViews.OfType<IConfirmationMessageBoxViewModel>().Single().ConfirmCommand.Execute();
                var dialog = customer.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<IApplyRefactoringViewModel>().Single();
                ((DataEditorViewModel)dialog).OkButtonCommand.Execute();

                // FindById returns null once the process has been removed.
                Assert.Null(ProcessDefinitionService.Current.FindById(process.Id));
            }
        }

        [Fact]
        public void ServiceReferenceUsagesIncludeAnOpenServiceProcessThatCallsIt()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single().LibraryDco;
                // The reference is placed in the global namespace and is never saved.
                var reference = new RestServiceReferenceDefinition("Billing", GuidIdentifier.NewGuid, library, NamespaceInfo.Global);
                var process = new RestServiceProcessDefinition("Invoice", GuidIdentifier.NewGuid, library) { ServiceReference = reference };

                // The process exists only in the candidate list passed in, so the search has to
                // cover models that are open and unsaved.
                var usages = UsageFinderService.Current.FindServiceReferenceUsages(new ServiceReferenceUsageSearchCriterion(reference), new List<IModelDefinition> { process }, ProjectDefinition.Current.Context, null);

                // The single service-process usage points at the same process instance that was
                // passed in.
                Assert.Same(process, Assert.Single(usages.Select(usage => usage.UsageLocation).OfType<ServiceProcessDefinitionUsageLocation>()).Location);
            }
        }

        [Fact]
        public void EntityUsagesIncludeAnOpenExternalProcessParameterOfTheEntity()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                var customer = studio.SaveEntity(library, "Customer").EntityDefinition;
                var lookup = new ExternalProcessDefinition("Lookup", GuidIdentifier.NewGuid, library.LibraryDco);
                // The parameter's type is the type definition found by the saved entity's Id,
                // which ties the parameter to Customer.
                lookup.InputParameters.Add(new ExternalProcessParameter(lookup, "Customer", "Customer", "Customer", TypeDefinitionService.Current.FindById(customer.Id)));

                var usages = UsageFinderService.Current.FindEntityUsages(new EntityUsageSearchCriterion(customer, ProjectDefinition.Current.Context), new List<IModelDefinition> { lookup }, ProjectDefinition.Current.Context, null);

                Assert.Single(usages.Select(usage => usage.UsageLocation).OfType<ExternalProcessParameterUsageLocation>());
            }
        }

        /// <summary>
        /// Entity Customer saved through its editor with behavior Validate added from its behavior list and saved from the
        /// process editor, which is then closed: the entity editor is the open view.
        /// </summary>
        private static (IEntityEditorViewModel, IProcessDefinition) EntityWithBehavior(HeadlessStudio studio)
        {
            // The opened project must have exactly one library.
            var library = studio.OpenProject().Libraries.Single();
            NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
            var customer = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEntityEditorViewModel>().Single();
            HeadlessStudio.AwaitEditorStatus();
            // The entity is saved before its behavior list is used.
            customer.SaveCommand.Execute();
            ((EntityEditorViewModel)customer).HandleEntityEditorTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.BehaviorList));
            // Add opens a process editor for the new behavior in the workspace.
            customer.RegionManager.Regions[RegionNames.ModelEditorBehaviorListTabRegion].ActiveViews.OfType<IEntityBehaviorListEditorViewModel>().Single().AddCommand.Execute();
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IProcessEditorViewModel>().Single();
            editor.ProcessName = "Validate";
            HeadlessStudio.AwaitEditorStatus();
            editor.SaveCommand.Execute();
            // Closing the process editor leaves the entity editor as the active view, which the
            // callers rely on.
            NavigationService.Current.Close(editor);
            // The process is returned as the service holds it after the save.
            return (customer, ProcessDefinitionService.Current.FindById(editor.ProcessDefinition.Id));
        }
    }
}
