using System;
using System.Windows;
using Renravel.Common.ServiceLocation;
using MiriRa.Process;
using Renravel.UI.Common.UserControls.Shapes;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// A diagram node builder for process nodes.
	/// </summary>
	public class ProcessNodeBuilder : NodeBuilderBase
	{
		/// <summary>
		/// See base.
		/// </summary>
		public override Point PositionOffset
		{
			get
			{
				// Every node type is moved 15 units right and down from the drop point.
				return new Point(x: 15, y: 15);
			}
			// The getter never returns the stored value, so setting it has no effect.
			set { base.PositionOffset = value; }
		}

		/// <summary>
		/// See base.
		/// </summary>
		public override Size DefaultSize
		{
			get
			{
				// Nodes report 30 wider and 34 taller than DesiredSize, for example
				// 100x50 becomes 130x84.
				return new Size(width: DesiredSize.Width + 30, height: DesiredSize.Height + 34);
			}
		}

		/// <summary>
		/// Returns the global node factory instance.
		/// </summary>
		public IProcessNodeFactory NodeFactory
		{
			// A new factory is requested from ServiceFactory on each access rather than held.
			get { return ServiceFactory.Current.Create<IProcessNodeFactory>(); }
		}

		/// <summary>
		/// Gets or sets the node type.
		/// </summary>
		public Type NodeType { get; set; }

		/// <summary>
		/// See base.
		/// </summary>
		/// <param name="diagram"></param>
		/// <param name="bounds"></param>
		public override void CreateNode(IDiagramModel diagram, Rect bounds)
		{
			try
			{
				// The cast throws when the diagram does not provide a process diagram context; the
				// catch logs it and rethrows.
				var processDiagramContextProvider = (IProcessDiagramContextProvider)diagram;
				diagram.Nodes.Add(CreateNode(NodeType, NodeText, bounds, processDiagramContextProvider.DiagramContext));
			}
			catch (Exception e)
			{
				// The lookup is wrapped in Try because the same cast may be the one that failed.
				var processDefinition = Renravel.Common.ExceptionLogger.Try(()=>((IProcessDiagramContextProvider)diagram).DiagramContext.ProcessDefinition);
				Renravel.Common.ExceptionLogger.LogException(e, "creating node on process [{0}]", processDefinition);
				throw;
			}
		}

		/// <summary>
		/// Creates the node.
		/// </summary>
		/// <param name="nodeType"></param>
		/// <param name="text"></param>
		/// <param name="bounds"></param>
		/// <param name="processDiagramContext">The process diagram context for the diagram that node created shall reside on.</param>
		/// <returns></returns>
		protected IProcessNode CreateNode(Type nodeType, String text, Rect bounds, IProcessDiagramContext processDiagramContext)
		{
			var node = NodeFactory.CreateNode(nodeType, processDiagramContext);
			// The node is sized from DesiredSize, not DefaultSize, so the padding in DefaultSize
			// is not applied here.
			node.Bounds = new Rect(location: new Point(x: bounds.X + PositionOffset.X, y: bounds.Y + PositionOffset.Y), size: new Size(width: DesiredSize.Width, height: DesiredSize.Height));
			node.Data = text;
			node.ZOrder = DefaultZorder;
			// New nodes start visible.
			node.IsVisible = true;
			return node;
		}
	}
}
