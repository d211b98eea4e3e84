/*
 * Supplies the REST-specific hooks that a generic process-list editor base class calls: a change
 * timestamp, the list of processes for the edited service reference, and add, edit and delete
 * actions. Add and edit open the REST process editor in the primary workspace, passing the library
 * and reference ids, plus the process id for edit. Delete opens a modal refactoring window that
 * removes the process and then reloads the list through UpdateBehaviors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renravel.UI.View.ServiceReferenceEditor
{
using Common;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Infrastructure;
using Infrastructure.Navigation;
using Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Refactoring;
using MiriRa.WebService;
using Refactoring;
using ServiceProcess;

public class RestServiceProcessListEditorViewModel : ServiceReferenceProcessListEditorViewModel<IRestServiceReferenceDefinition, IRestServiceProcessDefinition>, IRestServiceProcessListEditorViewModel
{

    public RestServiceProcessListEditorViewModel(IServiceReferenceProcessListEditorView view) : base(view)
    {
    }


    /// <summary>
    /// Returns the timestamp of the shared REST process definition service as a whole, not one
    /// scoped to this reference.
    /// </summary>
    protected override long DetermineLastProcessUpdateTimestamp()
    {
        return RestServiceProcessDefinitionService.Current.LastUpdateTimestamp;
    }


    protected override IList<IRestServiceProcessDefinition> RetrieveServiceProcesses()
    {
        // Static Equals keeps only definitions whose ServiceReference matches the edited model,
        // and a null reference simply fails to match instead of throwing; the result is sorted by
        // name.
        return
            RestServiceProcessDefinitionService.Current.RetrieveDefinitions(this.OperatingContext)
                                               .Where(processDefinition => Equals(processDefinition.ServiceReference, this.ModelDefinition))
                                               .OrderBy(processDefinition => processDefinition.Name).ToList();
    }


    protected override void ExecuteAddBehaviorCommand()
    {
        try
        {
            // The cursor starts on the calling thread, navigation is sent back to the UI thread
            // through the Dispatcher, and the cursor is ended on both the completion and the error
            // callbacks.
            WaitCursor.StartWait();
            BackgroundTaskUtil.ExecuteAsync(() =>
            {
                this.Dispatcher.ExecAction(() => NavigationService
                                                     .Current
                                                     .NavigateTo<RestServiceProcessEditorNavigationParameters, IRestServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace, new RestServiceProcessEditorNavigationParameters(this.ModelDefinition.LibraryDefinition.Id, this.ModelDefinition.Id))); ;
            }, () => this.Dispatcher.ExecAction(WaitCursor.EndWait),
                ex => WaitCursor.EndWait());
        }
        catch (Exception)
        {
            // Ends the cursor if starting the wait or the background call throws at once, then
            // rethrows with the original stack.
            WaitCursor.EndWait();
            throw;
        }
    }


    protected override void PerformDeleteServiceBehavior(IRestServiceProcessDefinition serviceProcessDefinition)
    {
        NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
        {
            // The task is built once and reused each time the window refreshes its targets.
            RemoveServiceProcessRefactoringTask refactoringTask = new RemoveServiceProcessRefactoringTask(serviceProcessDefinition);

            viewModel.RefreshTargetsAction = () => new System.Collections.ObjectModel.ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
            {
                new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(refactoringTask, this.OperatingContext)
            };

            // Reloads the list after the refactoring so the removed process no longer shows; the
            // identifier is ignored.
            viewModel.PostRefactoringAction = identifier => this.UpdateBehaviors();

            viewModel.RefactoringSource = serviceProcessDefinition;
        });
    }


    protected override void ExecuteEditBehaviorCommand(IServiceProcessDefinition serviceProcessDefinition)
    {
        // A non-REST definition makes this cast throw InvalidCastException.
        IRestServiceProcessDefinition restServiceProcess = (IRestServiceProcessDefinition)serviceProcessDefinition;

        // Unlike the add command, this passes the process id as a third value and navigates at
        // once, with no wait cursor.
        NavigationService
           .Current
           .NavigateTo<RestServiceProcessEditorNavigationParameters, IRestServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                                                                                                         new RestServiceProcessEditorNavigationParameters(restServiceProcess.LibraryDefinition.Id, restServiceProcess.ServiceReference.Id, restServiceProcess.Id));
    }

}
}
