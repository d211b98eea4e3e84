/*
 * Drives an impact-analysis dialog that lists refactoring requests, lets the user refresh them or
 * jump to a usage location, and applies them on OK. The requests come from the caller-supplied
 * RefreshTargetsAction, so that function must be set before InitializeModel runs. On OK the
 * warnings of every request are gathered and, if there are any, confirmed first. If any request's
 * task disallows dirty models, the user is then prompted to save. The commit runs each allowed
 * request inside one refactoring session wrapped in a change batch, and passes the batch id to
 * PostRefactoringAction.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Refactoring;
using Renravel.UI.Common.UserControls.Refactoring;

using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View.Refactoring
{
    /// <summary>
    /// The Title, commands, change tracking and CommitChanges come from DataEditorViewModel; this
    /// class supplies the request list and the commit logic.
    /// </summary>
    public class ApplyRefactoringViewModel : DataEditorViewModel, IApplyRefactoringViewModel
    {
        #region Declarations & Properties

        /// <summary>
        /// Used only to build the SaveModelPromptHelper when dirty models must be saved before
        /// committing.
        /// </summary>
        private readonly IRegionManager mPrimaryWorkspaceRegionManager;

        private DelegateCommand<IUsageLocation> mNavigateToLocationCommand;

        private DelegateCommand mRefreshRequestsCommand;

        /// <summary>
        /// Receives the current batch id after the refactoring session has closed but before the
        /// batch itself is closed.
        /// </summary>
        private System.Action<Identifier> mPostRefactoringAction;

        /// <summary>
        /// Builds a fresh request collection; each refresh replaces RefactoringRequests with its
        /// result instead of merging into it.
        /// </summary>
        private System.Func<ObservableCollection<IRefactoringRequest>> mRefreshTargetsAction;

        private IModelDefinition mRefactoringSource;

        private ObservableCollection<IRefactoringRequest> mRefactoringRequests;

        public DelegateCommand<IUsageLocation> NavigateToLocationCommand
        {
            get => this.mNavigateToLocationCommand;

            set
            {
                // Here the changing notification is raised before the equality check, so assigning
                // the same value still raises PropertyChanging with no matching PropertyChanged.
                this.OnPropertyChanging(nameof(NavigateToLocationCommand));

                if (object.Equals(this.NavigateToLocationCommand, value))
                {
                    return;
                }

                this.mNavigateToLocationCommand = value;
                this.OnPropertyChanged(nameof(NavigateToLocationCommand));
            }
        }

        public DelegateCommand RefreshRequestsCommand
        {
            get => this.mRefreshRequestsCommand;

            // Private because only ConfigureCommands assigns it; here the equality check comes
            // before the changing notification.
            private set
            {
                if (object.Equals(this.RefreshRequestsCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(RefreshRequestsCommand));

                this.mRefreshRequestsCommand = value;
                this.OnPropertyChanged(nameof(RefreshRequestsCommand));
            }
        }

        public System.Action<Identifier> PostRefactoringAction
        {
            get => this.mPostRefactoringAction;

            set
            {
                this.OnPropertyChanging(nameof(PostRefactoringAction));

                if (object.Equals(this.PostRefactoringAction, value))
                {
                    return;
                }

                this.mPostRefactoringAction = value;
                this.OnPropertyChanged(nameof(PostRefactoringAction));
            }
        }

        public System.Func<ObservableCollection<IRefactoringRequest>> RefreshTargetsAction
        {
            get => this.mRefreshTargetsAction;

            set
            {
                this.OnPropertyChanging(nameof(RefreshTargetsAction));

                if (object.Equals(this.RefreshTargetsAction, value))
                {
                    return;
                }

                this.mRefreshTargetsAction = value;
                this.OnPropertyChanged(nameof(RefreshTargetsAction));
            }
        }

        public IModelDefinition RefactoringSource
        {
            get => this.mRefactoringSource;

            set
            {
                if (object.Equals(this.RefactoringSource, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(RefactoringSource));

                this.mRefactoringSource = value;
                this.OnPropertyChanged(nameof(RefactoringSource));
            }
        }

        public ObservableCollection<IRefactoringRequest> RefactoringRequests
        {
            get => this.mRefactoringRequests;

            set
            {
                this.OnPropertyChanging(nameof(RefactoringRequests));

                if (object.Equals(this.RefactoringRequests, value))
                {
                    return;
                }

                this.mRefactoringRequests = value;
                this.OnPropertyChanged(nameof(RefactoringRequests));
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyRefactoringViewModel"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="primaryWorkspaceRegionManager">The primary workspace region manager.</param>
        public ApplyRefactoringViewModel(IApplyRefactoringView view, IRegionManager primaryWorkspaceRegionManager)
            : base(view)
        {
            this.mPrimaryWorkspaceRegionManager = primaryWorkspaceRegionManager;
        }

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <remarks>
        /// This method is called when navigation is triggered before views are resolved.
        /// Used to allow view models to participate as an <see cref="T:Prism.Regions.INavigationAware" /> class before
        /// regions are resolved for the view when using constructor injection.
        /// </remarks>
        /// <param name="navigationContext">The <see cref="T:Prism.Regions.NavigationContext" /> object that contains the navigation service that triggered the request and the navigation
        /// URI.</param>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            Guard.Null(this.RefreshTargetsAction, "Refresh targets action is required");

            this.Title = "Impact Analysis";

            // Requests are built only on first initialization, so navigating to this view again
            // keeps the list the user already refreshed.
            if (this.RefactoringRequests == null)
            {
                // Assigning an empty collection first keeps the list non-null when RefreshRequests
                // finds no action to call.
                this.RefactoringRequests = new ObservableCollection<IRefactoringRequest>();

                RefreshRequests();

                // A lone request with a lone Simple-usage target needs no review, so OK runs at
                // once. For example, one request with two targets, or with one non-Simple target,
                // still shows the dialog.
                if (this.RefactoringRequests.Count == 1 
                    && this.RefactoringRequests[0].Targets.Count == 1
                    && this.RefactoringRequests[0].Targets[0].Usage.UsageType == UsageType.Simple)
                {
                    this.ExecuteOkCommand();
                }
            }
        }

        /// <summary>
        /// Executes the OK command.
        /// </summary>
        protected override void ExecuteOkCommand()
        {
            // Warnings from all requests are concatenated in request order; an empty list skips
            // the confirmation dialog entirely.
            var warnings = this.RetrieveWarnings();

            if (warnings.IsNotEmpty())
            {
                // PerformOkAction is the dialog's callback, so the commit continues only after the
                // user answers.
                ConfirmationDialogService.Current.Show(ConfirmationType.OkCancel, "Are you sure you want to perform the refactoring?", warnings, PerformOkAction, false);
            }
            else
            {
                this.CheckForDirtyModelsAndCommitChanges();
            }
        }

        /// <summary>
        /// Configures the commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            this.NavigateToLocationCommand = new DelegateCommand<IUsageLocation>(ExecuteNavigateToLocation);
            this.RefreshRequestsCommand = new DelegateCommand(RefreshRequests);
        }

        /// <summary>
        /// Performs the data operations to commit the changes to the underlying model.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            using (WaitCursor.StartWait())
            {
                // The batch is opened before the session so that CloseSession can be tagged with
                // the batch id. Any failure below discards the batch and rethrows; only success
                // reaches Close.
                BatchChangeManagementService.Current.OpenRefactoringBatch(this.RefactoringSource, ProjectDefinition.Current.Id);

                try
                {
                    // Open model resources are passed to the session only when some target names a
                    // TargetModelDefinitionResource; otherwise only the open models are passed.
                    var requiresMultiModelSession = this.RequiresMultiModelSession();

                    var session = requiresMultiModelSession
                        ? new ModelDefinitionRefactoringSession(RegionService.Current.RetrieveOpenModels().ToValueList(),
                            RegionService.Current.RetrieveOpenModelResources().ToValueList(), this.OperatingContext)
                        : new ModelDefinitionRefactoringSession(RegionService.Current.RetrieveOpenModels().ToValueList(), this.OperatingContext);

                    try
                    {
                        foreach (var usage in this.RefactoringRequests)
                        {
                            // Requests with IsRefactoringAllowed false are skipped without notice
                            // and still count toward the batch.
                            if (usage.IsRefactoringAllowed)
                            {
                                usage.PerformRefactoring(session);
                            }
                        }

                        session.CloseSession(BatchChangeManagementService.Current.CurrentBatch.Id);
                    }
                    catch
                    {
                        // The session is cancelled only while RefactoringSession reports itself
                        // active. The rethrow lets the outer catch discard the batch as well.
                        if (RefactoringSession.IsActive)
                        {
                            session.CancelSession();
                        }
                        throw;
                    }

                    // This call is inside the outer try, so an exception thrown by the post action
                    // also discards the batch.
                    if (this.PostRefactoringAction != null)
                    {
                        this.PostRefactoringAction(BatchChangeManagementService.Current.CurrentBatch.Id);
                    }
                }
                catch
                {
                    BatchChangeManagementService.Current.Discard();
                    throw;
                }

                BatchChangeManagementService.Current.Close();
            }
        }

        /// <summary>
        /// Determines whether a multi-model session is required.
        /// </summary>
        /// <returns></returns>
        private bool RequiresMultiModelSession()
        {
            // Stops at the first request that has any target with a model resource; an empty
            // request list yields false.
            foreach (var usageValue in this.RefactoringRequests)
            {
                if (usageValue.Targets.Any(target => target.TargetModelDefinitionResource != null))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks for dirty models and commit changes.
        /// </summary>
        private void CheckForDirtyModelsAndCommitChanges()
        {
            var saveModelPromptHelper = new SaveModelPromptHelper(this.mPrimaryWorkspaceRegionManager);

            // A single request whose task disallows dirty models forces the save prompt, which is
            // given CommitChanges to run afterwards. An empty request list commits directly.
            if (this.RefactoringRequests.Any(request => request.Task.AllowDirtyModels == false))
            {
                saveModelPromptHelper.TryPerformAction("All changes must be saved before applying fixes.  Save the following items to continue.", this.CommitChanges);
            }
            else
            {
                this.CommitChanges();
            }
        }

        /// <summary>
        /// Retrieves the warnings.
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<string> RetrieveWarnings()
        {
            var warnings = new System.Collections.Generic.List<string>();

            foreach (var request in this.RefactoringRequests)
            {
                warnings.AddRange(request.RetrieveWarnings());
            }

            return warnings;
        }

        /// <summary>
        /// Performs the ok action.
        /// </summary>
        private void PerformOkAction(ConfirmationResult result)
        {
            // Cancel closes the dialog through the cancel command, and Confirm continues exactly
            // as an OK with no warnings. Any other result type does nothing.
            switch (result.ConfirmationResultType)
            {
                case ConfirmationResultType.Cancel:
                    this.CancelButtonCommand.Execute();
                    break;

                case ConfirmationResultType.Confirm:
                    this.CheckForDirtyModelsAndCommitChanges();
                    break;
            }
        }

        /// <summary>
        /// Refreshes the refactoring requests using the refresh targets action.
        /// </summary>
        private void RefreshRequests()
        {
            using (WaitCursor.StartWait())
            {
                // With no action set, the current requests stay as they are. Otherwise the
                // returned collection replaces the whole list through the property setter, which
                // raises change notifications for the bound view.
                if (this.RefreshTargetsAction != null)
                {
                    this.RefactoringRequests = this.RefreshTargetsAction();
                }
            }
        }

        /// <summary>
        /// Executes the navigate to rename location.
        /// </summary>
        /// <param name="usageLocation">The refactoring target usage location.</param>
        private void ExecuteNavigateToLocation(IUsageLocation usageLocation)
        {
            // Navigation is done by a visitor: the location calls back into UsageLocationNavigator
            // with its own concrete type.
            usageLocation.Accept(new global::UsageNavigation.UsageLocationNavigator());
        }
    }
}
