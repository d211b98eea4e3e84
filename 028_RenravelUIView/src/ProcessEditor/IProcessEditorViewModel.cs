namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;

    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Entity;
    using MiriRa.Process;

    using Mindscape.WpfDiagramming.Foundation;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the process diagram editor view
    /// </summary>
    public interface IProcessEditorViewModel : IEditorViewModel, IAcceptsParameters<ProcessEditorNavigationParameters>, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets or sets the post-constructor initialization action 
        /// </summary>
        Action AdditionalInitializationAction { get; set; }

        /// <summary>
        /// Gets or sets the base process
        /// </summary>
        IProcessDefinition BaseProcess { get; set; }

        /// <summary>
        /// Gets the change monitor
        /// </summary>
        ChangeMonitor ChangeMonitor { get; }

        /// <summary>
        /// Gets or sets the command to create a new connection on the process diagram 
        /// </summary>
        DelegateCommand<ConnectionPointThumb> CreateNewConnectionCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to create new process node from the diagram's create point
        /// </summary>
        DelegateCommand<CreateNodeRequest> CreateNodeFromCreatePointCommand { get; set; }

        /// <summary>
        /// Gets or sets the current mouse position
        /// </summary>
        Point CurrentMousePosition { get; set; }

        /// <summary>
        /// Gets or sets the diagram model
        /// </summary>
        IProcessDiagramModel DiagramModel { get; set; }

        /// <summary>
        /// Gets or sets the command to edit the selected node
        /// </summary>
        DelegateCommand EditNodeCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether this process is a reversal
        /// </summary>
        bool IsReversal { get; }

        /// <summary>
        /// Gets or sets the command to navigate
        /// </summary>
        DelegateCommand<ProcessNodeBase> NavigateCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to navigate to another process
        /// </summary>
        DelegateCommand<IProcessDefinition> NavigateFromMenuItemCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to navigate to the specified process
        /// </summary>
        DelegateCommand<ProcessNodeBase> NavigateToProcessCommand { get; set; }

        /// <summary>
        /// Gets or sets the node drag completed event command
        /// </summary>
        DelegateCommand NodeDragCompletedCommand { get; set; }

        /// <summary>
        /// Gets the owner of the process
        /// </summary>
        IPropertiesProviderModelDefinition OwnerModel { get; }

        /// <summary>
        /// Gets or sets the process
        /// </summary>
        IProcessDefinition ProcessDefinition { get; set; }

        /// <summary>
        /// Gets or sets the name of the process being edited
        /// </summary>
        string ProcessName { get; set; }

        /// <summary>
        /// Gets the list of children processes 
        /// </summary>
        ObservableCollection<IProcessDefinition> ProcessNavigationList { get; }

        /// <summary>
        /// Gets or sets the refresh view port command
        /// </summary>
        DelegateCommand RefreshViewPortCommand { get; set; }

        /// <summary>
        /// Gets or sets the scroll into view command
        /// </summary>
        DelegateCommand<IProcessNode> ScrollIntoViewCommand { get; set; }

        /// <summary>
        /// Gets or sets the edit search result node command.
        /// </summary>
        DelegateCommand<IProcessNode> EditSearchResultNodeCommand { get; set; }

        /// <summary>
        /// Gets the search command.
        /// </summary>
        DelegateCommand SearchCommand { get; }

        /// <summary>
        /// Gets or sets the selected elements
        /// </summary>
        IEnumerable<ISelectableElement> SelectedElements { get; set; }

        /// <summary>
        /// Gets or sets the refresh node events command
        /// </summary>
        DelegateCommand RefreshNodeEventsCommand { get; set; }

        /// <summary>
        /// Copies all of the selected nodes
        /// </summary>
        void CopySelectedNodes();

        /// <summary>
        /// Handles a an external request to edit a given process node
        /// </summary>
        /// <param name="processNode"> The node. </param>
        void ExternalNodeEditRequest(IProcessNode processNode);
        
        /// <summary>
        /// Pastes the nodes to the diagram and returns the created nodes.
        /// </summary>
        /// <returns> The list of nodes. </returns>
        List<ISelectableElement> PasteNodes();

        /// <summary>
        /// Raise the change detected event
        /// </summary>
        void RaiseChangeDetectedEvent();
        /// <summary>
        /// Using the model definition create the list of available nodes
        /// </summary>
        void RefreshAvailableNodes();

        /// <summary>
        /// Event triggered when a new process is added
        /// </summary>
        event EventHandler<ProcessAddedEventArgs> OnProcessAddedEvent;

        /// <summary>
        /// Event triggered when a process is changed
        /// </summary>
        event EventHandler<ProcessUpdatedEventArgs> OnProcessUpdatedEvent;
    }
}
