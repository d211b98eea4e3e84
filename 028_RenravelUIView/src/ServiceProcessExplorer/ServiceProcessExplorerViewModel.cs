/*
 * Builds a call diagram for one service process. The process is the root node, and each distinct
 * process that calls it becomes a collapsed ancestor node joined to the root. InitializeModel
 * reads the identifier from the navigation parameters and ties a PropertyChanged handler to the
 * auto-cleanup actions. The diagram is built the first time the view loads. It is rebuilt whenever
 * a DiagramModel change is announced after that first build.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.WebService;
using Prism.Regions;
using Renravel.UI.View.ProcessExplorer;
using MiriRa;
using MiriRa.TypeDefinition;
using Prism.Commands;

namespace Renravel.UI.View.ServiceProcessExplorer
{
	public class ServiceProcessExplorerViewModel: ProcessCallableDiagramViewModel<CallableModelHierarchicalNode>, IServiceProcessExplorerViewModel
	{
		#region Attributes

		/// <summary>
		/// Set only after a successful build. It stops OnViewInitiallyLoaded from building twice
		/// and tells HandlePropertyChanged whether a rebuild is due.
		/// </summary>
		private bool ViewIsInitiallyLoaded;

		private Identifier _ServiceProcessId;

		private ILibraryDefinition _LibraryDefinition;

		#endregion

		#region Properties

		public IProjectDefinition ProjectDefinition
		{
			// Read from the static current project each time rather than stored.
			get { return MiriRa.Project.ProjectDefinition.Current; }
		}

		public ILibraryDefinition LibraryDefinition
		{
			get { return _LibraryDefinition; }
			private set
			{
				// Skipping equal values keeps change notifications from firing when nothing
				// changed.
				if( Equals( _LibraryDefinition, value ) )
				{
					return;
				}

				OnPropertyChanging( "LibraryDefinition" );
				_LibraryDefinition = value;
				OnPropertyChanged( "LibraryDefinition" );
			}
		}

		public DelegateCommand<CallableModelHierarchicalNode> NavigateToModelCommand { get; set; }

		#endregion

		#region Life Cycle 

		public ServiceProcessExplorerViewModel( IServiceProcessExplorerView view )
			: base( view )
		{
		}

		#endregion

		#region Methods
 
		public override void InitializeModel( NavigationContext navigationContext )
		{
			var navigationParameters = new ServiceProcessExplorerNavigationParameters( navigationContext.Parameters );
			_ServiceProcessId = navigationParameters.ServiceProcessId;

			// The handler is attached and detached only through these two actions, so its lifetime
			// follows the auto-cleanup helper.
			AutoCleanupAction( OnAddAutoCleanupActions, OnRemoveAutoCleanupActions );
		}

		private void OnAddAutoCleanupActions()
		{
			PropertyChanged += HandlePropertyChanged;
		}

		private void OnRemoveAutoCleanupActions()
		{
			PropertyChanged -= HandlePropertyChanged;
		}

		protected override void OnViewInitiallyLoaded()
		{
			// If the root process was not found on an earlier try, the flag is still false and the
			// build is attempted again here.
			if( !ViewIsInitiallyLoaded )
			{
				using( WaitCursor.StartWait() )
				{
					InitializeDiagram();
				}
			}
		}

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			NavigateToModelCommand = new DelegateCommand<CallableModelHierarchicalNode>( NavigateToModel );
		}

		protected override bool IsNavigationTarget( NavigationContext navigationContext )
		{
			var navigationParameters = new ServiceProcessExplorerNavigationParameters( navigationContext.Parameters );

			// Prism reuses this instance only when the requested identifier equals the one already
			// stored; a request for another service process does not target this view model.
			return _ServiceProcessId == navigationParameters.ServiceProcessId;
		}

		protected override IEnumerable<CallableModelHierarchicalNode> SortNodes(
			IEnumerable<CallableModelHierarchicalNode> unsortedNodes )
		{
			// For example, nodes (namespace A, name Z), (B, A) and (A, B) come out as (A, B), (A,
			// Z), (B, A).
			return unsortedNodes.OrderBy( node => node.ModelNamespace ).ThenBy( node => node.ModelName );
		}

		protected override void ApplyLayoutAlgorithm()
		{
			LayoutAlgorithm.Run( DiagramModel );
		}

		protected override void ConfigureLayoutAlgorithm()
		{
			// SortNodes is handed to the layout algorithm so it orders nodes by namespace, then by
			// name.
			LayoutAlgorithm = new CallableModelCallGraphLayoutAlgorithm<CallableModelHierarchicalNode>(
				ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight,
				ProcessHierarchyNodeHorizontalSpacing, ProcessHierarchyNodeVerticalSpacing )
				{
					SortNodesFunction = SortNodes
				};
		}

		private void InitializeDiagram()
		{
			var serviceProcessHierarchicalNode = CreateRootHierarchicalNode();
			// An unknown identifier, or a model that is not a service process, leaves the diagram
			// empty and the loaded flag unset.
			if( serviceProcessHierarchicalNode == null )
			{
				return;
			}

			serviceProcessHierarchicalNode.CollapseCommand = ToggleCollapseNodeCommand;
			serviceProcessHierarchicalNode.DirectionOfCall = DirectionOfCall.Root;
			serviceProcessHierarchicalNode.Bounds = DetermineRootNodeBounds();

			LibraryDefinition = serviceProcessHierarchicalNode.CurrentModelDefinition.LibraryDefinition;

			DiagramModel.Nodes.Add( serviceProcessHierarchicalNode );
			// Distinct drops repeated callers, so each calling process gets exactly one node and
			// one connection.
			foreach( IProcessDefinition requireProcessDefinition in serviceProcessHierarchicalNode.CallingProcesses.Distinct() )
			{
				// the children nodes are only expanded when their collapse status indicator is clicked,
				// since there can be a massive number of these nodes
				var processHierarchicalNode = new ProcessHierarchicalNode( requireProcessDefinition,
					Enumerable.Empty<IProcessDefinition>(),
					AddConnectedNodes, HideDescendants,
					ProcessHierarchyNodeWidth, ProcessHierarchyNodeHeight )
					{
						CollapseCommand = ToggleCollapseNodeCommand,
						DirectionOfCall = DirectionOfCall.Ancestor,
						IsCollapsed = true
					};

				DiagramModel.Nodes.Add( processHierarchicalNode );

				// Each caller's right connection point is joined to the root's left connection
				// point.
				var connection = new HierarchicalNodeConnection( processHierarchicalNode.RightConnectionPoint,
					serviceProcessHierarchicalNode.LeftConnectionPoint );
				DiagramModel.Connections.Add( connection );
			}

			// Use to prevent a second initialization if the view is switched several times.
			ViewIsInitiallyLoaded = true;

			// Layout runs only after every node and connection has been added, since it positions
			// the whole model.
			ApplyLayoutAlgorithm();
		}

		private ServiceProcessHierarchicalNode CreateRootHierarchicalNode()
		{
			var modelDefinition = ModelDefinitionServicesUtil.FindModelById( _ServiceProcessId ) as IServiceProcessDefinition;
			return modelDefinition != null ? new ServiceProcessHierarchicalNode( modelDefinition ) : 
				null;
		}

		private void NavigateToModel( CallableModelHierarchicalNode callableModelHierarchicalNode )
		{
			// Navigates to the model definition behind the given node, using this view model's
			// operating context.
			ModelNavigationService.Current.Navigate( callableModelHierarchicalNode.CurrentModelDefinition, OperatingContext );
		}

		private void HandlePropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			if( !args.WasRaisedForProperty( "DiagramModel" ) )
			{
				return;
			}

			// Before the first load the change is ignored, because OnViewInitiallyLoaded does the
			// first build.
			if( ViewIsInitiallyLoaded )
			{
				InitializeDiagram();
			}
		}

		#endregion
	}
}
