/*
 * Maintains the list of behaviors shown for a model definition, built from its process properties
 * and filtered to either ordinary behaviors or signature-provider templates depending on
 * DisplayTemplateProcesses. Prism DelegateCommands for add, add test, edit, delete, navigate and
 * call graph each route through NavigationService to a process editor, a template editor, the
 * process explorer or a refactoring modal. SynchronizeData rebuilds the list with provisional
 * version control statuses, then starts one background refresh, guarded by isBusy, that writes the
 * real statuses into the items. Process editors opened for new or derived behaviors are tracked by
 * weak reference so that a later edit can target an editor that is already open. Initialize and
 * SynchronizeData call RaiseCanExecuteChanged on AddCommand and AddTestCommand, so
 * ConfigureCommands must have created those commands before either of them runs.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.Refactoring;
using MiriRa.Refactoring;
using Renravel.UI.View.ProcessEditor;
using Renravel.UI.View.ProcessExplorer;
using Renravel.UI.View.Refactoring;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using MiriRa.Project;
using System.Runtime.CompilerServices;
using Renravel.Common.Collection;
using Renravel.Infrastructure.Composition;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using MiriRa.Common;
using MiriRa.Data;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Abstract base for behavior list editors over a model definition that provides properties;
    /// subclasses supply the concrete view passed to the constructor.
    /// </summary>
    public abstract class BehaviorListEditorViewModel<TModelDefinition> : ModelEditorComponentViewModel<TModelDefinition>, IBehaviorListEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IPropertiesProviderModelDefinition
    {
      
        /// <summary>
        /// Weak references to process editor view models opened by the add, add test and edit
        /// paths, so a closed editor is not kept alive by this list. EditCommand_Executed searches
        /// it for an open editor derived from the chosen behavior, and Initialize replaces it with
        /// an empty list, forgetting editors tracked before.
        /// </summary>
        private List<NullableWeakReference<IProcessEditorViewModel>> openProcessWeakReferences;

        /// <summary>
        /// True while a background version control refresh is running, so
        /// BackgroundUpdateVersionControlStatus starts no second refresh;
        /// RefreshVersionControlStatuses clears it in its finally block.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Chooses between template mode and behavior mode; it changes the filter in
        /// SynchronizeData, the Title and add button text, and which editor AddCommand opens.
        /// </summary>
        private bool displayTemplateProcesses;
        private ObservableCollection<IEntityDataItem> behaviors;
        /// <summary>
        /// Run once by InitializeModel after Initialize, then cleared.
        /// </summary>
        private Action additionalInitializationAction;
        private DelegateCommand<IEntityDataItem> editCommand;
        private DelegateCommand addCommand;
        private DelegateCommand addTestCommand;
        private DelegateCommand<IEntityDataItem> deleteCommand;
        private DelegateCommand<IEntityDataItem> navigateToBehaviorCommand;
        private DelegateCommand<IEntityDataItem> processCallGraphCommand;

        /// <summary>
        /// Gets or sets a flag indicating whether this instance displays template processes.
        /// Templates are rendered slightly differently.
        /// </summary>
        public bool DisplayTemplateProcesses
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return displayTemplateProcesses; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the current value returns here, so no change notifications are raised.
                if (displayTemplateProcesses == value)
                {
                    return;
                }

                if (displayTemplateProcesses == value)
                {
                    return;
                }

                // EnableTestBehaviors is computed from this flag, so its change notifications are
                // raised together with this property's own.
                this.OnPropertyChanging(() => this.EnableTestBehaviors);
                this.OnPropertyChanging(() => this.DisplayTemplateProcesses);
                displayTemplateProcesses = value;
                this.OnPropertyChanged(() => this.EnableTestBehaviors);
                this.OnPropertyChanged(() => this.DisplayTemplateProcesses);
            }
        }

        /// <summary>
        /// Gets or sets the list of behaviors.
        /// </summary>
        /// <value>
        /// The list of behaviors.
        /// </value>
        public ObservableCollection<IEntityDataItem> Behaviors
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return behaviors; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.OnPropertyChanging(() => this.Behaviors);

                // An ObservableCollection is compared by reference here, so assigning the same
                // instance returns without storing it or raising PropertyChanged.
                if (Equals(this.Behaviors, value))
                {
                    return;
                }

                behaviors = value;
                this.OnPropertyChanged(() => this.Behaviors);
            }
        }

        /// <summary>
        /// Gets or sets an action to execute after editor initialization.
        /// </summary>
        /// <value>
        /// The editor initialization action.
        /// </value>
        public Action AdditionalInitializationAction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return additionalInitializationAction; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the current delegate returns here, so no change notifications are
                // raised.
                if (additionalInitializationAction == value)
                {
                    return;
                }

                if (Equals(additionalInitializationAction, value))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.AdditionalInitializationAction);
                additionalInitializationAction = value;
                this.OnPropertyChanged(() => this.AdditionalInitializationAction);
            }
        }

        /// <summary>
        /// Gets or sets the edit command.
        /// </summary>
        /// <value>
        /// The edit command.
        /// </value>
        public DelegateCommand<IEntityDataItem> EditCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return editCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The new command is stored and announced only when it differs from the current
                // one.
                this.OnPropertyChanging(() => this.EditCommand);

                if (Equals(editCommand, value))
                {
                    return;
                }

                editCommand = value;
                this.OnPropertyChanged(() => this.EditCommand);
            }
        }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public DelegateCommand AddCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return addCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the current command returns here, so no change notifications are
                // raised.
                if (addCommand == value)
                {
                    return;
                }

                if (Equals(addCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.AddCommand);
                addCommand = value;
                this.OnPropertyChanged(() => this.AddCommand);
            }
        }

        /// <summary>
        /// Gets or sets a command to add a test behavior.
        /// </summary>
        public DelegateCommand AddTestCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return addTestCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (addTestCommand == value)
                {
                    return;
                }

                if (Equals(addTestCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.AddTestCommand);
                addTestCommand = value;
                this.OnPropertyChanged(() => this.AddTestCommand);
            }
        }

        /// <summary>
        /// Gets or sets the delete command.
        /// </summary>
        /// <value>
        /// The delete command.
        /// </value>
        public DelegateCommand<IEntityDataItem> DeleteCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return deleteCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.OnPropertyChanging(() => this.DeleteCommand);

                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                this.OnPropertyChanged(() => this.DeleteCommand);
            }
        }

        /// <summary>
        /// Gets or sets the navigate to behavior command.
        /// </summary>
        /// <value>
        /// The navigate to behavior command.
        /// </value>
        public DelegateCommand<IEntityDataItem> NavigateToBehaviorCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return navigateToBehaviorCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.OnPropertyChanging(() => this.NavigateToBehaviorCommand);

                if (Equals(navigateToBehaviorCommand, value))
                {
                    return;
                }

                navigateToBehaviorCommand = value;
                this.OnPropertyChanged(() => this.NavigateToBehaviorCommand);
            }
        }

        /// <summary>
        /// Gets or sets a command to display a call graph of the process.
        /// </summary>
        public DelegateCommand<IEntityDataItem> ProcessCallGraphCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processCallGraphCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.OnPropertyChanging(() => this.ProcessCallGraphCommand);

                if (Equals(processCallGraphCommand, value))
                {
                    return;
                }

                processCallGraphCommand = value;
                this.OnPropertyChanged(() => this.ProcessCallGraphCommand);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command to add test behaviors is enabled.
        /// </summary>
        public bool EnableTestBehaviors
        {
            // Test behaviors can be added only in behavior mode on a test model: IsTestModel true
            // with DisplayTemplateProcesses false gives true, while template mode always gives
            // false.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelDefinition.IsTestModel && !DisplayTemplateProcesses; }
        }

        /// <summary>
        /// Backing field for the add button caption, which Initialize sets to match the current
        /// mode.
        /// </summary>
        private string addButtonText;
        public string AddButtonText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return addButtonText; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Compared ordinally, so only an exact match of the text skips the change
                // notifications.
                if (string.Equals(addButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (string.Equals(addButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.AddButtonText);
                addButtonText = value;
                this.OnPropertyChanged(() => this.AddButtonText);
            }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="view">The view.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BehaviorListEditorViewModel(IBehaviorListEditorView view) : base(view)
        {
        }

        #region Public Methods

        /// <summary>
        /// Launches a behavior editor on with the specified process identifier.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExternalEditBehaviorRequest(Identifier processId)
        {
            //Find the matching behavior
            var behavior = Behaviors.OfType<BehaviorViewItem>().FirstOrDefault(item => Equals(item.ProcessProperty.Id, processId));
            // Only BehaviorViewItem entries are searched, matched on ProcessProperty.Id; when
            // nothing matches the request is ignored.
            if (behavior == null) return;

            // Uses the same path as the edit command, so a behavior that is not a local
            // implementation opens a new derived process editor.
            EditCommand_Executed(behavior);
        }

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InitializeModel(NavigationContext navigationContext)
        {
            // Initialize runs first so the action sees the title, commands and a fresh editor
            // list.
            Initialize();

            if (this.AdditionalInitializationAction != null)
            {
                this.AdditionalInitializationAction();
                // Cleared after it runs, so one assignment runs only once even if the model is
                // initialized again.
                this.AdditionalInitializationAction = null;
            }
        }
        #endregion

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Initialize()
        {
            // Base initialization runs before this class sets the mode-dependent title.
            base.Initialize();
            Title = DisplayTemplateProcesses ? "Templates" : "Behaviors";
            openProcessWeakReferences = new List<NullableWeakReference<IProcessEditorViewModel>>();

            // Command enablement depends on SourceEditor and ModelDefinition state, which is
            // refreshed here after base initialization.
            this.AddCommand.RaiseCanExecuteChanged();
            this.AddTestCommand.RaiseCanExecuteChanged();
            AddButtonText = DisplayTemplateProcesses ? "Add Template" : "Add Behavior";
        }

        /// <summary>
        /// Configures the commands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands()
        {
            // Base commands are configured first. AddTestCommand shares AddCommand_CanExecute, so
            // both buttons enable and disable together.
            base.ConfigureCommands();
            this.AddCommand = new DelegateCommand(AddCommand_Executed, AddCommand_CanExecute);
            this.AddTestCommand = new DelegateCommand(AddTestCommand_Executed, AddCommand_CanExecute);
            this.EditCommand = new DelegateCommand<IEntityDataItem>(EditCommand_Executed, EditCommand_CanExecute);
            this.DeleteCommand = new DelegateCommand<IEntityDataItem>(DeleteCommand_Executed, DeleteCommand_CanExecute);
            // Navigate and call graph commands have no CanExecute predicate and so stay enabled.
            this.NavigateToBehaviorCommand = new DelegateCommand<IEntityDataItem>(NavigateToBehaviorCommand_Executed);
            this.ProcessCallGraphCommand = new DelegateCommand<IEntityDataItem>(ProcessCallGraphCommand_Executed);
        }

        /// <summary>
        /// Synchronizes the model data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SynchronizeData()
        {
            // IsInitializing stays true while the list is rebuilt and is set back to false at the
            // end.
            IsInitializing = true;

            // An existing collection is cleared and refilled rather than replaced, so bindings
            // keep the same instance.
            if (Behaviors != null)
            {
                Behaviors.Clear();
            }
            else
            {
                Behaviors = new ObservableCollection<IEntityDataItem>();
            }
            
            // The property list is copied once before filtering and sorting.
            IEnumerable<ProcessEntityDefinitionProperty> properties = ModelDefinition.ProcessProperties.ToList();
            if (!DisplayTemplateProcesses)
            {
                // Behavior mode excludes signature providers; items sort inherited or merged
                // first, because true sorts before false in descending order, then by name, so an
                // inherited "Zeta" precedes a local "Alpha".
                properties = from property in properties
                    where !property.IsSignatureProvider
                    orderby (property.IsInherited || property.IsMerged) descending, property.Name
                    select property;
            }
            else
            {
                // Template mode keeps only signature providers, sorted the same way.
                properties = from property in properties
                    where property.IsSignatureProvider
                    orderby (property.IsInherited || property.IsMerged) descending, property.Name
                    select property;
            }

            // Provisional status for every item: Added in a local file system project, otherwise
            // None, until the background refresh replaces it.
            var projectVersionControlStatus =
                ProjectDefinition.Current.LocationDco.LocationType == LocationType.LocalFileSystem ? VersionControlStatus.Added : VersionControlStatus.None;

            properties.ToList().ForEach(property => Behaviors.Add(new BehaviorViewItem(property, projectVersionControlStatus)));

            // Fetches real statuses off the UI path; the items above already show the provisional
            // value.
            BackgroundUpdateVersionControlStatus();

            this.AddCommand.RaiseCanExecuteChanged();
            this.AddTestCommand.RaiseCanExecuteChanged();
            IsInitializing = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteCommand_Executed()
        {
            var behavior = this.SourceEditor.SelectedProperty as BehaviorViewItem;
            if (behavior == null) return;

            var property = behavior.ProcessProperty;
            var checkInInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, property.ProcessDefinition);
            // A pending checkout means local edits would be lost on deletion.
            bool hasLocalCheckout = checkInInfo.VersionControlStatus.HasFlag(VersionControlStatus.Pending);
            bool isLocalProject = ProjectDefinition.Current.LocationDco.LocationType == LocationType.LocalFileSystem;

            // A local project or pending changes requires confirmation first; the second message
            // explains which case applies, with pending changes taking precedence. Otherwise
            // removal starts directly.
            if (isLocalProject || hasLocalCheckout)
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.YesNo,
                    "Are you sure you want to delete this behavior?",
                    hasLocalCheckout ? "This behavior has pending changes which will be lost." : "Deleting a behavior in a local project cannot be undone.",
                    DeleteConfirmation_Handler);
            }
            else
            {
                RemoveBehavior(property);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BackgroundUpdateVersionControlStatus()
        {
            // A refresh already in progress makes this call return without queuing another.
            if (isBusy) return;

            isBusy = true;
            // isBusy is cleared by RefreshVersionControlStatuses when it finishes or throws.
            BackgroundTaskUtil.ExecuteAsync(RefreshVersionControlStatuses);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private BehaviorViewItem FindViewItem(Identifier processId)
        {
            // Every entry is cast to BehaviorViewItem, as SynchronizeData adds, and matched on
            // ProcessDefinition.Id; null is returned when no item matches.
            return (BehaviorViewItem)Behaviors.FirstOrDefault(behaviorViewItem => ((BehaviorViewItem)behaviorViewItem).ProcessProperty.ProcessDefinition.Id == processId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveBehavior(ProcessEntityDefinitionProperty property)
        {
            var processDefinition = property.ProcessDefinition;
            // Removal is not done here: it opens the apply-refactoring modal, whose target list is
            // a single request for a RemoveProcessRefactoringTask on this process in the current
            // OperatingContext.
            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(
                RegionNames.ViewBoundModalWindow,
                viewModel =>
                {
                    var task = new RemoveProcessRefactoringTask(processDefinition);
                    viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest> { new RefactoringRequest(task, OperatingContext) };
                    viewModel.RefactoringSource = property.ProcessDefinition;
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteConfirmation_Handler(ConfirmationResult confirmationResult)
        {
            // Any result other than Confirm cancels the deletion.
            if (confirmationResult.ConfirmationResultType != ConfirmationResultType.Confirm) return;

            // The selection is read again, and removal stops if it is no longer a behavior item.
            var behavior = this.SourceEditor.SelectedProperty as BehaviorViewItem;
            if (behavior == null) return;

            var property = behavior.ProcessProperty;
            RemoveBehavior(property);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NavigateToBehaviorCommand_Executed(IEntityDataItem entityDataItem)
        {
            // A null item passes the cast as null and returns here; an item of another type makes
            // the cast throw.
            var behavior = (BehaviorViewItem)entityDataItem;
            if (behavior == null || behavior.ProcessProperty == null)
            {
                return;
            }

            // A behavior implemented elsewhere opens in its owner's editor: templates in the
            // dialog region, other processes in the primary workspace, both keyed by the owner id
            // and process id.
            if (!behavior.IsLocalImplementation)
            {
                if(behavior.IsSignatureProvider)
                {
                    NavigationService.Current.NavigateTo<ProcessTemplateEditorNavigationParameters, IProcessTemplateEditorViewModel>(
                        RegionNames.DialogRegion,
                        new ProcessTemplateEditorNavigationParameters(behavior.ProcessProperty.ProcessDefinition.Owner.Id, behavior.ProcessProperty.ProcessDefinition.Id));
                }
                else
                { 
                    //Navigate to the process editor
                    NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                        RegionNames.PrimaryWorkSpace,
                        new ProcessEditorNavigationParameters(behavior.ProcessProperty.ProcessDefinition.Owner.Id, behavior.ProcessProperty.ProcessDefinition.Id));
                }
            }
            else
            {
                // A local implementation goes through the edit path instead.
                EditCommand_Executed(entityDataItem);    
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessCallGraphCommand_Executed(IEntityDataItem entityDataItem)
        {
            var behavior = (BehaviorViewItem)entityDataItem;
            if (behavior == null || behavior.ProcessProperty == null)
            {
                return;
            }

            // Opens the process explorer for this behavior's process definition id in the primary
            // workspace.
            NavigationService.Current.NavigateTo<ProcessExplorerNavigationParameters, IProcessExplorerViewModel>(
                RegionNames.PrimaryWorkSpace, 
                new ProcessExplorerNavigationParameters(behavior.ProcessProperty.ProcessDefinition.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteCommand_Executed(IEntityDataItem behavior)
        {
            var topType = behavior as BehaviorViewItem;

            // The selection is updated even when the item is not a BehaviorViewItem, in which case
            // it becomes null and nothing is deleted.
            this.SourceEditor.SelectedProperty = topType;

            if (topType != null)
                DeleteCommand_Executed();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DeleteCommand_CanExecute(IEntityDataItem behavior)
        {
            // The item is ignored; deletion is allowed whenever the source editor is not locked.
            return !this.SourceEditor.IsLocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EditCommand_Executed(IEntityDataItem entityDataItem)
        {
            var behavior = (BehaviorViewItem)entityDataItem;
            // A behavior that is not a local implementation is edited by creating a process
            // derived from it in this model rather than by opening the inherited process.
            if (!behavior.ProcessProperty.IsLocalImplementation)
            {
                // Looks for a tracked editor that is alive, not disposed, and whose process has
                // this behavior's process as its base, meaning a derived process is already being
                // edited.
                var openEditor = openProcessWeakReferences.FirstOrDefault(reference => reference.IsAlive && !reference.Target.IsDisposed && reference.Target.ProcessDefinition.BaseProcessDefinition != null && reference.Target.ProcessDefinition.BaseProcessDefinition.Id == behavior.ProcessProperty.ProcessDefinition.Id);

                // When such an editor exists its process id is passed so navigation targets it;
                // otherwise the value IfNotNull gives for a missing reference is passed.
                Identifier processId = openEditor.IfNotNull(reference => reference.Target.ProcessDefinition.Id);

                NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                    new ProcessEditorNavigationParameters(this.ModelDefinition.Id, processId), viewModel =>
                    {
                        // The editor reached by navigation is tracked so that a later edit of the
                        // same behavior can find it.
                        openProcessWeakReferences.Add(new NullableWeakReference<IProcessEditorViewModel>(viewModel));
                        // Sets the base process and name, copies the editor's version control
                        // status back onto the list item, then builds the behavior.
                        viewModel.AdditionalInitializationAction = () =>
                        {
                            //Initialize the view model.
                            viewModel.BaseProcess = behavior.ProcessProperty.ProcessDefinition.Unwrap();
                            viewModel.ProcessName = behavior.ProcessProperty.ProcessDefinition.Name;
                            behavior.ProcessVersionControlStatus = viewModel.VersionControlStatusInfo.VersionControlStatus;
                            new BehaviorBuilder(viewModel).BuildBehavior();
                        };
                    });
            }
            else
            {
                // A template defined on this model opens modally in the template editor; an
                // inherited or merged template, or any other process, opens in the process editor.
                if (behavior.IsSignatureProvider && !behavior.IsInherited && !behavior.IsMerged)
                {
                    NavigationService.Current.NavigateTo<ProcessTemplateEditorNavigationParameters, IProcessTemplateEditorViewModel>(
                        RegionNames.ViewBoundModalWindow,
                        new ProcessTemplateEditorNavigationParameters(this.ModelDefinition.Id, behavior.ProcessProperty.ProcessDefinition.Id));
                }
                else
                {
                    NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                        new ProcessEditorNavigationParameters(this.ModelDefinition.Id, behavior.ProcessProperty.ProcessDefinition.Id));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EditCommand_CanExecute(IEntityDataItem behavior)
        {
            // Editing is enabled for a local implementation or a null item, since null != false is
            // true. A non-local item gives false != false, which is false, and falls back to
            // AddCommand_CanExecute because editing it creates a new process.
            return ((BehaviorViewItem)behavior)?.ProcessProperty.IsLocalImplementation != false || AddCommand_CanExecute();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddCommand_CanExecute()
        {
            // Requires an editor and a model, an unlocked editor, and a model that has been saved
            // at least once.
            return this.SourceEditor != null && this.ModelDefinition != null && !this.SourceEditor.IsLocked && !this.SourceEditor.HasNeverBeenSaved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddCommand_Executed()
        {
            // The wait cursor is shown while navigation runs and is released by the using block,
            // even on an exception.
            using (WaitCursor.StartWait())
            {
                // Behavior mode opens a new process editor for this model, tracks it and builds a
                // behavior in it; template mode opens the template editor in the dialog region
                // without tracking it.
                if (!DisplayTemplateProcesses)
                {
                    //Navigate to the process editor
                    NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                        new ProcessEditorNavigationParameters(this.ModelDefinition.Id), viewModel =>
                        {
                            openProcessWeakReferences.Add(new NullableWeakReference<IProcessEditorViewModel>(viewModel));
                            viewModel.AdditionalInitializationAction = () => new BehaviorBuilder(viewModel).BuildBehavior();
                        });
                }
                else
                {
                    //Navigate to the template editor
                    NavigationService.Current.NavigateTo<ProcessTemplateEditorNavigationParameters, IProcessTemplateEditorViewModel>(
                        RegionNames.DialogRegion,
                        new ProcessTemplateEditorNavigationParameters(this.ModelDefinition.Id));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddTestCommand_Executed()
        {
            //Navigate to the process editor
            NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                new ProcessEditorNavigationParameters(this.ModelDefinition.Id), viewModel =>
                {
                    openProcessWeakReferences.Add(new NullableWeakReference<IProcessEditorViewModel>(viewModel));
                    // Same as adding a behavior, except the new process is built by
                    // UnitTestBehaviorBuilder.
                    viewModel.AdditionalInitializationAction = () => new UnitTestBehaviorBuilder(viewModel).BuildBehavior();
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshVersionControlStatuses()
        {
            try
            {
                // Processes with a missing model are excluded; the remaining process definitions
                // are sent as one batch.
                var entities = Behaviors.Where(element => !((BehaviorViewItem)element).ProcessProperty.ProcessDefinition.IsMissingModel).Select(element => ((BehaviorViewItem) element).ProcessProperty.ProcessDefinition).ToList();
                var statuses = ProjectLocationService.Current.GetVersionControlStatuses(ProjectDefinition.Current, entities);

                foreach (var status in statuses)
                {
                    // Each returned status is matched to its list item by process definition id;
                    // statuses with no matching item are skipped.
                    var behavior = FindViewItem(status.Key.Id);
                    if (behavior != null)
                    {
                        behavior.ProcessVersionControlStatus = status.Value;
                    }
                }

                // PropertyChanged for Behaviors is raised so bindings re-read the updated item
                // statuses.
                this.OnPropertyChanged(() => Behaviors);
            }
            finally
            {
                // Cleared in finally so a failed refresh still lets the next
                // BackgroundUpdateVersionControlStatus start.
                isBusy = false;
            }

        }
    }
}
