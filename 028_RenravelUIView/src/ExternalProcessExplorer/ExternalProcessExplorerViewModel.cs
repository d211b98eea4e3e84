/*
 * Shows one external process as a root node, with the processes that call it as collapsed nodes
 * linked to it on its left. InitializeModel reads the external process id from the navigation
 * parameters and subscribes to this object's own PropertyChanged. On first load, PopulateDiagram
 * looks up the definition, adds the root, adds one node and one connection per distinct caller,
 * marks the view model initialized and runs the layout. After that first fill, each
 * PropertyChanged raised for DiagramModel fills the new model again. IsNavigationTarget matches a
 * navigation request to this instance by that same id.
 */
using System;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using Renravel.UI.View.ProcessExplorer;
using Mindscape.WpfDiagramming;
using Prism.Commands;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace Renravel.UI.View.ExternalProcessExplorer
{
    /// <summary>The view model for the external process diagram.</summary>
    public class ExternalProcessExplorerViewModel : ProcessCallableDiagramViewModel<CallableModelHierarchicalNode>, IExternalProcessExplorerViewModel
    {
        /// <summary>Gets the project definition.</summary>
        /// <value>The project definition.</value>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        /// <summary>Gets or sets the library definition.</summary>
        /// <value>The library definition.</value>
        public ILibraryDefinition LibraryDefinition
        {
            get => libraryDefinition;
            // Only PopulateDiagram sets this, copying the library of the looked-up external
            // process.
            private set
            {
                // An equal value returns before either notification, so listeners see neither
                // PropertyChanging nor PropertyChanged.
                if (Equals(libraryDefinition, value))
                {
                    return;
                }

                // Raised before the field changes, so listeners can still read the old value.
                OnPropertyChanging(nameof(LibraryDefinition));
                libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        /// <summary>Gets or sets the navigate to process command.</summary>
        /// <value>The navigate to process command.</value>
        public DelegateCommand<CallableModelHierarchicalNode> NavigateToModelCommand
        {
            get => navigateToModelCommand;
            set
            {
                OnPropertyChanging(nameof(NavigateToModelCommand));
                if (Equals(NavigateToModelCommand, value))
                {
                    return;
                }

                navigateToModelCommand = value;
                OnPropertyChanged(nameof(NavigateToModelCommand));
            }
        }

        /// <summary>Initializes a new instance of the <see cref="ExternalProcessExplorerViewModel" /> class.</summary>
        /// <param name="view">The view.</param>
        public ExternalProcessExplorerViewModel(IExternalProcessExplorerView view) : base(view)
        {
        }

        /// <summary>Initializes the PropertyChanged event handlers.</summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            // Stored for later: PopulateDiagram looks the process up by this id, and
            // IsNavigationTarget compares against it.
            ExternalProcessExplorerNavigationParameters parametersObject = new ExternalProcessExplorerNavigationParameters(navigationContext.Parameters);
            externalProcessId = parametersObject.ExternalProcessId;

            // The handler and its removal are passed together, so the unsubscribe stays paired
            // with the subscribe; the handler is what repopulates the diagram when DiagramModel is
            // replaced.
            AutoCleanupAction(
                () => { PropertyChanged += OnViewModelPropertyChanged; },
                () => { PropertyChanged -= OnViewModelPropertyChanged; }
            );
        }

        /// <summary>Called when view loaded.</summary>
        protected override void OnViewInitiallyLoaded()
        {
            // Guards against filling the diagram twice; once the flag is set, only the
            // DiagramModel change handler repopulates.
            if (!ViewModelInitialized)
            {
                // Disposing at the end of the using block clears the wait cursor even if
                // PopulateDiagram throws.
                using (Infrastructure.UserInterface.WaitCursor.StartWait())
                {
                    PopulateDiagram();
                }
            }
        }

        /// <summary>Configures the commands.</summary>
        protected override void ConfigureCommands()
        {
            // Base commands are configured first, then this view's navigation command is added.
            base.ConfigureCommands();
            NavigateToModelCommand = new DelegateCommand<CallableModelHierarchicalNode>(NavigateToModelCommandExecuteMethod);
        }

        /// <summary>Determines whether the specified navigation context is a navigation target.</summary>
        /// <param name="navigationContext">The navigation context.</param>
        /// <returns><c>true</c> if the specified navigation context is a navigation target; otherwise, <c>false</c>.</returns>
        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            ExternalProcessExplorerNavigationParameters parametersObject = new ExternalProcessExplorerNavigationParameters(navigationContext.Parameters);
            // True only when the requested external process id equals the one this instance was
            // built for.
            return externalProcessId == parametersObject.ExternalProcessId;
        }

        /// <summary>Sorts the nodes.</summary>
        /// <param name="unsortedNodes">The unsorted nodes.</param>
        /// <returns>The sorted nodes.</returns>
        protected override IEnumerable<CallableModelHierarchicalNode> SortNodes(IEnumerable<CallableModelHierarchicalNode> unsortedNodes) => unsortedNodes.OrderBy(n => n.ModelNamespace).ThenBy(n => n.ModelName);

        /// <summary>Applies the layout algorithm with the default values.</summary>
        protected override void ApplyLayoutAlgorithm()
        {
            // Runs on whatever DiagramModel currently holds, so it must come after the nodes and
            // connections are added.
            LayoutAlgorithm.Run(DiagramModel);
        }

        /// <summary>Configures the layout algorithm.</summary>
        protected override void ConfigureLayoutAlgorithm()
        {
            // Sibling nodes are ordered by SortNodes, namespace first and then name: a model "Z"
            // in namespace "A" comes before a model "B" in namespace "C".
            LayoutAlgorithm = new CallableModelCallGraphLayoutAlgorithm<CallableModelHierarchicalNode>(
                ProcessHierarchyNodeWidth,
                ProcessHierarchyNodeHeight,
                ProcessHierarchyNodeHorizontalSpacing,
                ProcessHierarchyNodeVerticalSpacing
            )
            {
                SortNodesFunction = SortNodes
            };
        }

        /// <summary>Populates the diagram with the external process and its calling processes.</summary>
        private void PopulateDiagram()
        {
            // The id was captured in InitializeModel; the result is dereferenced immediately.
            IExternalProcessDefinition baseExternalProcess = ExternalProcessDefinitionService.Current.FindById(externalProcessId);
            LibraryDefinition = baseExternalProcess.LibraryDefinition;

            // Only the root gets explicit bounds here; the caller nodes are positioned by the
            // layout run at the end.
            ExternalProcessHierarchicalNode baseExternalProcessHierarchicalNode = new ExternalProcessHierarchicalNode(baseExternalProcess)
            {
                CollapseCommand = ToggleCollapseNodeCommand,
                DirectionOfCall = DirectionOfCall.Root,
                Bounds = DetermineRootNodeBounds()
            };
            DiagramModel.Nodes.Add(baseExternalProcessHierarchicalNode);

            // Distinct collapses repeated callers, so callers [P1, P2, P1] give two nodes and two
            // connections, not three.
            foreach (IProcessDefinition callingProcess in baseExternalProcessHierarchicalNode.CallingProcesses.Distinct())
            {
                // Each caller starts collapsed and gets an empty list for its own callers;
                // AddConnectedNodes and HideDescendants are handed to the node as callbacks.
                ProcessHierarchicalNode callingProcessHierarchicalNode = new ProcessHierarchicalNode(
                    callingProcess,
                    Enumerable.Empty<IProcessDefinition>(),
                    AddConnectedNodes,
                    HideDescendants,
                    ProcessHierarchyNodeWidth,
                    ProcessHierarchyNodeHeight
                )
                {
                    CollapseCommand = ToggleCollapseNodeCommand,
                    DirectionOfCall = DirectionOfCall.Ancestor,
                    IsCollapsed = true,
                };
                DiagramModel.Nodes.Add(callingProcessHierarchicalNode);

                // The connection goes from the caller's right point to the root's left point,
                // which places callers on the left of the root.
                HierarchicalNodeConnection callingProcessConnection = new HierarchicalNodeConnection(callingProcessHierarchicalNode.RightConnectionPoint,
                    baseExternalProcessHierarchicalNode.LeftConnectionPoint);
                DiagramModel.Connections.Add(callingProcessConnection);
            }

            // Set after the nodes are added and before layout; from here on, a DiagramModel change
            // triggers a refill.
            ViewModelInitialized = true;
            ApplyLayoutAlgorithm();
        }

        private void NavigateToModelCommandExecuteMethod(CallableModelHierarchicalNode node)
        {
            // Opens the clicked node's current model definition within this view model's
            // OperatingContext.
            ModelNavigationService.Current.Navigate(node.CurrentModelDefinition, OperatingContext);
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both conditions must hold, so a DiagramModel change before the first fill is ignored
            // and OnViewInitiallyLoaded does that first fill.
            if (e.WasRaisedForProperty(nameof(DiagramModel)) && ViewModelInitialized)
            {
                // Fills the newly assigned model; nodes in the previous model are not touched
                // here.
                PopulateDiagram();
            }
        }

        private Renravel.Common.Identifiers.Identifier externalProcessId;
        /// <summary>
        /// Starts false, becomes true after the first PopulateDiagram, and is never reset.
        /// </summary>
        private bool ViewModelInitialized;
        private ILibraryDefinition libraryDefinition;
        private DelegateCommand<CallableModelHierarchicalNode> navigateToModelCommand;
    }
}
