/*
 * Builds a three-column diagram around the edited entity, with inbound related nodes on the left,
 * the entity centred, and outbound ones on the right. SynchronizeData rebuilds from scratch: it
 * clears the model's nodes and connections and the node lookup, then EntityGraphNode.Create fills
 * the lookup before LoadNodes places nodes using the size the view reports. Building is skipped
 * until both dimensions are positive, so the view must set them before calling LoadDiagram. A
 * property-updated event naming this entity triggers another rebuild, and the expand command
 * toggles the editor's expanded tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common.Events;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Enumeration;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.EntityEditorComponent;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Prism.Commands;

namespace Renravel.UI.View.EntityEditor
{
	public class EntityDetailDiagramViewModel : EntityEditorComponentViewModel, IEntityDetailDiagramViewModel
	{
		/// <summary>
		/// Filled by EntityGraphNode.Create on each sync; LoadNodes reads the edited entity's node
		/// from here.
		/// </summary>
		private readonly Dictionary<IEntityDefinition, EntityGraphNode> entityNodeDictionary;
		private DelegateCommand expandCommand;
		private DelegateCommand arrangeDiagramCommand;
		private DelegateCommand<EntityGraphNode> nodeNavigationCommand;
		private double diagramHeight;
		private double diagramWidth;
		private bool isExpanded;
		private FlowDiagramModel diagramModel;
		private ConnectionPointDirection flowDirection;

		public DelegateCommand ExpandCommand
		{
			get { return expandCommand; }
			set

			{
				if (Equals(expandCommand, value)) return;

				OnPropertyChanging(nameof(ExpandCommand));
				expandCommand = value;
				OnPropertyChanged(nameof(ExpandCommand));
			}
		}

		public DelegateCommand ArrangeDiagramCommand
		{
			get { return arrangeDiagramCommand; }
			set

			{
				if (Equals(arrangeDiagramCommand, value)) return;

				OnPropertyChanging(nameof(ArrangeDiagramCommand));
				arrangeDiagramCommand = value;
				OnPropertyChanged(nameof(ArrangeDiagramCommand));
			}
		}

		public DelegateCommand<EntityGraphNode> NodeNavigationCommand
		{
			get
			{
				return nodeNavigationCommand;
			}
			set
			{
				OnPropertyChanging(nameof(NodeNavigationCommand));
				if (Equals(nodeNavigationCommand, value))
					return;
				nodeNavigationCommand = value;
				OnPropertyChanged(nameof(NodeNavigationCommand));
			}
		}

		public double DiagramHeight
		{
			get
			{
				return diagramHeight;
			}
			set
			{
				if (diagramHeight == value)
					return;

				OnPropertyChanging(nameof(DiagramHeight));
				diagramHeight = value;
				OnPropertyChanged(nameof(DiagramHeight));
			}
		}

		public double DiagramWidth
		{
			get
			{
				return diagramWidth;
			}
			set
			{
				if (diagramWidth == value)
					return;
				OnPropertyChanging(nameof(DiagramWidth));
				diagramWidth = value;
				OnPropertyChanged(nameof(DiagramWidth));
			}
		}

		public bool IsOwnerEnumeration
		{
			get
			{
				// True when the edited definition is an enumeration entity.
				return ModelDefinition is IEnumerationEntityDefinition;
			}
		}

		public bool IsExpanded
		{
			get
			{
				return isExpanded;
			}
			set
			{
				if (isExpanded == value)
					return;

				OnPropertyChanging(nameof(IsExpanded));
				isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		public FlowDiagramModel DiagramModel
		{
			get
			{
				return diagramModel;
			}
			set
			{
				if (Equals(diagramModel, value))
					return;
				OnPropertyChanging(nameof(DiagramModel));
				diagramModel = value;
				OnPropertyChanged(nameof(DiagramModel));
			}
		}

		public ConnectionPointDirection FlowDirection
		{
			get
			{
				return flowDirection;
			}
			set
			{
				if (flowDirection == value)
					return;
				OnPropertyChanging(nameof(FlowDirection));
				flowDirection = value;
				OnPropertyChanged(nameof(FlowDirection));
			}
		}

		public EntityDetailDiagramViewModel(IEntityDetailDiagramView view)
			: base(view)
		{
			DebugContract.Requires(view);

			entityNodeDictionary = new Dictionary<IEntityDefinition, EntityGraphNode>();
		}

		public void LoadDiagram()
		{
			SynchronizeData();
		}

		protected override void SynchronizeData()
		{
			// Relies on DiagramModel having been created in Initialize.
			DiagramModel.Nodes.Clear();
			DiagramModel.Connections.Clear();
			entityNodeDictionary.Clear();

			// A zero size means the view has not reported its dimensions yet, so the model stays
			// empty until LoadDiagram runs after Loaded.
			if (diagramWidth > 0 && diagramHeight > 0 && ModelDefinition != null)
			{
				EntityGraphNode.Create(ModelDefinition, entityNodeDictionary, this.OperatingContext);
				LoadNodes(ModelDefinition);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			Title = "Diagram";

			IsExpanded = false;
			DiagramModel = new FlowDiagramModel();
		}

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();
			ExpandCommand = new DelegateCommand(ExpandCommand_ExecuteHandler);
			NodeNavigationCommand = new DelegateCommand<EntityGraphNode>(NodeNavigationCommand_ExecuteHandler);
		}

		protected override void ConfigureEvents()
		{
			base.ConfigureEvents();
			AutoCleanupAction(() => PropertyUpdatedEvent.SubscribeUsing(PropertyUpdatedEvent_EventHandler),
			PropertyUpdatedEvent.UnsubscribeFrom);
		}

		private void LoadNodes(IEntityDefinition entityDefinition)
		{
			// Expects Create to have registered the edited definition itself.
			var mainNode = entityNodeDictionary[entityDefinition];

			const int verticalNodeSpacing = 25;
			const int horizontalNodeSpacing = 50;

			// Spans three node widths and two gaps; with width 100 that is 400, and for a diagram
			// width of 1000, x starts at 500 - 200 = 300.
			var columnHeight = mainNode.Bounds.Width * 3 + horizontalNodeSpacing * 2;

			var x = DiagramWidth / 2 - columnHeight / 2;
			var y = 0.0;

			var count = mainNode.InboundConnections.Count();
			if (count > 0)
			{
				// With 3 inbound nodes of height 40, the total is 120 + 2*25 = 170, and for a
				// diagram height of 400, y starts at 115, giving rows at 115, 180 and 245.
				var totalHeight = count * mainNode.Bounds.Height + (count - 1) * verticalNodeSpacing;
				y = DiagramHeight / 2 - totalHeight / 2;

				foreach (var inboundNode in mainNode.InboundConnections)
				{
					DiagramModel.Nodes.Add(inboundNode);
					inboundNode.Bounds = new Rect(new Point(x, y), inboundNode.Bounds.Size);
					// Steps by the main node's height, so nodes in a column are spaced as if all
					// matched it.
					y += mainNode.Bounds.Height + verticalNodeSpacing;

					// Each inbound edge runs from the neighbour's right point to the main node's
					// left point.
					DiagramModel.Connections.Add(
						new DiagramConnection(inboundNode.RightConnectionPoint, mainNode.LeftConnectionPoint));
				}
			}

			// Moves x to the middle column, 300 + 100 + 50 = 450 in the example above.
			x += mainNode.Bounds.Width + horizontalNodeSpacing;

			// The main node is centred vertically on its own and flagged as current.
			mainNode.Bounds = new Rect(new Point(x, DiagramHeight / 2 - mainNode.Bounds.Height / 2), mainNode.Bounds.Size);
			mainNode.IsCurrent = true;

			DiagramModel.Nodes.Add(mainNode);

			x += mainNode.Bounds.Width + horizontalNodeSpacing;
			count = mainNode.OutboundConnections.Count();

			if (count > 0)
			{
				var totalHeight = count * mainNode.Bounds.Height + (count - 1) * verticalNodeSpacing;
				y = DiagramHeight / 2 - totalHeight / 2;

				foreach (var outboundNode in mainNode.OutboundConnections)
				{
					DiagramModel.Nodes.Add(outboundNode);
					outboundNode.Bounds = new Rect(new Point(x, y), outboundNode.Bounds.Size);
					y += mainNode.Bounds.Height + verticalNodeSpacing;

					// Outbound edges use a hierarchical connection from the main node's right
					// point, unlike the plain connections on the inbound side.
					DiagramModel.Connections.Add(new HierarchicalNodeConnection(mainNode.RightConnectionPoint, outboundNode.LeftConnectionPoint));
				}
			}

			// Invokes the view's handler, which resets the viewport and zoom.
			ArrangeDiagramCommand.Execute();
		}

		private void NodeNavigationCommand_ExecuteHandler(EntityGraphNode node)
		{
			// Opens the clicked node's entity in the same operating context.
			ModelNavigationService.Current.Navigate(node.EntityDefinition, this.OperatingContext);
		}

		private void ExpandCommand_ExecuteHandler()
		{			
			if (!IsExpanded)
			{
				IsExpanded = true;
				// Expanding sets the flag before showing the tab, and collapsing hides the tab
				// before clearing the flag.
				SourceEditor.ShowExpandedTab = true;
			}
			else
			{
				SourceEditor.ShowExpandedTab = false;
				IsExpanded = false;
			}
		}

		private void PropertyUpdatedEvent_EventHandler(PropertyUpdatedEventData args)
		{
			// Ignores updates to other entities.
			if (ModelDefinition != null && ModelDefinition.Id == args.EntityId)
			{
				// Rebuilds only when a property definition was added, removed or replaced, meaning
				// at least one side is non-null.
				if (args.NewEntityDefinitionProperty != null || args.OldEntityDefinitionProperty != null)
				{
					SynchronizeData();
					// Stamps the update time in ticks.
					LastUpdateTimestamp = DateTime.Now.Ticks;
				}
			}
		}
	}
}
