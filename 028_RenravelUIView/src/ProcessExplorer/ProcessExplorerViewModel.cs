/*
 * View model for the process behaviour diagram. It reads the process id from navigation and builds
 * the diagram on first load. It lays out the diagram with the call-graph algorithm.
 * InitializeModel must run first, since it stores the id and hooks the self-change handler. On the
 * first view load, OnViewInitiallyLoaded builds a root node and asks it to fill in its connected
 * nodes. If DiagramModel is replaced after that first build, the handler rebuilds the diagram on
 * the new model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.Process;
using MiriRa.Common;
using Prism.Events;
using Prism.Regions;
using System.ComponentModel;

namespace Renravel.UI.View.ProcessExplorer
{
  public class ProcessExplorerViewModel : ProcessCallableDiagramViewModel<ProcessHierarchicalNode>, IProcessExplorerViewModel, IAcceptsParameters<ProcessExplorerNavigationParameters>
  {
    /// <summary>
    /// Set once the diagram has been built. It stops a repeated initial load from building the
    /// diagram twice, and it lets DiagramModel replacements trigger a rebuild.
    /// </summary>
    private bool contentInitialized;
    private Identifier processIdentifier;
    private ILibraryDefinition libraryDefinition;
    
    /// <summary>
    /// The process is looked up by id on every read, so the title follows renames.
    /// </summary>
    public override string Title => $"Behavior Diagram - {ProcessDefinitionService.Current.FindById(processIdentifier).Name}";

    public IProjectDefinition ProjectDefinition => global::MiriRa.Project.ProjectDefinition.Current;
    public ILibraryDefinition LibraryDefinition
    {
      get => libraryDefinition;
      private set
      {
        if (Equals(libraryDefinition, value))
        {
          return;
        }
        OnPropertyChanging();
        libraryDefinition = value;
        OnPropertyChanged();
      }
    }

    public ProcessExplorerViewModel(IProcessExplorerView view) : base(view)
    {
    }

    public override void InitializeModel(NavigationContext navigationContext)
    {
      var parameters = new ProcessExplorerNavigationParameters(navigationContext.Parameters);

      processIdentifier = parameters.ProcessId; 
      
      // BindNamespaces and UnbindNamespaces are handed over as a pair, so the self-change
      // subscription is removed together with its subscription.
      AutoCleanupAction(BindNamespaces, UnbindNamespaces);
    }

    protected override void OnViewInitiallyLoaded()
    {
      if (contentInitialized)
      {
        return;
      }

      // The wait cursor stays up only while the diagram is being built.
      using (Infrastructure.UserInterface.WaitCursor.StartWait())
      {
        InitializeDiagram(processIdentifier);
      }
    }

    protected override IEnumerable<ProcessHierarchicalNode> SortNodes(IEnumerable<ProcessHierarchicalNode> unsortedNodes)
    {
      // Hidden nodes are dropped, and the rest are ordered alphabetically by model name. The
      // layout uses this through SortNodesFunction.
      return unsortedNodes.Where(node => node.IsVisible).OrderBy(node => node.ModelName);
    }

    protected override void ApplyLayoutAlgorithm()
    {
      LayoutAlgorithm.Run(DiagramModel);
    }

    protected override void ConfigureLayoutAlgorithm()
    {
      LayoutAlgorithm = new CallableModelCallGraphLayoutAlgorithm<ProcessHierarchicalNode>(ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight, ProcessHierarchyNodeHorizontalSpacing, ProcessHierarchyNodeVerticalSpacing){SortNodesFunction = SortNodes};
    }

    private void InitializeDiagram(Identifier processId)
    {
      var rootProcess = ProcessDefinitionService.Current.FindById(processId);
      LibraryDefinition = rootProcess.LibraryDefinition;

      // The root starts with an empty sequence of process definitions and is marked Root, which
      // the layout needs to find it. Its bounds are the anchor from which every other column and
      // row is measured.
      var rootNode = new ProcessHierarchicalNode(rootProcess, Enumerable.Empty<IProcessDefinition>(), AddConnectedNodes, HideDescendants, ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight) { CollapseCommand = ToggleCollapseNodeCommand, DirectionOfCall = DirectionOfCall.Root, Bounds = DetermineRootNodeBounds() };
      
      // The root is added to the model before its connected nodes are built.
      DiagramModel.Nodes.Add(rootNode);
      rootNode.UpdateConnectedNodes(true);

      contentInitialized = true;
    }
    
    #region Property Changed Handlers

    private void OnSelfPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Rebuilds only after the first build has happened. Before that, OnViewInitiallyLoaded does
      // the building, so a DiagramModel change does not build it twice.
      if (args.WasRaisedForProperty(nameof(DiagramModel)) && contentInitialized)
      {
        InitializeDiagram(processIdentifier);
      }
    }
    #endregion
    #region Register/Unregister Handlers

    private void BindNamespaces()
    {
      PropertyChanged += OnSelfPropertyChanged;
    }

    private void UnbindNamespaces()
    {
      PropertyChanged -= OnSelfPropertyChanged;
    }

    #endregion
  }
}
