/*
 * Lists the external process definitions that belong to the external reference being edited, and
 * offers commands to add one, delete one, edit one or open its call graph. ConfigureCommands
 * creates the commands, and SynchronizeData must run after it because it refreshes the add
 * command's state. SynchronizeData rebinds the list from ExternalProcessDefinitionService, but
 * only when that service's update timestamp has advanced past the one stored here. Deletion may
 * first ask for confirmation, then opens an apply-refactoring view in a modal region, and that
 * view's post action rebinds the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Configuration;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.Refactoring;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.ExternalProcessExplorer;
using Renravel.UI.View.Refactoring;
using Prism.Commands;

namespace Renravel.UI.View.ExternalReferenceEditor.ExternalBehaviorListEditor;

/// <inheritdoc cref="IExternalReferenceBehaviorListEditorViewModel"/>
public class ExternalReferenceBehaviorListEditorViewModel : ModelEditorComponentViewModel<IExternalReferenceDefinition>, IExternalReferenceBehaviorListEditorViewModel
{
    /// <summary>
    /// Service timestamp seen at the last rebind; it starts at 0, so the first sync rebinds
    /// whenever the service timestamp is positive. Example: stored 0 and service 5 gives a rebind
    /// and stores 5, then a later sync that still sees 5 is skipped.
    /// </summary>
    private long lastUpdateTimestamp;

    private DelegateCommand addBehaviorCommand;
    private DelegateCommand<IExternalProcessDefinition> deleteCommand;
    private DelegateCommand<IExternalProcessDefinition> editExternalBehaviorCommand;
    private DelegateCommand<IExternalProcessDefinition> processCallGraphCommand;
    private ObservableCollection<IExternalProcessDefinition> externalBehaviors;

    /// <summary>
    /// Once created, BindExternalBehaviors clears and refills this same collection rather than
    /// assigning a new one, so a bound view keeps its reference.
    /// </summary>
    public ObservableCollection<IExternalProcessDefinition> ExternalBehaviors
    {
        get { return externalBehaviors; }
        set
        {
            OnPropertyChanging(nameof(ExternalBehaviors));
            if (Equals(ExternalBehaviors, value))
                return;

            externalBehaviors = value;
            OnPropertyChanged(nameof(ExternalBehaviors));
        }
    }

    #region Commands

    public DelegateCommand AddBehaviorCommand
    {
        get { return addBehaviorCommand; }
        set
        {
            if (Equals(addBehaviorCommand, value))
                return;

            OnPropertyChanging(nameof(AddBehaviorCommand));
            addBehaviorCommand = value;
            OnPropertyChanged(nameof(AddBehaviorCommand));
        }
    }

    public DelegateCommand<IExternalProcessDefinition> DeleteCommand
    {
        get { return deleteCommand; }
        set
        {
            OnPropertyChanging(nameof(DeleteCommand));
            if (Equals(DeleteCommand, value))
                return;

            deleteCommand = value;
            OnPropertyChanged(nameof(DeleteCommand));
        }
    }

    public DelegateCommand<IExternalProcessDefinition> EditExternalBehaviorCommand
    {
        get { return editExternalBehaviorCommand; }
        set
        {
            OnPropertyChanging(nameof(EditExternalBehaviorCommand));
            if (Equals(EditExternalBehaviorCommand, value))
                return;

            editExternalBehaviorCommand = value;
            OnPropertyChanged(nameof(EditExternalBehaviorCommand));
        }
    }

    public DelegateCommand<IExternalProcessDefinition> ProcessCallGraphCommand
    {
        get { return processCallGraphCommand; }
        set
        {
            OnPropertyChanging(nameof(ProcessCallGraphCommand));
            if (Equals(ProcessCallGraphCommand, value))
                return;

            processCallGraphCommand = value;
            OnPropertyChanged(nameof(ProcessCallGraphCommand));
        }
    }

    #endregion

    #region constructors

    /// <summary>
    /// Creates a new instance of <see cref="ExternalReferenceBehaviorListEditorViewModel"/>
    /// </summary>
    /// <param name="view"></param>
    public ExternalReferenceBehaviorListEditorViewModel(IExternalReferenceBehaviorListEditorView view) : base(view)
    {
    }

    #endregion constructors

    protected override void ConfigureCommands()
    {
        base.ConfigureCommands();

        // Only add and delete have a CanExecute; edit and call-graph are always enabled.
        AddBehaviorCommand = new(Execute_AddBehavior, CanExecute_AddBehavior);
        DeleteCommand = new(Execute_Delete, CanExecute_Delete);
        EditExternalBehaviorCommand = new(Execute_EditExternalBehavior);
        ProcessCallGraphCommand = new(Execute_ProcessCallGraph);
    }

    /// <summary>
    /// The add target needs ModelDefinition's library id and id, and the source editor must be
    /// unlocked and saved at least once.
    /// </summary>
    private bool CanExecute_AddBehavior() => SourceEditor != null && 
        ModelDefinition != null && 
        !SourceEditor.IsLocked && 
        !SourceEditor.HasNeverBeenSaved;

    /// <summary>
    /// Opens the process editor in the primary workspace, passing the owning library id and this
    /// reference's id.
    /// </summary>
    private void Execute_AddBehavior() => NavigationService.Current.NavigateTo<ExternalProcessEditor.ExternalProcessEditorNavigationParameters,
            ExternalProcessEditor.IExternalProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
            new ExternalProcessEditor.ExternalProcessEditorNavigationParameters(ModelDefinition.LibraryDefinition.Id, ModelDefinition.Id));

    private bool CanExecute_Delete(IExternalProcessDefinition o) => !SourceEditor.IsLocked;

    private void Execute_Delete(IExternalProcessDefinition o) => DeleteBehavior(o);

    protected override void SynchronizeData()
    {
        IsInitializing = true;

        BindExternalBehaviors();
        // Add availability depends on SourceEditor state that may have changed since the last
        // sync, so it is re-queried each time.
        AddBehaviorCommand.RaiseCanExecuteChanged();

        IsInitializing = false;
    }

    /// <summary>
    /// Rebinds the list when the service definitions have changed since the last binding.
    /// </summary>
    private void BindExternalBehaviors()
    {
        // Strictly greater, so an equal timestamp leaves the current list untouched.
        if (lastUpdateTimestamp < ExternalProcessDefinitionService.Current.LastUpdateTimestamp)
        {
            if (ExternalBehaviors != null)
                ExternalBehaviors.Clear();
            else
                ExternalBehaviors = new();

            // Keeps only definitions whose ExternalReference equals the edited model, sorted by
            // Name.
            var behaviors = ExternalProcessDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                .Where(o => Equals(o.ExternalReference, ModelDefinition))
                .OrderBy(externalProcessDefinition => externalProcessDefinition.Name);

            if (behaviors.Any())
                ExternalBehaviors.AddRange(behaviors);

            // Records the service timestamp read after retrieval, so the next sync rebinds only
            // after further changes.
            lastUpdateTimestamp = ExternalProcessDefinitionService.Current.LastUpdateTimestamp;
        }
    }

    /// <summary>
    /// Deletes the specified external behavior.
    /// </summary>
    /// <param name="independentExternalServiceDefinition"></param>
    private void DeleteBehavior(IExternalProcessDefinition independentExternalServiceDefinition)
    {
        // True when the behavior is checked out to the current user, meaning it has pending
        // changes.
        var isLocked = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, independentExternalServiceDefinition).VersionControlStatus
                .HasFlag(Dal.Interface.VersionControlStatus.CheckedOutToCurrentUser);

        // Confirmation is asked only for local file-system projects or checked-out behaviors; in
        // any other case the refactoring starts at once.
        if (ProjectDefinition.Current.LocationDco.LocationType == LocationType.LocalFileSystem || isLocked)
        {
            // When both conditions hold, the pending-changes message is shown because isLocked is
            // tested first.
            ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, $"Are you sure you want to delete this external behavior?", isLocked
                ? "This behavior has pending changes which will be lost."
                : "Deleting a behavior in a local project cannot be undone.",
                confirmationResult => {
                    // Any result other than Confirm leaves the behavior in place; the refactoring
                    // start is routed through the dispatcher.
                    if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                        Dispatcher.ExecAction(() => InitiateDeletionRefactoring(independentExternalServiceDefinition));
                });
        }
        else
            this.InitiateDeletionRefactoring(independentExternalServiceDefinition);
    }

    private void InitiateDeletionRefactoring(IExternalProcessDefinition modelDefinitionDco)
    {
        NavigationService
            .Current
            .NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
                (viewModel) =>
                {
                    // One task per navigation; RefreshTargetsAction builds a new single-request
                    // list from it each time it is called.
                    var refactoringTask = new RemoveExternalProcessRefactoringTask(modelDefinitionDco);
                    viewModel.RefreshTargetsAction =
                        () => new()
                        {
                            new RefactoringRequest(refactoringTask, OperatingContext)
                        };
                    // Rebinding here changes the list only if the service timestamp has advanced
                    // past the stored one.
                    viewModel.PostRefactoringAction = identifier =>
                    {
                        BindExternalBehaviors();
                    };
                    viewModel.RefactoringSource = modelDefinitionDco;
                });
    }

    /// <summary>
    /// Editing goes through the model navigation service, which chooses where the definition opens.
    /// </summary>
    private void Execute_EditExternalBehavior(IExternalProcessDefinition o) => ModelNavigationService
        .Current
        .Navigate(o, OperatingContext);

    /// <summary>
    /// Opens the process explorer for this definition; its parameters substitute a new GUID
    /// identifier if the Id is null.
    /// </summary>
    private void Execute_ProcessCallGraph(IExternalProcessDefinition o) => NavigationService
        .Current
        .NavigateTo<ExternalProcessExplorerNavigationParameters,
            ExternalProcessExplorer.IExternalProcessExplorerViewModel>(RegionNames.PrimaryWorkSpace, 
            new ExternalProcessExplorerNavigationParameters(o.Id));
}
