/*
 * Edits a process definition that belongs to an entity. On navigation it either clones an existing
 * definition found by id, or builds a new one with a Validations output and a connected Start and
 * End node. It then loads the start node's input/output variables into an observable collection. A
 * change monitor, created and subscribed through auto-cleanup actions in the constructor, watches
 * ProcessName and that collection, and is stopped and re-armed whenever the collection is rebuilt.
 * Saving writes the collection back onto the start node, then saves a new definition directly or
 * sends an existing one through a refactor-aware save helper. While InAddMode or InEditMode is
 * set, Save and Cancel defer to AddUpdateCommand and ClearCommand instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Renravel.UI.View.ProcessEditor;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    #region Process Template Editor ViewModel Class

    /// <summary>
    /// The view model behind the process template editor view, exposing the definition, its
    /// variables and the node add/edit commands.
    /// </summary>
    public class ProcessTemplateEditorViewModel : EditorViewModelBase, IProcessTemplateEditorViewModel
    {
        #region Fields

        /// <summary>
        /// Looks up the stored definition by the ProcessId from the navigation parameters.
        /// </summary>
        private readonly IProcessDefinitionService _processDefinitionService;
       
        /// <summary>
        /// Cache for the OperatingContext getter, filled from DiagramContext on the first read
        /// after DiagramContext is set.
        /// </summary>
        private IOperatingContext _operatingContext;
        /// <summary>
        /// Backing field for ProcessDefinition, which is the working definition the editor changes
        /// and saves.
        /// </summary>
        private IProcessDefinition _mProcessTemplateDefinition;
        /// <summary>
        /// The definition found by id, or null for a new process; that null selects the direct-save
        /// branch in ExecuteSaveCommand and skips the rename check in CanExecuteSaveCommand.
        /// </summary>
        private IProcessDefinition _mRetrievedProcessDefinition;
        /// <summary>
        /// Created in InitializeModel; both save methods call it, so they need InitializeModel to
        /// have run first.
        /// </summary>
        private ProcessEditorHelper _processEditorHelper;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="view">The view with this ViewModel as its DataContext</param>
        /// <param name="processDefinitionService">The service that provides access to Process Definitions</param>
        public ProcessTemplateEditorViewModel(IProcessTemplateEditorView view, IProcessDefinitionService processDefinitionService)
            : base(view)
        {
            _processDefinitionService = processDefinitionService;
            // ConfigureChangeMonitor on the next line and the subscription after it both use
            // _changeMonitor, which SetupChangeMonitor creates, so this registration comes first.
            this.AutoCleanupAction(SetupChangeMonitor, TearDownChangeMonitor);
            ConfigureChangeMonitor();
            this.AutoCleanupAction(SubscribeToChangeMonitorEvents, UnsubscribeToChangeMonitorEvents);
        }
        #endregion Constructors

        #region EditorViewModelBase Region

        #region EditorViewModelBase Properties
        /// <summary>
        /// The editable component that's associated with this view
        /// </summary>
        public override IEditableComponent EditableComponent
        {
            get { return ProcessDefinition; }
        }

        /// <summary>
        /// The OperatingContext that this editor view operates within
        /// </summary>
        public override IOperatingContext OperatingContext
        {
            get
            {
                if (DiagramContext != null)
                {
                    // Once cached, later reads return this same context even if DiagramContext is
                    // replaced.
                    return _operatingContext ?? (_operatingContext = DiagramContext.OperatingContext);
                }
                // Until SetupNewModel assigns DiagramContext, the base context is used; on a first
                // InitializeModel the helper constructed there receives this base context.
                return base.OperatingContext;
            }
        }

        #endregion EditorViewModelBase Properties

        #region EditorViewModelBase Methods
        /// <summary>
        /// Initializes the model for this view
        /// </summary>
        /// <param name="navigationContext">Parameters for this model, describing what to show</param>
        public override void InitializeModel(Prism.Regions.NavigationContext navigationContext)
        {
            // Wraps the raw navigation parameters so EntityId and ProcessId can be read.
            var parameters = new ProcessTemplateEditorNavigationParameters(navigationContext.Parameters);
             
            // An owner from an earlier initialization is kept, and the lookup runs only when none
            // is set. SetupNewModel(parameters) dereferences OwnerEntity, so a failed lookup
            // breaks creating a new process.
            if (OwnerEntity == null)
            {
                var entityId = parameters.EntityId;
                OwnerEntity = EntityDefinitionService.Current.FindById(entityId);
            }


            _mRetrievedProcessDefinition = _processDefinitionService.FindById(parameters.ProcessId);

            if (_mRetrievedProcessDefinition != null)
            {
                // The editor works on the Clone result, while _mRetrievedProcessDefinition keeps
                // the found instance for the name comparison in CanExecuteSaveCommand.
                ProcessDefinition = (IProcessDefinition)_mRetrievedProcessDefinition.Clone();
            }
            else
            {
                // No definition has this id, so a new one is built that reuses the same ProcessId.
                SetupNewModel(parameters);

            }

            _processEditorHelper = new ProcessEditorHelper(ProjectDefinition.Current, OperatingContext, ProcessDefinition, true);


              // Runs for both branches: binds DiagramContext and loads the variable collection
              // from the model's start node.
              SetupNewModel();
        }

        /// <summary>
        /// This will be called when the model requests a refresh.
        /// </summary>
        protected override bool TryRefresh() 
        {
          
            // Refresh requests are never handled here; the result is always false.
            return false;

        }

        /// <summary>
        /// This will be called to attempt to update the model.
        /// </summary>
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // After the update, the variable collection is rebuilt from the updated start node so
            // the view and change monitor follow the new contents.
            ProcessDefinition.UpdateFrom(updateFromSource, OperatingContext);
            SetupNewModel();
        }


        #endregion EditorViewModelBase Methods
        #region EditorViewModelBase Command Handlers
        /// <summary>
        /// Executes the Save Command.
        /// </summary>
        protected override void ExecuteSaveCommand()
        {
            // While a node add or edit is open, Save only commits that through AddUpdateCommand
            // and returns without saving the process.
            if (InAddMode || InEditMode)
            {
                if (AddUpdateCommand.CanExecute())
                {
                    AddUpdateCommand.Execute();
                }
                return;

            }

            // Edited variables are converted back to variable definitions and written onto the
            // start node before saving; with no start node this step is skipped.
            var startNode = ProcessDefinition.RetrieveProcessModel().Nodes.OfType<StartNode>().FirstOrDefault();
            startNode?.SetInputOutputVariableDefinitions(ProcessInputOutputVariables.Select(x => x.ToVariableDefinition(this.ProcessDefinition)).ToList());

            // New process: it is saved directly, and only when the helper reports it can be saved.
            if (_mRetrievedProcessDefinition == null)
            {
                if (_processEditorHelper.CanSaveProcess())
                {
                    SaveComponent();
                }
               
                return;
            }
            
            // Existing process: saving goes through RefactorableModelSaveHelper, with
            // SaveComponent passed as the callback that performs the save.
            var helper = new RefactorableModelSaveHelper(this.OperatingContext);
            helper.Save(this.ProcessDefinition, this.SaveComponent);
        }

     

        /// <summary>
        /// Evaluates to determine if the Save commandCan Execute.
        /// </summary>
        /// <returns></returns>
        protected override bool CanExecuteSaveCommand()
        {
            // Mirrors ExecuteSaveCommand, so availability in add/edit mode follows
            // AddUpdateCommand alone.
            if (InAddMode || InEditMode)
            {
                return  AddUpdateCommand.CanExecute();
            }

            // Saving needs unsaved changes, no lock, a non-blank name and the latest version; a
            // name of only spaces returns false here.
            if (!IsDirty || IsLocked || string.IsNullOrWhiteSpace(ProcessName) || !IsLatestVersion) return false;

            if (!_processEditorHelper.CanSaveProcess())
                return false;

           
            // A new process skips the rename rule. For an existing one, the same name passes; if
            // "A" was edited to "B", the result depends on CanRenameProcess.
            return this._mRetrievedProcessDefinition == null || (this.ProcessDefinition.Name == this._mRetrievedProcessDefinition.Name || _processEditorHelper.CanRenameProcess());
        }
        /// <summary>
        /// After the base save, closes this editor through the navigation service when CloseCommand
        /// can execute.
        /// </summary>
        protected override void PerformSave()
        {
            base.PerformSave();
            if (CloseCommand.CanExecute())
            {
                Infrastructure.Navigation.NavigationService.Current.Close<ProcessTemplateEditorViewModel>(this);
            }
        }



        #endregion EditorViewModelBase Command Handlers
        #endregion

        #region Process Template Editor View Model Functionality

        #region Properties
        #region ProcessName Property (string)

        /// <summary>
        /// The name of the process that is being edited
        /// </summary>
        public string ProcessName
        {
            // No backing field: the name lives on ProcessDefinition, so that must be set before
            // this is read or bound.
            get => this.ProcessDefinition.Name;
            set
            {
                // PropertyChanging is raised before the equality check, so assigning the same name
                // raises PropertyChanging without PropertyChanged.
                this.OnPropertyChanging(() => ProcessName);
                if (string.Equals(this.ProcessName, value, StringComparison.Ordinal)) return;
                this.ProcessDefinition.Name = value;
                // Save availability depends on the name through the blank check and the rename
                // rule.
                SaveCommand.RaiseCanExecuteChanged();
                this.OnPropertyChanged(() => ProcessName);
            }
        }
        #endregion ProcessName Property (string)


        /// <summary>
        /// The entity to which the process belongs
        /// </summary>
        public IEntityDefinition OwnerEntity
        {
            get { return _mOwnerEntity; }
            private set
            {
                // Only set inside this class, from the EntityId lookup in InitializeModel.
                if (Equals(this._mOwnerEntity, value)) return;
                this.OnPropertyChanging(() => OwnerEntity);
                this._mOwnerEntity = value;
                this.OnPropertyChanged(() => OwnerEntity);
            }
        }
        private IEntityDefinition _mOwnerEntity;

        /// <summary>
        /// The process inputs and outputs that needs user input variable names.
        /// </summary>
        public ObservableCollection<ProcessVariableData> ProcessInputOutputVariables
        {
            get { return _processInputOutputVariables; }
            set
            {
                this.OnPropertyChanging(() => ProcessInputOutputVariables);
                // The check compares references, so a new collection with the same items still
                // replaces the old one and raises PropertyChanged.
                if (Equals(this._processInputOutputVariables, value)) return;
                _processInputOutputVariables = value;
                this.OnPropertyChanged(() => ProcessInputOutputVariables);
            }
        }
        /// <summary>
        /// Rebuilt by SetupNewModel from the start node and read back in ExecuteSaveCommand.
        /// </summary>
        private ObservableCollection<ProcessVariableData> _processInputOutputVariables;
        #endregion Properties

        #region Process Node Commands
        /// <summary>
        /// Command to cancel creation of new process node and bring the view back to the process templates screen.
        /// </summary>
        public DelegateCommand CancelButtonCommand
        {
            // Created in ConfigureCommands; bound to the view's cancel button.
            get { return _cancelButtonCommand; }
            set
            {
                if (Equals(this._cancelButtonCommand, value)) return;
                this.OnPropertyChanging(() => CancelButtonCommand);
                this._cancelButtonCommand = value;
                this.OnPropertyChanged(() => CancelButtonCommand);
            }
        }
        private DelegateCommand _cancelButtonCommand;

        /// <summary>
        /// Command to add update the AM in edit process/node screen.
        /// </summary>
        public DelegateCommand AddUpdateCommand
        {
            // Nothing in this class assigns it, yet both save methods call it while InAddMode or
            // InEditMode is set, so it must be assigned before either flag is.
            get { return _addUpdateCommand; }
            set
            {
                if (Equals(this._addUpdateCommand, value)) return;
                this.OnPropertyChanging(() => AddUpdateCommand);
                this._addUpdateCommand = value;
                this.OnPropertyChanged(() => AddUpdateCommand);
            }
        }
        private DelegateCommand _addUpdateCommand;

        /// <summary>
        /// Command to clear data in edit process/node screen to new and bring the view back to the process templates screen.
        /// </summary>
        public DelegateCommand ClearCommand
        {
            // Assigned from outside; OnCancelButtonCommandExecute checks it for null, and cancel
            // does nothing in add/edit mode when it is unset.
            get { return _clearCommand; }
            set
            {
                if (Equals(this._clearCommand, value)) return;
                this.OnPropertyChanging(() => ClearCommand);
                this._clearCommand = value;
                this.OnPropertyChanged(() => ClearCommand);
            }
        }
        private DelegateCommand _clearCommand;
        #endregion Process Node Commands

        #region DiagramContext Property (IProcessDiagramContext)
        /// <summary>
        /// The ProcessDiagramContext for the diagram of the EntityDefinition
        /// </summary>
        public IProcessDiagramContext DiagramContext
        {
            get { return _processDiagramContext; }
            private set
            {
                if (Equals(this._processDiagramContext, value)) return;
                // OperatingContext notifications are raised too, because that getter reads from
                // DiagramContext.
                this.OnPropertyChanging(() => OperatingContext);
                this.OnPropertyChanging(() => DiagramContext);
                this._processDiagramContext = value;
                this.OnPropertyChanged(() => OperatingContext);
                this.OnPropertyChanged(() => DiagramContext);
            }
        }
        private IProcessDiagramContext _processDiagramContext;
        #endregion DiagramContext Property (IProcessDiagramContext)

        #region ProcessTemplateDefinition Property (IProcessDefinition)

        /// <summary>
        /// The ProcessTemplateDefinition being edited
        /// </summary>
        public IProcessDefinition ProcessDefinition
        {
            get { return _mProcessTemplateDefinition; }
            set
            {
                if (Equals(this._mProcessTemplateDefinition, value)) return;
                // EditableComponent and ProcessName both read through ProcessDefinition, so all
                // three are announced together.
                this.OnPropertyChanging(() => EditableComponent);
                this.OnPropertyChanging(() => ProcessName);
                this.OnPropertyChanging(() => ProcessDefinition);
                this._mProcessTemplateDefinition = value;
               
                this.OnPropertyChanged(() => EditableComponent);
                this.OnPropertyChanged(() => ProcessName);
                this.OnPropertyChanged(() => ProcessDefinition);
       
            }
        }
        #endregion ProcessTemplateDefinition Property (IProcessDefinition)

        #region InAddMode Property (bool)
        /// <summary>
        /// Property to let the view know if in AddMode or not
        /// </summary>
        public bool InAddMode
        {
            get { return _inAddMode; }
            set
            {
                // Set from outside; together with InEditMode it switches Save and Cancel between
                // node editing and process saving.
                if (_inAddMode == value) return;
                this.OnPropertyChanging(() => InAddMode);
                _inAddMode = value;
                this.OnPropertyChanged(() => InAddMode);
            }
        }
        private bool _inAddMode;
        #endregion InAddMode Property (bool)
         
        #region InEditMode Property (bool)
        /// <summary>
        /// Property to notify edit view if we are in edit mode
        /// </summary>
        public bool InEditMode
        {
            get { return _inEditMode; }
            set
            {
                if (_inEditMode == value) return;
                this.OnPropertyChanging(() => InEditMode);
                _inEditMode = value;
                this.OnPropertyChanged(() => InEditMode);
            }
        }
        private bool _inEditMode;
        #endregion InEditMode Property (bool)



        #endregion Process Template Editor View Model Properties

        #region Process Template Editor View Model Methods
        #region  ChangeMonitor Methods
        #region ConfigureChangeMonitor Method
        /// <summary>
        /// Monitors changes to the process inputs/outputs for the process template editor
        /// </summary>
        private void ConfigureChangeMonitor()
        {

            // Registers the name and collection properties. It is called from the constructor and
            // again at the end of each collection rebuild, after monitoring was stopped.
            _changeMonitor.MonitorProperties(this, model => model.ProcessName, model => model.ProcessInputOutputVariables);
          
        }
        #endregion ConfigureChangeMonitor Method
        #endregion ChangeMonitor Methods

        #region CommandHandlers
        
        /// <summary>
        /// Initialize the command for the view
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Only the cancel command is created here; the base call sets up the rest.
            CancelButtonCommand = new DelegateCommand(OnCancelButtonCommandExecute);
        }

        /// <summary>
        /// Cancels Process Creation or Edit.
        /// </summary>
        private void OnCancelButtonCommandExecute()
        {

            // In add/edit mode, Cancel clears the node form rather than closing the editor;
            // otherwise it closes the editor only if CloseCommand allows it.
            if (InEditMode || InAddMode)
            {
                if (ClearCommand != null)
                {
                    ClearCommand.Execute();
                }

            }
            else
            {
                if (CloseCommand.CanExecute())
                {
                    CloseCommand.Execute();
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the definition for a process id that has no stored definition; requires
        /// OwnerEntity to be set.
        /// </summary>
        private void SetupNewModel(ProcessTemplateEditorNavigationParameters parameters)
        {
            // The new definition uses the owner's library and the owner entity, and is marked as a
            // signature provider.
            ProcessDefinition = new ProcessDefinition(null,parameters.ProcessId,
                OwnerEntity.LibraryDefinition.LibraryDco,OwnerEntity) { IsSignatureProvider = true};
                
            // Every new process starts with an output variable named Validations that holds a list
            // of validation results.
            ProcessDefinition.AddInputOutput("Validations", new ListTypeDefinition(new ValidationResultTypeDefinition()),
                VariableType.Output, VariableClassificationType.None, false);
             
            var processModel = ProcessDefinition.RetrieveProcessModel();
            // Links the diagram context back to the new definition.
            processModel.DiagramContext.ProcessDefinition = ProcessDefinition;
            var builder = new ProcessNodeBuilder
            {
                NodeType = typeof(StartNode),
                DesiredSize = NodeSizes.DefaultOblongShapeSize,
                NodeText = "Start"
            };
            // Start node at the origin, DefaultOblongShapeWidth wide and
            // DefaultRectangularShapeHeight tall.
            builder.CreateNode(processModel, new Rect(0, 0, NodeSizes.DefaultOblongShapeWidth, NodeSizes.DefaultRectangularShapeHeight));
            var startNode = processModel.Nodes.OfType<StartNode>().FirstOrDefault();
            builder = new ProcessNodeBuilder
            {
                NodeType = typeof(EndNode),
                DesiredSize = NodeSizes.DefaultOblongShapeSize,
                NodeText = "End"
            };
            // The end node's top sits at three times DefaultRectangularShapeHeight; with that
            // height as h, the start spans 0 to h, leaving a gap of 2h.
            builder.CreateNode(processModel, new Rect(0, NodeSizes.DefaultRectangularShapeHeight * 3,
                NodeSizes.DefaultOblongShapeWidth, NodeSizes.DefaultOblongShapeHeight));

            var endNode = processModel.Nodes.OfType<EndNode>().FirstOrDefault();

            // Joins the start node to the end node so the new process is a single connected flow.
            processModel.DefaultConnectionBuilder.CreateConnection(processModel, startNode.DefaultConnectionPoint, endNode.DefaultConnectionPoint);

        }

        /// <summary>
        /// Runs after every load or update: binds DiagramContext and rebuilds the variable
        /// collection from the start node.
        /// </summary>
        private void SetupNewModel()
        {
            var processModel = ProcessDefinition.RetrieveProcessModel();
            // Setting this lets the OperatingContext getter resolve from the diagram, unless a
            // context was already cached.
            DiagramContext = processModel.DiagramContext;

            var startNode = processModel.Nodes.OfType<StartNode>().FirstOrDefault();
            // The lines below dereference startNode, so a model without a StartNode cannot be
            // loaded.
            Guard.Null(startNode);

            // Monitoring stops while the collection is replaced. It restarts below on the new
            // collection and on the properties registered again by ConfigureChangeMonitor.
            _changeMonitor.StopMonitoring();
            // Each variable definition on the start node is converted with the current
            // OperatingContext.
            ProcessInputOutputVariables = new ObservableCollection<ProcessVariableData>(startNode.InputOutputVariableDefinitions.Select(o => ProcessVariableData.FromVariableDefinition(o, OperatingContext)).ToList());
            _changeMonitor.MonitorCollection<ObservableCollection<ProcessVariableData>, ProcessVariableData>(ProcessInputOutputVariables);

            ConfigureChangeMonitor();
        }
        /// <summary>
        /// Created by SetupChangeMonitor through the constructor's auto-cleanup action and stopped
        /// by TearDownChangeMonitor.
        /// </summary>
        private ChangeMonitor _changeMonitor;
        /// <summary>
        /// Method to handle on change monitor.
        /// </summary>
        private void SetupChangeMonitor()
        {
            // The monitor is created with this view model as its owner.
            this._changeMonitor = new ChangeMonitor(this);
        }
        private void TearDownChangeMonitor()
        {
            // Teardown only stops monitoring; the event subscription is removed by its own cleanup
            // action.
            this._changeMonitor.StopMonitoring();
        }
        /// <summary>
        /// Subscribes to the Change Monitor Events
        /// </summary>
        private void SubscribeToChangeMonitorEvents()
        {
            // Routes detected changes to the HandleChangeDetectedEvent handler.
            this._changeMonitor.ChangeDetected += this.HandleChangeDetectedEvent;
        }

        /// <summary>
        /// Unsubscribes from the Change Monitor Events
        /// </summary>
        private void UnsubscribeToChangeMonitorEvents()
        {
            // Counterpart of the subscription, registered as its cleanup action in the
            // constructor.
            this._changeMonitor.ChangeDetected -= this.HandleChangeDetectedEvent;
        }
        #endregion Process Template Editor View Model Methods
    }
    #endregion
}
