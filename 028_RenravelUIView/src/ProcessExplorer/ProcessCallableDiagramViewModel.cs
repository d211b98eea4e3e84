/*
 * Builds and maintains a left-to-right diagram of which processes call which, centred on a root
 * process node. Expanding a node asks GetConnectedNodes for the processes it calls (descendants)
 * or that call it (ancestors), adds them with connections and runs the layout again; the visited
 * list makes a later expansion of the same node and implementation re-show the existing nodes
 * instead of adding duplicates. Collapsing and expanding switch node and connection visibility
 * recursively through ConnectedNodes, one direction at a time. After each toggle, the viewport is
 * shifted horizontally so the toggled node keeps its on-screen position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using Renravel.UI.View.Diagramming;
using Prism.Commands;

namespace Renravel.UI.View.ProcessExplorer
{
   public abstract class ProcessCallableDiagramViewModel<TNodeType> : HierarchicalDiagramViewModel<TNodeType>
      where TNodeType : CallableModelHierarchicalNode
   {
      private DelegateCommand<ProcessHierarchicalNode> m_NavigateToProcessCommand;
      /// <summary>
      /// Compound identifiers of (node id, implementation definition id) pairs whose connected
      /// nodes have already been added to the diagram; entries are only ever added here.
      /// </summary>
      private readonly List<Identifier> m_VisitedLinkIdentifiers;
      private readonly double m_ProcessHierarchyNodeHeight;
      private readonly double m_ProcessHierarchyNodeHorizontalSpacing;
      private readonly double m_ProcessHierarchyNodeWidth;
      private readonly double m_ProcessHierarchyNodeVerticalSpacing;

      protected ProcessCallableDiagramViewModel(IView view) : base(view)
      {
         m_ProcessHierarchyNodeHeight = Convert.ToDouble(Application.Current.Resources["ProcessExplorerNodeHeight"]);
         m_ProcessHierarchyNodeHorizontalSpacing = Convert.ToDouble(Application.Current.Resources["ProcessExplorerNodeHorizontalSpacing"]);
         m_ProcessHierarchyNodeVerticalSpacing = Convert.ToDouble(Application.Current.Resources["ProcessExplorerNodeVerticalSpacing"]);
         m_ProcessHierarchyNodeWidth = Convert.ToDouble(Application.Current.Resources["ProcessExplorerNodeWidth"]);
         m_VisitedLinkIdentifiers = new List<Identifier>();
      }
      
      public DelegateCommand<ProcessHierarchicalNode> NavigateToProcessCommand
      {
         get => m_NavigateToProcessCommand;
         protected set
         {
            OnPropertyChanging(nameof(NavigateToProcessCommand));

            if (Equals(NavigateToProcessCommand, value))
            {
               return;
            }

            m_NavigateToProcessCommand = value;

            OnPropertyChanged(nameof(NavigateToProcessCommand));
         }
      }

      protected double ProcessHierarchyNodeHeight => m_ProcessHierarchyNodeHeight;

      protected double ProcessHierarchyNodeHorizontalSpacing => m_ProcessHierarchyNodeHorizontalSpacing;

      protected double ProcessHierarchyNodeWidth => m_ProcessHierarchyNodeWidth;

      protected double ProcessHierarchyNodeVerticalSpacing => m_ProcessHierarchyNodeVerticalSpacing;

      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();

         // Navigates to the definition of the chosen implementation when one is selected,
         // otherwise to the node's own definition.
         NavigateToProcessCommand = new DelegateCommand<ProcessHierarchicalNode>(o =>
         {
            var definition = o.SelectedImplementation != null ? o.SelectedImplementation.ProcessDefinition : o.ProcessDefinition;
            ModelNavigationService.Current.Navigate(definition, OperatingContext);
         },
         o => !o.HasMultipleImplementations || o.SelectedImplementation != null);
      }

      protected Rect DetermineRootNodeBounds()
      {
         // Centres a node-sized rectangle in the viewport: for an 800x600 viewport and a 200x60
         // node, the rectangle is at (300, 270) with size 200x60.
         var viewPort = DiagramModel.GetViewPortFunction();
         return new Rect(viewPort.Width / 2 - ProcessHierarchyNodeWidth / 2, viewPort.Height / 2 - ProcessHierarchyNodeHeight / 2,
            ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight);
      }

      protected void AddConnectedNodes(ProcessHierarchicalNode parentNode, bool isCollapsed)
      {
         // The key pairs the node with its current implementation, so choosing another
         // implementation for the same node counts as a new expansion.
         var relationship = new CompoundIdentifier(parentNode.Id, parentNode.ImplementationProcessDefinition.Id);
         if (m_VisitedLinkIdentifiers.Contains(relationship))
         {
            // On a repeat expansion the nodes already exist, so they are only made visible again,
            // subject to CanShowNode and each child's collapsed state.
            ToggleDescendantVisibility(parentNode, true);
         }
         else
         {
            foreach (var calledNode in GetConnectedNodes(parentNode))
            {
               // New nodes take the caller's collapsed flag, so they start collapsed or expanded
               // as requested.
               calledNode.IsCollapsed = isCollapsed;
               DiagramModel.Nodes.Add(calledNode);

               // Connections always run from caller to callee. A callee hangs off the parent's
               // right side, and a caller's right side feeds into the parent's left side.
               // GetConnectedNodes only produces Descendant or Ancestor nodes, so the throw guards
               // against any other direction.
               switch (calledNode.DirectionOfCall)
               {
                  case DirectionOfCall.Descendant:
                     DiagramModel.Connections.Add(new HierarchicalNodeConnection(parentNode.RightConnectionPoint, calledNode.LeftConnectionPoint));
                     break;
                  case DirectionOfCall.Ancestor:
                     DiagramModel.Connections.Add(new HierarchicalNodeConnection(calledNode.RightConnectionPoint, parentNode.LeftConnectionPoint));
                     break;
                  default:
                     throw new ArgumentOutOfRangeException();
               }
            }

            // Recorded only after every node and connection is added, so the next call for this
            // pair takes the re-show branch.
            m_VisitedLinkIdentifiers.Add(relationship);
         }

         // Layout runs in both branches, because either new nodes were added or visibility
         // changed.
         ApplyLayoutAlgorithm();
      }

      protected void HideDescendants(ProcessHierarchicalNode parentNode)
      {
         ToggleDescendantVisibility(parentNode, false);
      }

      /// <summary>
      /// Root nodes get both callees and callers. Descendant nodes get only callees, and Ancestor
      /// nodes only callers, so each branch keeps growing away from the root. With no current
      /// project the result is empty.
      /// </summary>
      protected List<ProcessHierarchicalNode> GetConnectedNodes(ProcessHierarchicalNode processHierarchicalNode)
      {
         var nodes = new List<ProcessHierarchicalNode>();

         if(ProjectDefinition.Current == null)
         {
            return nodes;
         }

         if (processHierarchicalNode.DirectionOfCall == DirectionOfCall.Root ||
             processHierarchicalNode.DirectionOfCall == DirectionOfCall.Descendant)
         {
            // Callees are listed only when the node has an implementation definition to read them
            // from.
            if (processHierarchicalNode.ImplementationProcessDefinition != null)
            {
               foreach (var calledProcess in processHierarchicalNode.CalledProcesses)
               {
                  var calledProcessImplementations = ProcessDefinitionService.Current
                     .FindProcessImplementations(calledProcess, ProjectDefinition.Current.BuildContext).ToList();
                  // The implementation list always includes the called process itself, even when
                  // the service does not return it.
                  if (!calledProcessImplementations.Contains(calledProcess))
                  {
                     calledProcessImplementations.Add(calledProcess);
                  }

                  nodes.Add(new ProcessHierarchicalNode(calledProcess, calledProcessImplementations, AddConnectedNodes,
                     HideDescendants, ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight)
                  {
                     CollapseCommand = ToggleCollapseNodeCommand, 
                     DirectionOfCall = DirectionOfCall.Descendant,
                     SelectImplementationCommand = new DelegateCommand<ProcessMenuItem>(o =>
                     {
                        o.ProcessHierarchicalNode.SelectedImplementation = o;
                        // Picking an implementation can change whether navigation is allowed, so
                        // the command re-evaluates its enabled state.
                        NavigateToProcessCommand.RaiseCanExecuteChanged();
                     })
                  });
               }
            }
         }

         if (processHierarchicalNode.DirectionOfCall == DirectionOfCall.Root ||
             processHierarchicalNode.DirectionOfCall == DirectionOfCall.Ancestor)
         {
            foreach (var callingProcess in processHierarchicalNode.CallingProcesses)
            {
               var callingProcessImplementations = ProcessDefinitionService.Current
                  .FindProcessImplementations(callingProcess, ProjectDefinition.Current.BuildContext).ToList();
               // Same rule as for callees: the calling process is kept among its own
               // implementations.
               if (!callingProcessImplementations.Contains(callingProcess))
               {
                  callingProcessImplementations.Add(callingProcess);
               }

               nodes.Add(new ProcessHierarchicalNode(callingProcess, callingProcessImplementations, AddConnectedNodes,
                  HideDescendants, ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight)
               {
                  CollapseCommand = ToggleCollapseNodeCommand, 
                  DirectionOfCall = DirectionOfCall.Ancestor,
                  SelectImplementationCommand = new DelegateCommand<ProcessMenuItem>(o =>
                  {
                     o.ProcessHierarchicalNode.SelectedImplementation = o;
                     NavigateToProcessCommand.RaiseCanExecuteChanged();
                  })
               });
            }
         }

         return nodes;
      }

      /// <summary>
      /// Only Descendant neighbours are walked. Each one that is in the diagram is shown or hidden
      /// together with its incoming connection, and then its own descendants are processed.
      /// </summary>
      protected void ToggleDescendantVisibility(CallableModelHierarchicalNode node, bool isVisible)
      {
         foreach (var processHierarchicalNode in node.ConnectedNodes.Where(processHierarchicalNode => processHierarchicalNode.DirectionOfCall == DirectionOfCall.Descendant))
         {
            var sourceNode = DiagramModel.Nodes.OfType<ProcessHierarchicalNode>().FirstOrDefault(hierarchicalNode => hierarchicalNode == processHierarchicalNode);
            if (sourceNode == null)
            {
               continue;
            }

            // When showing, a node whose connected caller does not call its process stays hidden,
            // and its subtree is skipped as well.
            if (isVisible && !CanShowNode(sourceNode))
            {
               continue;
            }

            sourceNode.IsVisible = isVisible;

            foreach (HierarchicalNodeConnectionPoint point in processHierarchicalNode.ConnectionPoints)
            {
               // Selects connections that end at this node, which is the link from its parent.
               var links = point.Connections.Where(currentConnection => currentConnection.ToConnectionPoint.Connectable == sourceNode);
               foreach (var connection in links)
               {
                  var connectionLink = DiagramModel.Connections.OfType<HierarchicalNodeConnection>().FirstOrDefault(nodeConnection => nodeConnection == connection);
                  if (connectionLink != null)
                  {
                     connectionLink.IsVisible = isVisible;
                  }
               }
            }

            // A collapsed child passes false, so its subtree stays hidden while the child itself
            // is shown. When hiding, false is passed all the way down.
            ToggleDescendantVisibility(processHierarchicalNode, isVisible && !processHierarchicalNode.IsCollapsed);
         }
      }

      protected override void ToggleCollapseNode(HierarchicalNode node)
      {
         var hierarchicalNode = node as ProcessHierarchicalNode;
         // Connected nodes that are still pending are created first, so that expanding has nodes
         // to reveal.
         if (hierarchicalNode != null && hierarchicalNode.ConnectedNodesCreationPending)
         {
            hierarchicalNode.UpdateConnectedNodes(true);
         }

         node.IsCollapsed = !node.IsCollapsed;

         //Store relative bounds to re-locate collapsed node if drifted from original position after arranging
         var originalBounds = node.Bounds;
         var currentViewPort = DiagramModel.GetViewPortFunction();

         if (hierarchicalNode != null)
         {
            // Root nodes trigger no visibility change here, but the layout is still re-applied.
            if (hierarchicalNode.DirectionOfCall == DirectionOfCall.Descendant)
            {
               ToggleDescendantVisibility(hierarchicalNode, !node.IsCollapsed);
            }
            else if (hierarchicalNode.DirectionOfCall == DirectionOfCall.Ancestor)
            {
               ToggleAncestorVisibility(hierarchicalNode, !node.IsCollapsed);
            }
         }

         ApplyLayoutAlgorithm();

         //Re-locate collapsed node after arranging
         var newCollapsedNodeBounds = node.Bounds;
         // Moves the viewport by the same amount the node moved. If its left edge went from 400 to
         // 250 and the viewport's left edge was 100, the new viewport left is 100 + (250 - 400) =
         // -50, so the node appears where it was before.
         var newViewPortLeft = currentViewPort.Left + (newCollapsedNodeBounds.Left - originalBounds.Left);

         //Shift view port horizontally
         var adjViewPortBounds = new Rect(newViewPortLeft, currentViewPort.Top, currentViewPort.Width, currentViewPort.Height);
         DiagramModel.SetViewPortFunction(adjViewPortBounds);

         // Collapse state changed, so any binding to the all-expanded flag is refreshed.
         OnPropertyChanged(nameof(AreAllNodesExpanded));
      }

      protected bool CanShowNode(HierarchicalNode node)
      {
         //Node should not be shown if the node connected to it does not call its process.
         var hierarchicalNode = node as ProcessHierarchicalNode;
         if (hierarchicalNode != null)
         {
            // Takes the first connection, from any of the node's connection points, that ends at
            // this node. A node with no incoming connection, or a node that is not a process node,
            // can always be shown.
            var connection = hierarchicalNode.ConnectionPoints.SelectMany(point => point.Connections).FirstOrDefault(incomingConnection => incomingConnection.ToConnectionPoint.Connectable == hierarchicalNode);

            if (connection != null)
            {
               var fromProcessHierarchicalNode = connection.FromConnectionPoint.Connectable as ProcessHierarchicalNode;
               if (fromProcessHierarchicalNode != null)
               {
                  // The process definition is compared with Equals against the source node's
                  // called processes.
                  if (!fromProcessHierarchicalNode.CalledProcesses.Any(process => process.Equals(hierarchicalNode.ProcessDefinition)))
                  {
                     return false;
                  }
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Mirror of ToggleDescendantVisibility for Ancestor neighbours. Because ancestor connections
      /// start at the caller, the links switched here are those whose source is the caller node.
      /// </summary>
      protected void ToggleAncestorVisibility(CallableModelHierarchicalNode node, bool isVisible)
      {
         foreach (var processHierarchicalNode in node.ConnectedNodes.Where(processHierarchicalNode => processHierarchicalNode.DirectionOfCall == DirectionOfCall.Ancestor))
         {
            var sourceNode = DiagramModel.Nodes.OfType<CallableModelHierarchicalNode>().FirstOrDefault(hierarchicalNode => hierarchicalNode == processHierarchicalNode);
            if (sourceNode == null)
            {
               continue;
            }

            if (isVisible && !CanShowNode(sourceNode))
            {
               continue;
            }

            sourceNode.IsVisible = isVisible;

            foreach (HierarchicalNodeConnectionPoint point in processHierarchicalNode.ConnectionPoints)
            {
               var links = point.Connections.Where(currentConnection => currentConnection.FromConnectionPoint.Connectable == sourceNode);
               foreach (var connection in links)
               {
                  var connectionLink = DiagramModel.Connections.OfType<HierarchicalNodeConnection>().FirstOrDefault(nodeConnection => nodeConnection == connection);
                  if (connectionLink != null)
                  {
                     connectionLink.IsVisible = isVisible;
                  }
               }
            }

            // As with descendants, a collapsed ancestor is shown while its own callers stay
            // hidden.
            ToggleAncestorVisibility(processHierarchicalNode, isVisible && !processHierarchicalNode.IsCollapsed);
         }
      }
   }
}
