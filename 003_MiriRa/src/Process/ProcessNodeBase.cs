/*
 * Abstract base for process-diagram nodes built on a WPF diagramming node. It keeps
 * change-notifying node state, answers connection queries by scanning every connection point and
 * filtering on which end of a connection is this node, and round-trips to XML through a serializer
 * factory from the service locator. FromXml lets a type-specific serializer build the node and
 * then overlays the shared attributes, and ToXml writes the same attributes back.
 * RaiseIsOrphanChanged recomputes the orphan flag from the predecessors' cached flags and pushes
 * any change to successors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.VariableDefinition;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
	public abstract class ProcessNodeBase : DiagramNode, IProcessNode
	{
		private readonly IProcessDiagramContext diagramContext;

		/// <summary>
		/// Backing delegate for PropertyChanged, combined and removed by hand in the event
		/// accessors and invoked by OnPropertyChanged.
		/// </summary>
		private PropertyChangedEventHandler propertyChanged;

		private bool isDisposed;

		/// <summary>
		/// True when CanTraceIncomingConnectionsToStartNode found no non-orphan predecessor; it is
		/// refreshed only by RaiseIsOrphanChanged.
		/// </summary>
		private bool isOrphan;
		private bool debugTarget;
		private string description;
		private bool isVisible;
		private Identifier id;

		public abstract string FriendlyName { get; }

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
			remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
		}

		public abstract void Accept(IProcessNodeVisitor processNodeVisitor);

		public virtual Size DefaultSize => NodeSizes.DefaultRectangularShapeSize;

		public virtual bool IsEnd => false;

		public virtual bool IsStart => false;

		public virtual string DefaultNodeText => Convert.ToString(Data);

		/// <summary>
		/// Once any connection leads from this node to another node this turns false, so the node
		/// cannot start a second outgoing connection.
		/// </summary>
		public override bool CanOriginateNewConnections => OutboundConnectedNodes.Count == 0;

		/// <summary>
		/// Index 0 is the Left edge point when CreateConnectionPoints has populated the list; on an
		/// empty list this throws.
		/// </summary>
		public override IDiagramConnectionPoint DefaultConnectionPoint => ConnectionPoints[0];

		public override bool CanReceiveNewConnections => true;

		public bool IsDisposed
		{
			get { return isDisposed; }
			set
			{
				if (isDisposed == value)
					return;
				isDisposed = value;
				OnPropertyChanged(nameof(IsDisposed));
			}
		}

		public bool IsOrphan
		{
			get { return isOrphan; }
			set
			{
				if (isOrphan == value) 
					return;
				isOrphan = value;
				OnPropertyChanged(nameof(IsOrphan));
			}
		}

		public bool IsDebugTarget
		{
			get { return debugTarget; }
			set
			{
				if (debugTarget == value)
					return;
				debugTarget = value;
				OnPropertyChanged(nameof(IsDebugTarget));
			}
		}

		public IOperatingContext OperatingContext => diagramContext.OperatingContext;

		/// <summary>
		/// Example: Description "Approve" gives "Approve", while null or "" falls back to
		/// DefaultNodeText, the Data converted to a string.
		/// </summary>
		public string NodeText => Description.IsNotEmpty() ? Description : DefaultNodeText;

		public string Description
		{
			get { return description; }
			set
			{
				// The comparison is ordinal, so a change in case alone counts as a change;
				// NodeText is raised too because it derives from Description.
				if (string.Equals(description, value, StringComparison.Ordinal))
					return;
				description = value;
				OnPropertyChanged(nameof(NodeText));
				OnPropertyChanged(nameof(Description));
			}
		}

		public IVariableDefinitionCollection DiagramContextVariableDefinitions => DiagramContext.VariableDefinitions;

		public Identifier Id
		{
			get { return id; }
			set
			{
				if (id == value)
					return;
				id = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		public IProcessDiagramContext DiagramContext => diagramContext;

		public SelectableElementType ElementType => SelectableElementType.Node;

		/// <summary>
		/// Builds a new list on each read: connections whose target end is this node, mapped to the
		/// source node; connections with either end unattached, and endpoints that are not
		/// IDiagramNode, are dropped.
		/// </summary>
		public List<IDiagramNode> InboundConnectedNodes
		{
			get
			{
				List<IDiagramNode> inboundConnectedNodes = new List<IDiagramNode>();
				foreach (DiagramConnectionPoint connectionPoint in ConnectionPoints)
				{
					IEnumerable<IDiagramNode> nodes = connectionPoint.Connections.
						Where(
							o => o.ToConnectionPoint != null &&
								o.FromConnectionPoint != null && o.ToConnectionPoint.Connectable == this
						).
						Select(connection => connection.FromConnectionPoint.Connectable).OfType<IDiagramNode>();

					inboundConnectedNodes.AddRange(nodes);
				}

				return inboundConnectedNodes;
			}
		}

		/// <summary>
		/// Unlike InboundConnectedNodes, a connection with no FromConnectionPoint is still included
		/// as long as its target is this node.
		/// </summary>
		public List<IDiagramConnection> InboundConnections
		{
			get
			{
				List<IDiagramConnection> inboundConnections = new List<IDiagramConnection>();
				foreach (var connectionPoint in ConnectionPoints)
				{
					inboundConnections.AddRange(connectionPoint.Connections.Where(connection => connection.ToConnectionPoint != null).
						Where(connection => connection.ToConnectionPoint.Connectable == this));
				}

				return inboundConnections;
			}
		}

		public List<IDiagramNode> OutboundConnectedNodes
		{
			get
			{
				List<IDiagramNode> outboundConnectedNodes = new List<IDiagramNode>();
				foreach (var connectionPoint in ConnectionPoints)
				{
					outboundConnectedNodes.AddRange(
						connectionPoint.Connections.Where(o => o.FromConnectionPoint != null && o.ToConnectionPoint != null && o.FromConnectionPoint.Connectable == this).Select(o => o.ToConnectionPoint.Connectable).OfType<IDiagramNode>());
				}

				return outboundConnectedNodes;
			}
		}

		public List<IDiagramConnection> OutboundConnections
		{
			get
			{
				List<IDiagramConnection> inboundConnections = new List<IDiagramConnection>();
				foreach (var connectionPoint in ConnectionPoints)
				{
					// The null-conditional drops connections without a source end, but a
					// connection with no target end is kept here, unlike OutboundConnectedNodes.
					inboundConnections.AddRange(connectionPoint.Connections.Where(o => o.FromConnectionPoint?.Connectable == this));
				}

				return inboundConnections;
			}
		}

		public virtual bool HasNavigationMenuItems => false;

		public virtual bool CanResizeVertically => false;

		public virtual bool CanResizeHorizontally => false;

		public sealed override IList<DiagramConnectionPoint> ConnectionPoints => base.ConnectionPoints;

		public bool IsVisible
		{
			get { return isVisible; }
			set
			{
				if (isVisible == value)
					return;
				isVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor, so a fresh Id exists before the context is
		/// stored.
		/// </summary>
		protected ProcessNodeBase(IProcessDiagramContext diagramContext)
		: this()
		{
			this.diagramContext = diagramContext;
		}

		protected ProcessNodeBase()
		{
			Id = GuidIdentifier.NewGuid;
			// isDisposed is already false, so this setter returns early and raises nothing.
			IsDisposed = false;
		}

		public static IProcessNode FromXml(XElement element, IProcessDiagramContext diagramContext, IOperatingContext operatingContext)
		{
			try
			{
				var serializerFactory = ServiceFactory.Current.Create<IProcessNodeXmlSerializerFactory>();

				// The serializer is chosen by the element's name, and the cast below fails for any
				// result that is not a ProcessNodeBase; the failure is logged and rethrown.
				var serializer = serializerFactory.CreateSerializer(Convert.ToString(element.Name), diagramContext);

				var node = (ProcessNodeBase)serializer.Deserialize(element, operatingContext);

				node.Description = element.OptionalAttribute("Description");
				// ZOrder defaults to 0 when absent, while Bounds goes through RequiredAttribute
				// and is parsed with the same Rect TypeConverter that ToXml uses to write it.
				node.ZOrder = element.OptionalAttribute("ZOrder", 0D);
				TypeConverter rectangleConverter = TypeDescriptor.GetConverter(typeof(Rect));
				node.Bounds = (Rect)rectangleConverter.ConvertFromString(element.RequiredAttribute("Bounds"));
				node.Data = element.OptionalAttribute("Data");

				node.Id = element.OptionalAttribute<string>("Id", null).IfNotNull(Identifier.Parse);

				return node;
			}
			catch (Exception exception)
			{
				// Each catch block here logs with a context message and rethrows with throw;,
				// keeping the original stack trace.
				ExceptionLogger.LogException(exception, "deserializing node");
				throw;
			}
		}

		/// <summary>
		/// Only flips IsDisposed, raising one PropertyChanged; overrides can release more.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				IsDisposed = true;
			}
			catch(Exception exception)
			{
				ExceptionLogger.LogException(exception, "disposing node");
				throw;
			}
		}

		public bool Equals(IIdentifierProvider other)
		{
			// Identity is by Id alone, and other must be non-null because its Id is read directly.
			return Id == other.Id;
		}

		public void RaiseNodeTextChanged()
		{
			try
			{
				// Lets derived nodes signal that DefaultNodeText has changed, for example after
				// Data changes, since only Description raises NodeText itself.
				OnPropertyChanged(PropertyUtil.GetNameFor<ProcessNodeBase>(processNode => processNode.NodeText));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "raising PropertyChanged event for NodeText");
				throw;
			}
		}

		public void RaiseIsOrphanChanged()
		{
			try
			{
				var wasOrphan = IsOrphan;
				IsOrphan = !CanTraceIncomingConnectionsToStartNode(this);
				// Raised even when unchanged, so a real change produces two notifications: one
				// from the setter and one from here.
				OnPropertyChanged(PropertyUtil.GetNameFor<ProcessNodeBase>(processNode => processNode.IsOrphan));

				// A change is pushed downstream so each successor re-checks against the new
				// value. An unchanged value stops the push, which also ends it in a loop.
				if (IsOrphan == wasOrphan)
					return;

				// Example: Start→A→B. When the Start→A link is removed and A is re-checked, A has
				// no predecessors and becomes orphan. B is then re-checked, sees its only
				// predecessor A is orphan, and becomes orphan too.
				foreach (var node in OutboundConnectedNodes.OfType<IProcessNode>())
				{
					node.RaiseIsOrphanChanged();
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "raising PropertyChanged event for IsOrphan");
				throw;
			}
		}

		public XElement ToXml()
		{
			try
			{
				var serializerFactory = ServiceFactory.Current.Create<IProcessNodeXmlSerializerFactory>();
				var serializer = serializerFactory.CreateSerializer(GetType().Name, DiagramContext);

				var element = serializer.Serialize(this);

				element.SetAttributeValue("Description", Description);
				TypeConverter rectangleConverter = TypeDescriptor.GetConverter(typeof(Rect));
				element.SetAttributeValue("Bounds", rectangleConverter.ConvertToString(Bounds));
				element.SetAttributeValue("ZOrder", Convert.ToString(ZOrder));
				element.SetAttributeValue("Data", Convert.ToString(Data));
				element.SetAttributeValue("Id", Convert.ToString(Id));
				// The parent is stored only by its Id, and the cast requires the parent to
				// implement IIdentifierProvider.
				element.SetAttributeValue("Parent", Convert.ToString(Parent.IfNotNull(element1 => ((IIdentifierProvider)element1).Id)));

				return element;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "serializing node [{0}]", this);
				throw;
			}
		}

		public override string ToString()
		{
			return string.Format("Type: {0}, NodeText: {1}", GetType().Name, NodeText);
		}

		/// <summary>
		/// Adds the points in the order Left, Top, Right, Bottom; that order fixes which point
		/// DefaultConnectionPoint returns.
		/// </summary>
		protected virtual void CreateConnectionPoints()
		{
			try
			{
				ConnectionPoints.Add(
					new ProcessNodeConnectionPoint(this, Edge.Left));
				ConnectionPoints.Add(
					new ProcessNodeConnectionPoint(this, Edge.Top));
				ConnectionPoints.Add(
					new ProcessNodeConnectionPoint(this, Edge.Right));
				ConnectionPoints.Add(
					new ProcessNodeConnectionPoint(this, Edge.Bottom));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating default connection points");
				throw;
			}
		}

		/// <summary>
		/// Raises the PropertyChanged event for the object.
		/// </summary>
		/// <param name="propertyName">Name of the property that changed value.</param>
		[NotifyPropertyChangedInvocator]
		protected override void OnPropertyChanged(string propertyName)
		{
			// With no subscribers nothing is raised.
			if (propertyChanged != null)
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Reads the predecessors' cached IsOrphan flags rather than walking back to the start, so
		/// the answer is only as current as those flags. Predecessors that are not ProcessNodeBase
		/// are ignored: a list holding only such nodes returns false.
		/// </summary>
		protected virtual bool CanTraceIncomingConnectionsToStartNode(IProcessNode node)
		{
			if (node.IsInstanceOf(typeof (StartNode)))
				return true;

			if (node.InboundConnectedNodes.IsNullOrEmpty())
				return false;

			foreach (var innerNode in node.InboundConnectedNodes.OfType<ProcessNodeBase>())
			{
				if (!innerNode.IsOrphan)
					return true;
			}

			return false;
		}
	}
}
