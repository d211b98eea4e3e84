/*
 * Edits one process definition as a node diagram. InitializeModel either builds the definition
 * from navigation parameters or checks whether the loaded copy is stale and reloads it.
 * UpdateInputOutputVariables then loads the definition's diagram model, hooks its node collection
 * and hands the definition to the diagram context. A stored definition is edited as a clone, and a
 * null _serialisedProcess marks a process that has never been saved, which changes how saving,
 * refreshing and variable setup behave. A ChangeMonitor watches six properties, and explicit
 * raises from drag, add and save paths feed change detection. Commands are built in
 * ConfigureCommands, and subscriptions are paired with their removal through AutoCleanupAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.CorrectionProcess;
using MiriRa.Debugging;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.View.Debugging;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Most setters below raise changing before the assignment and changed after it, so the
    /// ChangeMonitor and bindings see both edges of each edit; several setters raise changing even
    /// when the value turns out equal and then return.
    /// </summary>
    public class ProcessEditorViewModel : EditorViewModelBase, IProcessEditorViewModel, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Used here only to reset its last validation details when the diagram reports removed
        /// connections.
        /// </summary>
        private readonly IConnectionValidator _connectionValidator;
        /// <summary>
        /// Created once in the constructor from this view model and reached by the view for copy
        /// and paste.
        /// </summary>
        private readonly ProcessEditorClipboardManager _processEditorClipboardManager;
        /// <summary>
        /// Supplies the toolbox items for AvailableNodes and SearchableNodes and handles the
        /// double-click editing of nodes.
        /// </summary>
        private readonly ProcessNodeToolbox _nodeNavigationHelper;
        /// <summary>
        /// Re-targets debugging on each InitializeModel and can veto closing the editor in
        /// ExecuteCloseCommand.
        /// </summary>
        private readonly Debugging.ProcessEditorDebugTracker _changeDetectionHelper;
        /// <summary>
        /// Paused around reloads in InitializeModel and ExecuteSaveCommand, so swapping in a
        /// freshly loaded definition is not reported as a user change.
        /// </summary>
        private ChangeMonitor _changeMonitor;
        private IProcessDiagramModel _diagramModel;
        private string _nodeFilterString;
        /// <summary>
        /// Set by OnEntitySaved when an owner change adds or removes the process's associated
        /// event; it forces ProcessStateIsInValid to true and is cleared on every InitializeModel
        /// after the refresh decision.
        /// </summary>
        private bool _isProcessDirty;
        /// <summary>
        /// Backing field of IsProcessDerived, despite its name.
        /// </summary>
        private bool _isProcessDerivedChanged;
        /// <summary>
        /// Last update timestamp of the owner model seen at initialization, compared in
        /// ProcessStateIsInValid and InitializeModel against GetLastRefreshTimestamp.
        /// </summary>
        private long _lastProcessModelRefresh;
        /// <summary>
        /// Service-wide process definition timestamp recorded at initialization; a newer service
        /// timestamp marks the editor stale.
        /// </summary>
        private long _lastKnownProcessDefinitionUpdateTimestamp;
        /// <summary>
        /// The stored definition found by id; null means the process has not been saved, which
        /// routes ExecuteSaveCommand to the first-save branch and skips the rename check in
        /// CanExecuteSaveCommand.
        /// </summary>
        private IProcessDefinition _serialisedProcess;
        /// <summary>
        /// Tied to the current diagram model; replaced and cleaned up whenever DiagramModel
        /// changes.
        /// </summary>
        private ProcessEditorFluidBuilder _processEditorFluidBuilder;
        /// <summary>
        /// Created at the end of SetupNewProcessEditor; CanExecuteSaveCommand reads it, so save
        /// checks rely on that setup having run.
        /// </summary>
        private ProcessEditorHelper _processEditorHelper;
        private ObservableCollection<IProcessDefinition> _processNavigationList;
        private string _searchTerm;
        private ISelectableElement _selectedElement;

        private IProcessDefinition _processDefinition;
        private Action _additionalInitializationAction;
        private Point _currentMousePosition;
        private ILibraryDefinition _libraryDefinition;
        private IPropertiesProviderModelDefinition _ownerModel;
        private IEnumerable<ISelectableElement> _selectedElements;
        private DelegateCommand _searchCommand;
        private DelegateCommand _debuggerWatchCommand;
        private DelegateCommand _editNodeCommand;
        private DelegateCommand<ProcessNodeBase> _navigateCommand;
        private DelegateCommand<IProcessDefinition> _navigateFromMenuItemCommand;
        private DelegateCommand<ProcessNodeBase> _navigateToProcessCommand;
        private DelegateCommand _nodeDragCompletedCommand;
        private DelegateCommand<IProcessNode> _scrollIntoViewCommand;
        private DelegateCommand<IProcessNode> _editSearchResultNodeCommand;
        private DelegateCommand _navigateToOwnerModelCommand;
        private DelegateCommand _refreshViewPortCommand;
        private DelegateCommand _refreshNodeEventsCommand;
        private DelegateCommand<CreateNodeRequest> _createNodeFromCreatePointCommand;
        private DelegateCommand<ConnectionPointThumb> _createNewConnectionCommand;
        private DelegateCommand _toggleSearchModeCommand;
        private DelegateCommand _editServiceEndpointCommand;
        private ICollectionView _availableNodes;
        private ICollectionView _searchableNodes;
        private ConnectionPointDirection _flowDirection;
        private bool _isOverride;
        private bool _isSearchMode;
        /// <summary>
        /// Read-only so bindings keep the same instance; OnExecuteSearch clears and refills it.
        /// </summary>
        private readonly ObservableCollection<ExpressionSearchResult> _searchResults;

        public event EventHandler<ProcessAddedEventArgs> OnProcessAddedEvent;

        public event EventHandler<ProcessUpdatedEventArgs> OnProcessUpdatedEvent;

        /// <inheritdoc />
        public override IOperatingContext OperatingContext => DiagramContext != null ? DiagramContext.OperatingContext : base.OperatingContext;

        /// <inheritdoc />
        public override IEditableComponent EditableComponent => ProcessDefinition;

        /// <inheritdoc />
        public override string Title => ProcessDefinition.Name;

        /// <summary>
        /// This is a bit out of the ordinary as it's accessed from the view for all other editors, but here we need it in the view model for it to watch properties.
        /// </summary>
        public ChangeMonitor ChangeMonitor => _changeMonitor;

        /// <summary>
        /// Returns true if the process is a reversal process
        /// </summary>
        public bool IsReversal => ProcessDefinition.Classification.HasFlag(ProcessClassificationType.Reversal);

        /// <summary>
        /// This is sort of a hack for situations where need to do some secondary setup before then automatically saving a process
        /// e.g. the default event mapping setup only
        /// </summary>
        public Action AdditionalInitializationAction
        {
            get => _additionalInitializationAction;
            set
            {
                if (Equals(_additionalInitializationAction, value))
                {
                    return;
                }

                OnPropertyChanging();
                _additionalInitializationAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The process this process implements/overrides
        /// </summary>
        public IProcessDefinition BaseProcess
        {
            get => ProcessDefinition.BaseProcessDefinition;
            set
            {
                OnPropertyChanging();
                // Equal values return after the changing notification without touching the
                // definition or the diagram context.
                if (Equals(BaseProcess, value))
                {
                    return;
                }

                ProcessDefinition.BaseProcessDefinition = value;
                // The inherited variables depend on the base, so they are rebuilt before the new
                // variable set is pushed to the diagram.
                ProcessDefinition.RefreshInheritedVariables();
                // A non-null base always marks the process derived; assigning null leaves
                // IsProcessDerived unchanged, and only setting IsProcessDerived to false clears
                // the base.
                if (value != null)
                {
                    IsProcessDerived = true;
                }

                // DiagramContext comes from the diagram model, so this setter needs the diagram to
                // have been loaded by UpdateInputOutputVariables.
                DiagramContext.UpdateInputOutputVariables(ProcessDefinition.RetrieveInputOutputVariables());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Current mouse position based upon drag operation started on left hand drag and drop list
        /// </summary>
        public Point CurrentMousePosition
        {
            get => _currentMousePosition;
            set
            {
                if (Point.Equals(_currentMousePosition, value))
                {
                    return;
                }

                OnPropertyChanging();
                _currentMousePosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the model in which all nodes are stored within
        /// </summary>
        public IProcessDiagramModel DiagramModel
        {
            get => _diagramModel;
            set
            {
                if (Equals(_diagramModel, value))
                {
                    return;
                }

                // The builder was created for the previous diagram, so it is cleaned up before the
                // model is replaced.
                _processEditorFluidBuilder?.PerformCleanup();

                // DiagramContext and OperatingContext are both derived from the diagram model, so
                // their notifications bracket the swap as well.
                OnPropertyChanging(nameof(DiagramContext));
                OnPropertyChanging(nameof(OperatingContext));
                OnPropertyChanging();
                _diagramModel = value;
                OnPropertyChanged();

                // A null model leaves no builder behind; ExecuteCreateNodeFromCreatePointCommand
                // relies on a builder existing for the current diagram.
                if (_diagramModel != null)
                {
                    // The first action runs at once, as the constructor's use of _changeMonitor
                    // right after its own AutoCleanupAction shows, and it is paired with the
                    // cleanup action, so each new diagram gets a fresh builder.
                    AutoCleanupAction(() =>
                    {
                        _processEditorFluidBuilder = new ProcessEditorFluidBuilder(_diagramModel);
                    }, () =>
                    {
                        _processEditorFluidBuilder.PerformCleanup();
                    });

                    // Only a DiagramConnectionRemover exposes ConnectionsRemoved; any other
                    // remover gets no handler and validation details are not reset on removal.
                    if (_diagramModel.ConnectionRemover is DiagramConnectionRemover connectionRemover)
                    {
                        AutoCleanupAction(() => connectionRemover.ConnectionsRemoved += OnDiagramRemovedSelectedConnections,
                            () => connectionRemover.ConnectionsRemoved -= OnDiagramRemovedSelectedConnections);
                    }
                }

                OnPropertyChanged(nameof(DiagramContext));
                OnPropertyChanged(nameof(OperatingContext));
            }
        }

        /// <summary>
        /// A library component references the project definition so stores a library label instead
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get => _libraryDefinition;
            set
            {
                if (Equals(_libraryDefinition, value))
                {
                    return;
                }

                OnPropertyChanging();
                _libraryDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Retrieves the owner of the process e.g. if this is an event then the owner would be the view
        /// </summary>
        public IPropertiesProviderModelDefinition OwnerModel
        {
            get => _ownerModel;
            private set
            {
                if (Equals(_ownerModel, value))
                {
                    return;
                }

                // IsEditDisabledByDefault reads OwnerModel, so its notifications wrap the owner
                // change.
                OnPropertyChanging(nameof(IsEditDisabledByDefault));
                OnPropertyChanging();
                _ownerModel = value;
                OnPropertyChanged(nameof(IsEditDisabledByDefault));
                OnPropertyChanged();
            }
        }

        public IProcessDefinition ProcessDefinition
        {
            get => _processDefinition;
            set
            {
                // Every property computed from the definition is announced, so bindings re-read
                // them all after a swap.
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(Title));
                OnPropertyChanging(nameof(IsReversal));
                OnPropertyChanging(nameof(BaseProcess));
                OnPropertyChanging(nameof(ProcessName));
                OnPropertyChanging(nameof(CanMarkAsServiceEndpoint));
                OnPropertyChanging(nameof(IsEditDisabledByDefault));
                OnPropertyChanging(nameof(CorrectionType));
                OnPropertyChanging(nameof(IsCorrectionProcess));
                OnPropertyChanging(nameof(IsNameReadOnly));
                OnPropertyChanging(nameof(IsDebuggingEnabled));
                OnPropertyChanging(nameof(IsServiceEndpoint));
                OnPropertyChanging(nameof(Namespace));
                OnPropertyChanging(nameof(ProcessDescription));
                OnPropertyChanging();
                // The changing notifications are raised even when the same definition is assigned
                // again; the changed notifications only follow a real swap, including a swap for a
                // clone, which equals the definition it was cloned from.
                if (ReferenceEquals(_processDefinition, value))
                {
                    return;
                }

                // Only assigns the field; SetupNewProcessEditor calls it directly, so no
                // notifications are raised during first setup.
                SetProcessDefinition(value);
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsReversal));
                OnPropertyChanged(nameof(BaseProcess));
                OnPropertyChanged(nameof(ProcessName));
                OnPropertyChanged(nameof(CanMarkAsServiceEndpoint));
                OnPropertyChanged(nameof(IsEditDisabledByDefault));
                OnPropertyChanged(nameof(CorrectionType));
                OnPropertyChanged(nameof(IsCorrectionProcess));
                OnPropertyChanged(nameof(IsNameReadOnly));
                OnPropertyChanged(nameof(IsDebuggingEnabled));
                OnPropertyChanged(nameof(IsServiceEndpoint));
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(ProcessDescription));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The name of the process
        /// </summary>
        public string ProcessName
        {
            get => ProcessDefinition.Name;
            set
            {
                OnPropertyChanging(nameof(CanMarkAsServiceEndpoint));
                OnPropertyChanging();
                // Ordinal comparison, so changing "order" to "Order" counts as a rename.
                if (string.Equals(ProcessName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Writes straight into the edited definition; the stored one only changes on save.
                ProcessDefinition.Name = value;

                // update buttons that depend upon process name
                SaveCommand.RaiseCanExecuteChanged();
                // CanMarkAsServiceEndpoint requires a non-empty name, so it can flip when the name
                // becomes empty or filled.
                OnPropertyChanged(nameof(CanMarkAsServiceEndpoint));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first read; CtlNavigateNavigateFrom clears and fills it with the
        /// implementations offered in the navigation menu.
        /// </summary>
        public ObservableCollection<IProcessDefinition> ProcessNavigationList =>
            _processNavigationList ?? (_processNavigationList = new ObservableCollection<IProcessDefinition>());

        /// <summary>
        /// Always reads the current project from its static accessor rather than keeping a
        /// reference.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public IEnumerable<ISelectableElement> SelectedElements
        {
            get => _selectedElements;
            set
            {
                OnPropertyChanging();
                if (Equals(SelectedElements, value))
                {
                    return;
                }

                _selectedElements = value;
                OnPropertyChanged();
                // The diagram hands its selection here; editing (double click) reads the selected element.
                SelectedElement = value?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Command to toggle the search panel in the diagram
        /// </summary>
        public DelegateCommand SearchCommand
        {
            get => _searchCommand;
            private set
            {
                if (Equals(_searchCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _searchCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand DebuggerWatchCommand
        {
            get => _debuggerWatchCommand;
            set
            {
                if (Equals(_debuggerWatchCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _debuggerWatchCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand EditNodeCommand
        {
            get => _editNodeCommand;
            set
            {
                if (Equals(_editNodeCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _editNodeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Despite its name, executing it only fills ProcessNavigationList; the actual navigation
        /// happens through NavigateFromMenuItemCommand.
        /// </summary>
        public DelegateCommand<ProcessNodeBase> NavigateCommand
        {
            get => _navigateCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateCommand, value))
                {
                    return;
                }

                _navigateCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IProcessDefinition> NavigateFromMenuItemCommand
        {
            get => _navigateFromMenuItemCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateFromMenuItemCommand, value))
                {
                    return;
                }

                _navigateFromMenuItemCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<ProcessNodeBase> NavigateToProcessCommand
        {
            get => _navigateToProcessCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateToProcessCommand, value))
                {
                    return;
                }

                _navigateToProcessCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command when a node is dropped onto the canvas
        /// </summary>
        public DelegateCommand NodeDragCompletedCommand
        {
            get => _nodeDragCompletedCommand;
            set
            {
                if (Equals(_nodeDragCompletedCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _nodeDragCompletedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command which brings the currently selected node into the view
        /// </summary>
        public DelegateCommand<IProcessNode> ScrollIntoViewCommand
        {
            get => _scrollIntoViewCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(ScrollIntoViewCommand, value))
                {
                    return;
                }

                _scrollIntoViewCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command which brings the currently selected node into the view (for use by the search panel)
        /// </summary>
        public DelegateCommand<IProcessNode> EditSearchResultNodeCommand
        {
            get => _editSearchResultNodeCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(EditSearchResultNodeCommand, value))
                {
                    return;
                }

                _editSearchResultNodeCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand NavigateToOwnerModelCommand
        {
            get => _navigateToOwnerModelCommand;
            set
            {
                if (Equals(_navigateToOwnerModelCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _navigateToOwnerModelCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resets the viewport of the process editor
        /// </summary>
        public DelegateCommand RefreshViewPortCommand
        {
            get => _refreshViewPortCommand;
            set
            {
                if (Equals(_refreshViewPortCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _refreshViewPortCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand RefreshNodeEventsCommand
        {
            get => _refreshNodeEventsCommand;
            set
            {
                if (Equals(_refreshNodeEventsCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _refreshNodeEventsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<CreateNodeRequest> CreateNodeFromCreatePointCommand
        {
            get => _createNodeFromCreatePointCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(CreateNodeFromCreatePointCommand, value))
                {
                    return;
                }

                _createNodeFromCreatePointCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<ConnectionPointThumb> CreateNewConnectionCommand
        {
            get => _createNewConnectionCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(CreateNewConnectionCommand, value))
                {
                    return;
                }

                _createNewConnectionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggles the search ui for nodes
        /// </summary>
        public DelegateCommand ToggleSearchModeCommand
        {
            get => _toggleSearchModeCommand;
            private set
            {
                if (Equals(_toggleSearchModeCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _toggleSearchModeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to configure service endpoint related information associated with the process editor
        /// </summary>
        public DelegateCommand EditServiceEndpointCommand
        {
            get => _editServiceEndpointCommand;
            private set
            {
                if (Equals(_editServiceEndpointCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _editServiceEndpointCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override bool IsEditDisabledByDefault
        {
            get
            {
                // Example: a missing process or owner model gives true; an owner that is a view
                // element gives false even when the base rule would disable editing; anything else
                // defers to the base rule.
                if (ProcessDefinition.IsMissingModel || OwnerModel.IsMissingModel)
                {
                    return true;
                }
                else if (OwnerModel is IViewElementDefinition)
                {
                    return false;
                }

                return base.IsEditDisabledByDefault;
            }
        }

        /// <summary>
        /// The processes' nodes
        /// </summary>
        public ICollectionView AvailableNodes
        {
            get => _availableNodes;
            private set
            {
                if (Equals(_availableNodes, value))
                {
                    return;
                }

                OnPropertyChanging();
                _availableNodes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The searchable nodes
        /// </summary>
        public ICollectionView SearchableNodes
        {
            get => _searchableNodes;
            private set
            {
                if (Equals(_searchableNodes, value))
                {
                    return;
                }

                OnPropertyChanging();
                _searchableNodes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Retrieves the correction type of the process
        /// </summary>
        public CorrectionType CorrectionType => (ProcessDefinition as ICorrectionProcessDefinition)?.CorrectionType ?? 0;

        /// <summary>
        /// Filter string to be applied to the available nodes
        /// </summary>
        public string NodeFilterString
        {
            get => _nodeFilterString;
            set
            {
                // Ordinal comparison, so only a real change triggers the refilter.
                if (string.Equals(_nodeFilterString, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging();
                _nodeFilterString = value;
                OnPropertyChanged();
                // Re-runs the filter installed in InitializeModel; SearchableNodes is created by
                // RefreshAvailableNodes, so this setter relies on that having run.
                SearchableNodes.Refresh();
            }
        }

        /// <summary>
        /// The context which needs to be shared across all nodes within the process model
        /// </summary>
        public IProcessDiagramContext DiagramContext => DiagramModel?.DiagramContext;

        /// <summary>
        /// The direction connections flow towards or from this node, different per node
        /// </summary>
        [UsedImplicitly]
        public ConnectionPointDirection FlowDirection
        {
            get => _flowDirection;
            set
            {
                if (_flowDirection == value)
                {
                    return;
                }

                OnPropertyChanging();
                _flowDirection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns true if the process is a correction process
        /// </summary>
        public bool IsCorrectionProcess => ProcessDefinition is CorrectionProcessDefinition;

        public bool IsDebuggingEnabled
        {
            get => ProcessDefinition.IsDebuggingEnabled;
            set
            {
                OnPropertyChanging();
                // Equal values return after the changing notification without prompting.
                if (IsDebuggingEnabled == value)
                {
                    return;
                }

                // The prompt is only asked; the flag below is written whether or not the user
                // confirms, and the answer only decides if the build mode changes.
                DisableDebuggingIfRequired(value);
                ProcessDefinition.IsDebuggingEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns true if the process can be marked as a service endpoint
        /// </summary>
        public bool CanMarkAsServiceEndpoint => ProjectDefinition.ProjectType == ProjectType.Execution && !ProcessName.IsNullOrEmpty();

        /// <summary>
        /// Returns true if the name of the process can be edited. This should always be true for new processes.
        /// </summary>
        public bool IsNameReadOnly => IsOverride || IsCorrectionProcess || !ProcessDefinition.CanRename;

        /// <summary>
        /// This is true if the process is an override of a base process
        /// </summary>
        public bool IsOverride
        {
            get => _isOverride;
            private set
            {
                if (_isOverride == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsNameReadOnly));
                OnPropertyChanging();
                _isOverride = value;
                OnPropertyChanged(nameof(IsNameReadOnly));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is true if the process is derived from a base process
        /// </summary>
        public bool IsProcessDerived
        {
            // Watched by the ChangeMonitor, so toggling it counts as an edit.
            get => _isProcessDerivedChanged;
            set
            {
                if (_isProcessDerivedChanged == value)
                {
                    return;
                }

                OnPropertyChanging();
                _isProcessDerivedChanged = value;
                OnPropertyChanged();

                // Setting false clears the base and rebuilds inherited variables; setting true
                // changes nothing on the definition by itself.
                if (!value)
                {
                    ProcessDefinition.BaseProcessDefinition = null;
                    ProcessDefinition.RefreshInheritedVariables();
                }
            }
        }

        /// <summary>
        /// Returns true if the process is a service endpoint
        /// </summary>
        public bool IsServiceEndpoint => ProcessDefinition.IsGrpcServiceEndpoint || ProcessDefinition.RestServiceEndpointDefinition != null;

        /// <summary>
        /// Retrieves the namespace the process is under
        /// </summary>
        public NamespaceInfo Namespace => ProcessDefinition.Namespace;

        /// <summary>
        /// The description of the process
        /// </summary>
        public string ProcessDescription
        {
            get => ProcessDefinition.Description;
            set
            {
                OnPropertyChanging();
                if (string.Equals(ProcessDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                ProcessDefinition.Description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Serves as a helper function for copying and pasting
        /// </summary>
        public ProcessEditorClipboardManager ProcessEditorClipboardManager => _processEditorClipboardManager;

        /// <summary>
        /// The element which has the focus on the view
        /// </summary>
        public ISelectableElement SelectedElement
        {
            get => _selectedElement;
            set
            {
                if (Equals(_selectedElement, value))
                {
                    return;
                }

                OnPropertyChanging();
                _selectedElement = value;
                OnPropertyChanged();
                // The edit command depends on the selection, for example becoming disabled when an
                // end node is selected.
                EditNodeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Retrieves all processes which this process can inherit from
        /// </summary>
        public ObservableCollection<IProcessDefinition> ValidProcessesForInheritance => ProcessDefinitionService.Current.RetrieveDefinitions(OperatingContext).ToObservable();

        /// <summary>
        /// Indicates if a process is currently executing on the debugger.
        /// </summary>
        public bool IsDebuggingActive => DebuggerControlService.Current.IsDebuggerAttached && DebuggerControlService.Current.IsExecutionPaused;

        /// <summary>
        /// Retrieves or sets if the user has switched to search mode
        /// </summary>
        public bool IsInSearchMode
        {
            get => _isSearchMode;
            set
            {
                if (_isSearchMode == value)
                {
                    return;
                }

                OnPropertyChanging();
                _isSearchMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is entered via the search UI and some extracted suggestions from the node can be filled when the search mode is activated
        /// </summary>
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                if (string.Equals(_searchTerm, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging();
                _searchTerm = value;
                OnPropertyChanged();
                // The search command is enabled only while the term is non-empty.
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// When a search is executed the results are added here
        /// </summary>
        public ObservableCollection<ExpressionSearchResult> SearchResults => _searchResults;

        /// <summary>
        /// Order matters: the monitor must exist before properties are registered and
        /// ChangeDetected is hooked, and the helpers below receive this view model.
        /// </summary>
        public ProcessEditorViewModel(IProcessEditorView view, IConnectionValidator connectionValidator)
            : base(view)
        {
            _nodeFilterString = string.Empty;

            AutoCleanupAction(() => _changeMonitor = new ChangeMonitor(this), () => _changeMonitor.StopMonitoring());
            // Only these six properties are watched; node edits reach change detection through
            // explicit RaiseChangeDetectedEvent calls such as those in the drag and collection
            // handlers.
            _changeMonitor.MonitorProperties<ProcessEditorViewModel>(this,
                model => model.ProcessName,
                model => model.ProcessDescription,
                model => model.Namespace,
                model => model.IsProcessDerived,
                model => model.BaseProcess,
                model => model.IsServiceEndpoint);

            AutoCleanupAction(() => _changeMonitor.ChangeDetected += HandleChangeDetectedEvent, () => _changeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
            _connectionValidator = connectionValidator;

            _processEditorClipboardManager = new ProcessEditorClipboardManager(this);
            _nodeNavigationHelper = new ProcessNodeToolbox(this);
            _changeDetectionHelper = new Debugging.ProcessEditorDebugTracker(this);

            // Created last, after the helpers, and never replaced.
            _searchResults = new ObservableCollection<ExpressionSearchResult>();
        }

        /// <summary>
        /// Launches an edit mode when a node has been created in the process editor from a separate view
        /// </summary>
        /// <param name="processNode"></param>
        public void ExternalNodeEditRequest(IProcessNode processNode)
        {
            // A null node is ignored.
            if (processNode == null)
            {
                return;
            }

            // The node is looked up by Id in the current diagram, so a node not yet present there
            // is silently not edited.
            var preCreatedNode = DiagramModel.Nodes.OfType<IProcessNode>().FirstOrDefault(modeProcessNode => modeProcessNode.Id
            == processNode.Id);
            if (preCreatedNode != null)
            {
                // Before the view is loaded the edit is deferred to the ViewInitiallyLoaded event;
                // afterwards it runs at once.
                if (!IsViewLoaded)
                {
                    ViewInitiallyLoaded += (sender, eventArgs) => SelectAndStartEditNodeElement(preCreatedNode);
                }
                else
                {
                    SelectAndStartEditNodeElement(preCreatedNode);
                }
            }
        }

        /// <summary>
        /// Lets collaborators such as the clipboard manager report changes that no watched property
        /// captures.
        /// </summary>
        public void RaiseChangeDetectedEvent()
        {
            _changeMonitor.RaiseChangeDetectedEvent();
        }

        /// <inheritdoc />
        public override void InitializeModel(NavigationContext navigationContext)
        {
            // First activation: the definition is created or loaded from the navigation parameters
            // and its diagram model is loaded.
            if (ProcessDefinition == null)
            {
                var processNavigationParams = new ProcessEditorNavigationParameters(navigationContext.Parameters);
                SetupNewProcessEditor(processNavigationParams);
                UpdateInputOutputVariables();
            }
            else
            {
                // Re-activation: the editor checks whether the process or its owner has changed
                // elsewhere since the last activation.
                var refereshInvalid = ProcessStateIsInValid();
                var wasRefreshSuccessful = false;
                // A reload only happens for a stale, saved process with no unsaved edits. Example:
                // a saved process left unchanged here while another editor updates the service
                // timestamp is reloaded, but the same process with pending edits keeps them.
                if (refereshInvalid && !IsDirty && !HasNeverBeenSaved)
                {
                    // Paused so the swap to the reloaded definition is not reported as an edit.
                    _changeMonitor.Pause();
                    // Once a reload has run, the owner-timestamp branch below is skipped.
                    wasRefreshSuccessful = true;
                    TryRefresh();
                    _changeMonitor.Resume();
                }

                // Cleared after the decision, so a flag raised by OnEntitySaved affects only this
                // one activation.
                _isProcessDirty = false;
                // Without a reload, a newer owner timestamp only refreshes variables of UI
                // initialization processes.
                if (!wasRefreshSuccessful && _lastProcessModelRefresh < GetLastRefreshTimestamp())
                {
                    RefreshInputOutputVariablesIfRequired();
                }
            }

            // Both timestamps are recorded after the refresh decision, so the next activation
            // compares against the state seen now.
            _changeDetectionHelper.RefreshDebugTarget();
            _lastKnownProcessDefinitionUpdateTimestamp = ProcessDefinitionService.Current.LastUpdateTimestamp;
            _lastProcessModelRefresh = GetLastRefreshTimestamp();
            // Runs once and is cleared, so later re-activations do not repeat it.
            if (AdditionalInitializationAction != null)
            {
                AdditionalInitializationAction();
                AdditionalInitializationAction = null;
            }

            // Example: if the owner has an inherited or merged process property named like this
            // process, the process is an override and its name becomes read-only.
            IsOverride = OwnerModel.ProcessProperties.Any(o => o.Name == ProcessName && (o.IsInherited || o.IsMerged));

            // Only a never-saved, derived process in an execution project takes this path.
            if (_serialisedProcess == null && IsProcessDerived && ProjectDefinition.ProjectType == ProjectType.Execution && ProcessDefinition != null)
            {
                // process is newly derived, so reconstruct variables to reference the correct datatypes for the new project
                var overrideableInputs = ProcessDefinition.RetrieveOverridableVariableCollection();
                foreach (var variableDefinition in overrideableInputs)
                {
                    variableDefinition.DataType = ImplementationManagementService.Current
                        .GetImplementationVersionOfDataType(ProjectDefinition.ImplementationLibrary, variableDefinition.DataType);
                }

                // The re-resolved variables replace the current inputs and outputs.
                ProcessDefinition.ResetInputOutputVariables(overrideableInputs, true);
            }

            // RefreshAvailableNodes replaces both views, so the filter has to be installed after
            // it.
            RefreshAvailableNodes();

            // Case-insensitive substring match on the friendly name. Example: the filter "sta"
            // matches "Start"; an empty filter matches every item because any string contains the
            // empty string; non-toolbox items are always hidden.
            SearchableNodes.Filter = o =>
            {
                if (!(o is ProcessNodeToolboxDisplayItem processNodeToolboxDisplayItem))
                {
                    return false;
                }

                return processNodeToolboxDisplayItem.FriendlyName.ToLower().Contains(_nodeFilterString.ToLower());
            };

            if (DiagramModel.Nodes.Count == 0)
            {
                // create the start node if the process has no nodes
                var processNodeBuilder = new ProcessNodeBuilder();
                processNodeBuilder.NodeType = typeof(StartNode);

                // A small provisional boundary at the origin; the node's bounds are reset to its
                // default size below.
                var initialBoundary = new Rect(new Point(0, 0), new Point(10, 10));
                processNodeBuilder.CreateNode(DiagramModel, initialBoundary);

                // The builder appends, so the last node in the collection is the one just created.
                var startNode = DiagramModel.Nodes[DiagramModel.Nodes.Count - 1] as ProcessNodeBase;
                if (startNode != null)
                {
                    startNode.Bounds = new Rect(new Point(0, 0), startNode.DefaultSize);
                    startNode.Description = startNode.FriendlyName;
                }

                // The start node is left without a parent.
                if (startNode is INestableNode)
                {
                    (startNode as INestableNode)?.SetParent(null);
                }
            }
        }

        /// <summary>
        /// Perform the UI work necessary to copy nodes to the clipboard.
        /// </summary>
        public void CopySelectedNodes()
        {
            _processEditorClipboardManager.CopySelectedNodes();
        }

        /// <summary>
        /// Perform the UI work necessary to paste nodes from the clipboard.
        /// </summary>
        public List<ISelectableElement> PasteNodes()
        {
            return _processEditorClipboardManager.PasteNodes();
        }

        /// <summary>
        /// Manually refresh the models available operations and services because numerous possible changes, (e.g. versions of operations changing)
        /// </summary>
        public void RefreshAvailableNodes()
        {
            // Two separate sources over two separate calls produce independent views, so filtering
            // SearchableNodes leaves the toolbox list untouched; both are grouped by the items'
            // Group property.
            var availableOperations = new CollectionViewSource {Source = _nodeNavigationHelper.GetProcessNodes()};
            availableOperations.GroupDescriptions.Add(new PropertyGroupDescription(PropertyUtil.GetNameFor<ProcessNodeToolboxDisplayItem>(displayItem => displayItem.Group)));
            AvailableNodes = availableOperations.View;

            var searchableOperations = new CollectionViewSource {Source = _nodeNavigationHelper.GetProcessNodes()};
            searchableOperations.GroupDescriptions.Add(new PropertyGroupDescription(PropertyUtil.GetNameFor<ProcessNodeToolboxDisplayItem>(displayItem => displayItem.Group)));
            SearchableNodes = searchableOperations.View;
        }

        protected override void ExecuteCloseCommand()
        {
            // The debug tracker can veto closing outright.
            if (!_changeDetectionHelper.CanClose())
            {
                return;
            }

            // Only a dirty process without a name gets the discard prompt, because such a process
            // cannot be saved (CanExecuteSaveCommand needs a name); dirty named processes go
            // straight to the base close handling.
            if (IsDirty && string.IsNullOrWhiteSpace(ProcessName))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, "Are you sure you want to discard your changes?", string.Empty, confirmationResult =>
                {
                    switch (confirmationResult.ConfirmationResultType)
                    {
                        // Discard keeps the editor open; Confirm closes it; any other result
                        // throws.
                        case ConfirmationResultType.Discard:
                            break;
                        case ConfirmationResultType.Confirm:
                            base.ExecuteCloseCommand();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
            }
            else
            {
                base.ExecuteCloseCommand();
            }
        }
        
        /// <inheritdoc />
        protected override bool TryRefresh()
        {
            // Reloads by id; a process that is not stored returns false and leaves the editor's
            // state as it was.
            _serialisedProcess = ProcessDefinitionService.Current.FindById(ProcessDefinition.Id);
            if (_serialisedProcess == null)
            {
                return false;
            }

            // The owner is set before the definition, and the definition is taken from a clone of
            // the stored one rather than the stored instance itself.
            OwnerModel = _serialisedProcess.Owner;
            ProcessDefinition = (IProcessDefinition) _serialisedProcess.Clone();
            // Loads the diagram of the new definition; the viewport and node event commands run
            // only when the view has assigned them and they can execute.
            UpdateInputOutputVariables();
            if (RefreshViewPortCommand != null && RefreshViewPortCommand.CanExecute())
            {
                RefreshViewPortCommand.Execute();
            }

            if (RefreshNodeEventsCommand != null && RefreshNodeEventsCommand.CanExecute())
            {
                RefreshNodeEventsCommand.Execute();
            }

            return true;
        }

        /// <inheritdoc />
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Merges the source into the edited definition, then reloads its diagram model so the
            // view reflects the merge.
            ProcessDefinition.UpdateFrom(updateFromSource, OperatingContext);
            UpdateInputOutputVariables();
        }

        /// <inheritdoc />
        protected override bool CanExecuteSaveCommand()
        {
            // Example: a stored process named "A" edited to "B" also needs CanRenameProcess; an
            // unsaved process or an unchanged name skips the rename check.
            return IsDirty && !IsLocked && !string.IsNullOrWhiteSpace(ProcessName) && IsLatestVersion && _processEditorHelper.CanSaveProcess()
                   && (_serialisedProcess == null || ProcessDefinition.Name == _serialisedProcess.Name || _processEditorHelper.CanRenameProcess());
        }

        /// <inheritdoc />
        protected override void ExecuteSaveCommand()
        {
            using (WaitCursor.StartWait())
            {
                // First save: the process is stored, listeners are told it was added, and it is
                // reloaded with the monitor paused, which fills _serialisedProcess so later saves
                // take the other branch.
                if (_serialisedProcess == null)
                {
                    // A new process cannot be saved without an owner.
                    Guard.Null(OwnerModel, "Cannot save new process as no owner is present");
                    if (_processEditorHelper.CanSaveProcess())
                    {
                        SaveComponent();
                        NotifyIfProcessAdded(ProcessDefinition);
                        _changeMonitor.Pause();
                        TryRefresh();
                        _changeMonitor.Resume();
                    }
                }
                else
                {
                    // Saved processes go through the refactoring-aware helper, which calls back
                    // with the value passed to SaveComponent before listeners hear of the update.
                    var saveHelper = new RefactorableModelSaveHelper(OperatingContext);
                    saveHelper.Save(ProcessDefinition, e =>
                    {
                        SaveComponent(e);
                        NotifyIfProcessUpdated(ProcessDefinition);
                    });
                }
            }
        }

        /// <inheritdoc />
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            // Entity saves are watched for owner and event-mapping changes handled in
            // OnEntitySaved.
            AutoCleanupAction(() => EntitySavedEvent.SubscribeUsing(OnEntitySaved), CompositeEventBase<EntitySavedEvent, EntitySavedEventData>.UnsubscribeFrom);
        }

        /// <inheritdoc />
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            CreateNodeFromCreatePointCommand = new DelegateCommand<CreateNodeRequest>(ExecuteCreateNodeFromCreatePointCommand, CanExecuteCreateNodeFromCreatePointCommand);
            CreateNewConnectionCommand = new DelegateCommand<ConnectionPointThumb>(ExecuteCreateNewConnectionCommand, CanExecuteCreateNewConnectionCommand);
            EditNodeCommand = new DelegateCommand(OnExecuteEditNodeCommand, OnCanExecuteEditNodeCommand);
            NodeDragCompletedCommand = new DelegateCommand(OnExecuteNodeDragCompletedCommand);
            // The navigate command only fills the menu list; navigation itself happens in
            // NavigateFromMenuItemCommand.
            NavigateCommand = new DelegateCommand<ProcessNodeBase>(CtlNavigateNavigateFrom);
            NavigateToProcessCommand = new DelegateCommand<ProcessNodeBase>(OnNavigateToProcessCommand);
            NavigateFromMenuItemCommand = new DelegateCommand<IProcessDefinition>(OnNavigateFromMenuItemCommand);
            NavigateToOwnerModelCommand = new DelegateCommand(OnNavigateToOwnerModelCommand);
            // Opens the debugger watch view in the dialog region.
            DebuggerWatchCommand = new DelegateCommand(() => NavigationService.Current.NavigateTo<IDebuggerWatchViewModel>(RegionNames.DialogRegion));
            ToggleSearchModeCommand = new DelegateCommand(OnExecuteToggleSearchMode);
            EditServiceEndpointCommand = new DelegateCommand(OnExecuteEditServiceEndpoint);
            SearchCommand = new DelegateCommand(OnExecuteSearch, OnCanExecuteSearch);
            EditSearchResultNodeCommand = new DelegateCommand<IProcessNode>(OnExecuteEditSearchResultNodeCommand);
        }

        /// <inheritdoc />
        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Example: navigating with this process's id reuses the editor; a correction process
            // is also reused when both the forward process id and the correction type match.
            var navigationParams = new ProcessEditorNavigationParameters(navigationContext.Parameters);
            if (ProcessDefinition.Id == navigationParams.ProcessId)
            {
                return true;
            }
            else if (IsCorrectionProcess && ProcessDefinition is CorrectionProcessDefinition correctionProcessDefinition
                                         && correctionProcessDefinition.ForwardProcessDefinition.Id == navigationParams.ForwardProcessId
                                         && correctionProcessDefinition.CorrectionType == navigationParams.CorrectionType)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        protected override void PropertyChangedHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            // CanExecuteSaveCommand reads these properties, so the save button is re-evaluated
            // whenever one changes.
            if (eventArgs.WasRaisedForProperty("IsDirty", "IsLocked", "ProcessName", "IsLatestVersion"))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }

            base.PropertyChangedHandler(sender, eventArgs);
        }

        /// <inheritdoc />
        protected override bool TryOpenBatch()
        {
            // When the owner model is newly added under version control, a batch is opened for it
            // and its persistence path is recorded as an addition; otherwise no batch is opened.
            if (ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition, OwnerModel).IsAdd)
            {
                BatchChangeManagementService.Current.OpenNewProcessOwnerBatch(OwnerModel, ProjectDefinition.Id);
                BatchChangeManagementService.Current.AddChange(OwnerModel.PersistencePathDetails.GetPersistencePath(), BatchFileChangeType.Add);
                return true;
            }

            return false;
        }

        private void SetProcessDefinition(IProcessDefinition processDefinition)
        {
            _processDefinition = processDefinition;
        }

        private void SelectAndStartEditNodeElement(ISelectableElement sender)
        {
            SelectedElement = sender;

            OnExecuteEditNodeCommand();
        }

        private void OnDiagramRemovedSelectedConnections(object sender, EventArgs eventArgs)
        {
            // Stale validation details would refer to connections that no longer exist.
            _connectionValidator.ResetLastValidationDetails();
        }

        private void OnEntitySaved(EntitySavedEventData eventData)
        {
            // A saved owner can change the namespace shown for the process.
            if (Equals(eventData.NewValue, OwnerModel))
            {
                OnPropertyChanged(nameof(Namespace));
            }

            if (ProcessDefinition.Classification.HasFlag(ProcessClassificationType.EventMappings | ProcessClassificationType.HeaderEvents))
            {
                if (ProcessDefinition.Owner is IViewDefinition viewDefinition)
                {
                    // Compares whether the old and new saved values each carry an event associated
                    // with the owning view.
                    var newEvent = eventData.NewValue.RetrieveAssociatedEvent(viewDefinition);
                    EventDefinition oldEvent = null;
                    if (eventData.OldValue != null)
                    {
                        oldEvent = eventData.OldValue.RetrieveAssociatedEvent(viewDefinition);
                    }

                    // read-only event mappings and header events are derived from their values, therefore need to be updated if these values change
                    if ((newEvent != null && oldEvent == null) || (newEvent == null && oldEvent != null))
                    {
                        _isProcessDirty = true; // set is dirty otherwise the process gets refreshed thus updating it again
                    }
                }
            }
        }

        private void ExecuteCreateNodeFromCreatePointCommand(CreateNodeRequest createNodeRequest)
        {
            if (createNodeRequest != null)
            {
                // A null request creates nothing, but the filter is still reset below.
                _processEditorFluidBuilder.CreateNewNodeFromNodeRequest(createNodeRequest);
            }

            // Clears the toolbox filter after each creation attempt.
            NodeFilterString = string.Empty;
        }

        private void ExecuteCreateNewConnectionCommand(ConnectionPointThumb incomingConnectionPointThumb)
        {
        }

        private bool CanExecuteCreateNodeFromCreatePointCommand(CreateNodeRequest arg)
        {
            return true;
        }

        private bool CanExecuteCreateNewConnectionCommand(ConnectionPointThumb arg)
        {
            return arg != null;
        }

        private void NotifyIfProcessAdded(IProcessDefinition processDefinition)
        {
            OnProcessAddedEvent?.Invoke(this, new ProcessAddedEventArgs(processDefinition));
        }

        private void NotifyIfProcessUpdated(IProcessDefinition definition)
        {
            OnProcessUpdatedEvent?.Invoke(this, new ProcessUpdatedEventArgs(definition));
        }

        private void OnExecuteEditNodeCommand()
        {
            EditNodeElement(SelectedElement);
        }

        private bool OnCanExecuteEditNodeCommand()
        {
            // Only process nodes that are not end nodes can be edited.
            return SelectedElement is IProcessNode node && !node.IsEnd;
        }

        private void OnExecuteNodeDragCompletedCommand()
        {
            if (SelectedElements != null)
            {
                // Only NestableNode instances are re-parented, using the drop position; layout
                // then runs and each node raises its orphan notification.
                var nestableNodes = SelectedElements.OfType<NestableNode>().Cast<INestableNode>().ToList();
                NodeNestingService.UpdateParents(DiagramModel, nestableNodes, CurrentMousePosition);
                new ProcessNodeLayoutManager(DiagramModel).LayoutNodes();
                foreach (var selectedNode in nestableNodes)
                {
                    selectedNode.RaiseIsOrphanChanged();
                }
            }

            // Change detection is raised even when nothing was selected.
            _changeMonitor.RaiseChangeDetectedEvent();
        }

        private void EditNodeElement(ISelectableElement element)
        {
            _nodeNavigationHelper.HandleMouseDoubleClick(element);
        }

        private void CtlNavigateNavigateFrom(ProcessNodeBase processNodeBase)
        {
            // An execute-process node needs both a model and a process property; its process's
            // implementations in the build context fill the menu list.
            if (processNodeBase is ExecuteProcessNode executeProcessNode && executeProcessNode.ModelDefinition != null
                                                                         && executeProcessNode.ProcessProperty != null)
            {
                // The list is cleared only when one of the two cases matches, so other node types
                // leave the previous entries in place.
                ProcessNavigationList.Clear();
                var processDefinition = executeProcessNode.ProcessProperty.ProcessDefinition;
                ProcessNavigationList.AddRange(ProcessDefinitionService.Current.FindProcessImplementations(processDefinition,
                    ProjectDefinition.BuildContext));
            }
            else if (processNodeBase is ScheduleEventNode scheduleEventNode && scheduleEventNode.EventSourceVariable != null
                                                                            && scheduleEventNode.EventSourceVariable.DataType
                                                                                is EntityTypeDefinitionAdapter)
            {
                ProcessNavigationList.Clear();
                var processDefinition = scheduleEventNode.ProcessProperty.ProcessDefinition;
                ProcessNavigationList.AddRange(ProcessDefinitionService.Current.FindProcessImplementations(processDefinition,
                    ProjectDefinition.BuildContext));
            }
        }

        private void OnNavigateFromMenuItemCommand(IProcessDefinition processDefinition)
        {
            ModelNavigationService.Current.Navigate(processDefinition, ProjectContext);
        }

        private void OnNavigateToProcessCommand(ProcessNodeBase processNodeBase)
        {
            _nodeNavigationHelper.HandleMouseDoubleClicked(processNodeBase);
        }

        private void OnNavigateToOwnerModelCommand()
        {
            ModelNavigationService.Current.Navigate(OwnerModel, OperatingContext);
        }

        private void OnExecuteToggleSearchMode()
        {
            IsInSearchMode = !IsInSearchMode;
        }

        private void OnExecuteEditServiceEndpoint()
        {
            using (WaitCursor.StartWait())
            {
                // The dialog receives this editor's ChangeMonitor and its ProcessDefinition, and a
                // committed change re-raises IsServiceEndpoint here.
                NavigationService.Current.NavigateTo<IProcessServiceEndpointEditorViewModel>(RegionNames.DialogRegion, editorViewModel =>
                {
                    editorViewModel.ChangeMonitor = ChangeMonitor;
                    editorViewModel.ProcessDefinition = ProcessDefinition;
                    AutoCleanupAction(() => editorViewModel.ChangesCommitted += OnExternalDataEditorChangesCommitted,
                        () => editorViewModel.ChangesCommitted -= OnExternalDataEditorChangesCommitted);
                });
            }
        }

        private void OnExternalDataEditorChangesCommitted(object sender, DataEditorEventArgs e)
        {
            OnPropertyChanged(nameof(IsServiceEndpoint));
        }

        private void OnExecuteSearch()
        {
            using (WaitCursor.StartWait())
            {
                // Each search starts from an empty result list and visits every process node in
                // the diagram with one visitor, whose collected results are added at the end.
                SearchResults.Clear();
                var visitor = new ProcessNodeExpressionSearchVisitor(SearchTerm);
                foreach (var processNode in DiagramModel.Nodes.OfType<IProcessNode>())
                {
                    processNode.Accept(visitor);
                }

                SearchResults.AddRange(visitor.Results);
            }
        }

        private bool OnCanExecuteSearch()
        {
            return SearchTerm.IsNotEmpty();
        }

        private void OnExecuteEditSearchResultNodeCommand(IProcessNode processNode)
        {
            // Selecting first means the edit command acts on the clicked search result.
            SelectedElement = processNode;
            OnExecuteEditNodeCommand();
        }

        /// <summary>
        /// Sets up the process definition being edited from the navigation parameters, creating a new one if it has not been saved yet.
        /// </summary>
        private void SetupNewProcessEditor(ProcessEditorNavigationParameters processNavigationParams)
        {
            // The same id is used to look up the stored process and to create a new one.
            var processId = processNavigationParams.ProcessId;

            // An owner already set is kept; otherwise it is found from the navigation parameters.
            if (OwnerModel == null)
            {
                OwnerModel = (IPropertiesProviderModelDefinition)ModelDefinitionServicesUtil.FindModelById(processNavigationParams.OwnerModelId);
            }

            _serialisedProcess = ProcessDefinitionService.Current.FindById(processId);
            // A stored process is edited as a clone, and the derived flag follows whether it has a
            // base.
            if (_serialisedProcess != null)
            {
                LibraryDefinition = _serialisedProcess.LibraryDefinition;

                SetProcessDefinition((IProcessDefinition) _serialisedProcess.Clone());
                IsProcessDerived = ProcessDefinition.BaseProcessDefinition != null;
            }
            else
            {
                LibraryDefinition = OwnerModel.LibraryDefinition;
                // A forward process id means a correction process built from that forward process
                // and the requested correction type.
                if (processNavigationParams.ForwardProcessId != null)
                {
                    // correction process
                    var forwardProcessDefinition = ProcessDefinitionService.Current.FindById(processNavigationParams.ForwardProcessId);
                    var correctionProcessDefinition = new CorrectionProcessDefinition(processId, forwardProcessDefinition, processNavigationParams.CorrectionType);

                    SetProcessDefinition(correctionProcessDefinition);
                    // Correction processes need their inherited variables built at creation.
                    ProcessDefinition.RefreshInheritedVariables();
                }
                else
                {
                    SetProcessDefinition(new ProcessDefinition(null, processId, LibraryDefinition.LibraryDco, OwnerModel));
                }

                ProcessDefinition.RetrieveProcessModel();
                ProcessDefinition.Owner = OwnerModel;
                // Marks the process as unsaved, which stops InitializeModel from reloading over
                // it.
                HasNeverBeenSaved = true;
            }

            // Both branches end here, so the helper always sees the final definition.
            _processEditorHelper = new ProcessEditorHelper(ProjectDefinition, OperatingContext, ProcessDefinition, processNavigationParams.CanRename);
        }

        private void DisableDebuggingIfRequired(bool debuggingEnabled)
        {
            var buildMode = MiriRa.Configuration.Settings.Current.UserSettings.BuildMode;
            // The prompt appears only when debugging is being switched on while the build mode is
            // Release; a confirmation switches the user setting to Debug.
            if (ProcessDefinition.IsDebuggingEnabled != debuggingEnabled && debuggingEnabled && buildMode == ProjectBuildMode.Release)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, "Debugging is not currently enabled for this project",
                    "Do you want to enable it?", confirmationResult =>
                    {
                        if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                        {
                            MiriRa.Configuration.Settings.Current.UserSettings.SetBuildMode(ProjectBuildMode.Debug);
                        }
                    });
            }
        }

        /// <summary>
        /// Updates the nodes of the process model to keep their parents in sync with their children
        /// </summary>
        private void CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first added item is examined; nodes added during a paste are not
            // re-parented by the mouse position, but every addition raises change detection.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (!ProcessEditorClipboardManager.IsPasting)
                {
                    if (e.NewItems[0] is INestableNode nestableNode)
                    {
                        NodeNestingService.UpdateParent(DiagramModel, nestableNode, CurrentMousePosition, true);
                    }
                }

                _changeMonitor.RaiseChangeDetectedEvent();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only removing a parent node matters: each of its children is re-parented from
                // its own location without updating connections, then the layout is rerun.
                if (e.OldItems[0] is IParentNode oldParentNode)
                {
                    var containedNodes = DiagramModel.Nodes.Cast<object>().OfType<INestableNode>().Where(currentNode => currentNode.Parent == oldParentNode).ToList();
                    foreach (var nestableNode in containedNodes)
                    {
                        NodeNestingService.UpdateParent(DiagramModel, nestableNode, nestableNode.Bounds.Location, updateConnections: false);
                    }

                    var nodeLayoutManager = new ProcessNodeLayoutManager(_diagramModel);
                    nodeLayoutManager.LayoutNodes();
                }
            }
        }

        /// <summary>
        /// Adds the local implementations of the processes which inherit the given definition to the navigation list
        /// </summary>
        private void UpdateProcessesInheritingTheCurrentProcessDefinition(IProcessDefinition processDefinition)
        {
            var childProcesses = ProcessDefinitionService.Current.FindDescendants(processDefinition, ProjectDefinition.BuildContext, true).ToList();
            foreach (var childProcess in childProcesses)
            {
                var entity = EntityDefinitionService.Current.RetrieveDefinitions(ProjectDefinition.BuildContext)
                    .FirstOrDefault(entityDefinition => entityDefinition.ProcessProperties.Any(behavior => IsLocalImplementationOf(childProcess, behavior)));
                if (entity != null)
                {
                    var behavior = entity.ProcessProperties
                        .First(processProperty => IsLocalImplementationOf(childProcess, processProperty));
                    ProcessNavigationList.Add(behavior.ProcessDefinition);
                }
            }
        }

        private bool IsLocalImplementationOf(IProcessDefinition processDefinition, ProcessEntityDefinitionProperty behavior)
        {
            return behavior.ProcessDefinition.Equals(processDefinition) && !behavior.IsSignatureProvider
                                                                        && behavior.IsLocalImplementation;
        }

        /// <summary>
        /// Returns true if the process or its owner has changed since the last refresh
        /// </summary>
        private bool ProcessStateIsInValid()
        {
            // Example: with a recorded service timestamp of 100 and a current one of 120, this is
            // true even without local flags; equal timestamps and a clear flag give false.
            return _isProcessDirty || _lastKnownProcessDefinitionUpdateTimestamp < ProcessDefinitionService.Current.LastUpdateTimestamp
                                   || _lastProcessModelRefresh < GetLastRefreshTimestamp();
        }

        private void UpdateInputOutputVariables()
        {
            // The handler is moved from the old node collection to the new one, so collection
            // events come only from the diagram being shown.
            if (DiagramModel != null)
            {
                ((INotifyCollectionChanged) DiagramModel.Nodes).CollectionChanged -= CollectionChangedHandler;
            }

            // Assigning through the property runs its setter, which replaces the fluid builder and
            // hooks the connection remover.
            DiagramModel = ProcessDefinition.RetrieveProcessModel();
            ((INotifyCollectionChanged) DiagramModel.Nodes).CollectionChanged += CollectionChangedHandler;
            DiagramContext.ProcessDefinition = ProcessDefinition;
            // Only correction processes push their variables to the diagram context here; others
            // get them through BaseProcess or setup.
            if (IsCorrectionProcess)
            {
                DiagramContext.UpdateInputOutputVariables(ProcessDefinition.RetrieveInputOutputVariables());
            }
        }

        /// <summary>
        /// Returns the most recent timestamp of when the owner model of the process was saved
        /// </summary>
        private long GetLastRefreshTimestamp()
        {
            // Stays 0 if no model service handles the owner's model type, since the callback then
            // never assigns it.
            long result = 0;
            ModelDefinitionServicesUtil.ForModelType(OwnerModel.ModelType,
                modelDefinitionService => result = modelDefinitionService.RetrieveLastUpdateTimestampForModel(OwnerModel));
            return result;
        }

        /// <summary>
        /// Refreshes the input and output variables of the process model for user interface initialization processes
        /// </summary>
        private void RefreshInputOutputVariablesIfRequired()
        {
            // Only UI initialization processes need their variables refreshed after an owner
            // change.
            var requiresRefreshForVariables = ProcessDefinition.Classification.IsUiInitializationProcess();
            if (requiresRefreshForVariables)
            {
                var diagramContext = ProcessDefinition.RetrieveProcessModel().DiagramContext;
                diagramContext.RefreshInputOutputVariables();
            }
        }
    }
}
