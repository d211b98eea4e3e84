/*
 * Base class for diagram nodes that form a tree, where a node's children are the nodes its
 * connections lead to. Each node gets a bottom and a left connection point when it is built. The
 * neighbour, descendant and bounds properties rebuild their results from those points' connection
 * lists on every read. Collapsing a node hides its descendants through their IsVisible flags, and
 * ExpandParents clears the collapsed flag up the ancestor chain. XML round-trips go through an
 * IViewDiagramNodeXmlSerializer singleton, and the shared attributes are then written or read on
 * top of its element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.View
{
    public abstract class ViewDiagramNode : DiagramNode, IIdentifierProvider, IEquatable<IIdentifierProvider>, IDisposable, ISelectableElement, ICompatibleViewElementContainerProvider
    {
        /// <summary>
        /// Stored as the interface, but DiagramModel casts it to ViewDiagramModel; both
        /// constructors only accept that type, so the cast holds.
        /// </summary>
        private readonly IDiagramModel _diagramModel;
        /// <summary>
        /// Horizontal offset from the left edge of Bounds at which the bottom connection point is
        /// placed.
        /// </summary>
        private int _bottomConnectionXPosition;
        private bool _isCollapsed;
        private Identifier _identifier;
        private bool _isVisible;

        private string _description;

        private ViewDiagramNodeConnectionPoint _bottomConnectionPoint;
        private ViewDiagramNodeConnectionPoint _leftConnectionPoint;

        public abstract bool CanDelete { get; }
        public abstract string Name { get; set; }
        public abstract string BehaviorAccessElementName { get; }
        public abstract IComplexTypeDefinition CorrespondingTypeDefinition { get; }

        public abstract List<ViewDiagramNode> GetNodesForProperties();

        public SelectableElementType ElementType => SelectableElementType.Node;

        public Identifier Id
        {
            get { return _identifier; }
            private set
            {
                if (_identifier == value) return;
                _identifier = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public virtual bool CanCopyPaste => true;

        public virtual bool IsList => false;

        public virtual string DefaultNodeText => Convert.ToString(Data);

        /// <summary>
        /// The node itself accepts new outgoing connections only while the model is being
        /// deserialized, so saved links can be rebuilt; at other times CanConnectNode checks the
        /// bottom connection point instead.
        /// </summary>
        public override bool CanOriginateNewConnections
        {
            get
            {
                if (DiagramModel.IsBeingDeserialized)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Sealed so subtypes keep the list that the constructor fills with the bottom and left
        /// points.
        /// </summary>
        public sealed override IList<DiagramConnectionPoint> ConnectionPoints => base.ConnectionPoints;

        public IModelDefinition OwnerModelDefinition => DiagramModel.OwnerModelDefinition;

        /// <summary>
        /// Collects all descendants: first the direct children in Y order, then each child's own
        /// descendants. For example, if A has children B (Y=10) and C (Y=50), and B has child D,
        /// the result is [B, C, D]. This relies on the outbound connections forming no cycle.
        /// </summary>
        public List<ViewDiagramNode> NestedNodes
        {
            get
            {
                var nestedNodes = new List<ViewDiagramNode>();

                nestedNodes.AddRange(OutboundConnectedNodes);

                foreach (var node in OutboundConnectedNodes)
                {
                    nestedNodes.AddRange(node.NestedNodes);
                }

                return nestedNodes;
            }
        }

        public bool CanResizeVertically => false;

        public bool HasChildren => OutboundConnectedNodes.Any();

        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                if (_isCollapsed == value) return;

                // A node without children ignores the change, so its flag stays as it was and no
                // event is raised.
                if (HasChildren)
                {
                    _isCollapsed = value;
                    RaisePropertyChanged(nameof(IsCollapsed));

                    // Shows or hides each direct child. It recurses only into children that are
                    // not collapsed themselves, so a collapsed grandchild's subtree stays hidden
                    // when an ancestor expands. Each outbound connection is then told to refresh
                    // its visibility.
                    void UpdateRecursive(ViewDiagramNode o)
                    {
                        foreach (var node in o.OutboundConnectedNodes)
                        {
                            node.IsVisible = _isCollapsed ? false : true;
                            if (!node.IsCollapsed)
                            {
                                UpdateRecursive(node);
                            }
                        }

                        foreach (var connection in o.OutboundConnections)
                        {
                            connection.RaiseVisibilityChanged();
                        }
                    }

                    UpdateRecursive(this);
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public string NodeText => Description.IsNotEmpty() ? Description : DefaultNodeText;

        public string Description
        {
            get { return _description; }
            set
            {
                // Ordinal comparison skips redundant notifications. NodeText is raised as well
                // because its value depends on Description.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(nameof(NodeText));
                RaisePropertyChanged(nameof(Description));
            }
        }

        public List<ViewDiagramNode> InboundConnectedNodes
        {
            get
            {
                var nodes = new List<ViewDiagramNode>();
                foreach (var connectionPoint in ConnectionPoints)
                {
                    // Connections with a missing end are skipped; a connection counts only when
                    // this node is its target, and its source must be a ViewDiagramNode.
                    var newNodes = connectionPoint.Connections
                        .Where(o => o.ToConnectionPoint != null && o.FromConnectionPoint != null && o.ToConnectionPoint.Connectable == this)
                        .Select(connection => connection.FromConnectionPoint.Connectable).OfType<ViewDiagramNode>();
                    nodes.AddRange(newNodes);
                }
                return nodes;
            }
        }

        public List<ViewDiagramNode> OutboundConnectedNodes
        {
            get
            {
                var nodes = new List<ViewDiagramNode>();

                foreach (var connectionPoint in ConnectionPoints)
                {
                    var newNodes = connectionPoint.Connections
                        .Where(o => o.FromConnectionPoint != null && o.ToConnectionPoint != null && o.FromConnectionPoint.Connectable == this)
                        .Select(connection => connection.ToConnectionPoint.Connectable).OfType<ViewDiagramNode>();
                    nodes.AddRange(newNodes);
                }

                // Children come back sorted top to bottom by Bounds.Y. InboundConnectedNodes is
                // not sorted.
                return nodes.OrderBy(diagramNode => diagramNode.Bounds.Y).ToList();
            }
        }

        /// <summary>
        /// Grows the node's own Bounds by the bounding rectangles of its visible children,
        /// recursively. A hidden child and everything below it are left out.
        /// </summary>
        public Rect BoundingRectangle
        {
            get
            {
                var boundingRect = Bounds;

                foreach (var newNode in OutboundConnectedNodes.Where(node => node.IsVisible))
                {
                    boundingRect = Rect.Union(boundingRect, newNode.BoundingRectangle);
                }

                return boundingRect;
            }
        }

        public ViewDiagramNodeConnectionPoint LeftConnectionPoint
        {
            get { return _leftConnectionPoint; }
            private set
            {
                if (Equals(_leftConnectionPoint, value)) return;
                _leftConnectionPoint = value;
                RaisePropertyChanged(nameof(LeftConnectionPoint));
            }
        }

        public ViewDiagramNodeConnectionPoint BottomConnectionPoint
        {
            get { return _bottomConnectionPoint; }
            private set
            {
                if (Equals(_bottomConnectionPoint, value)) return;
                _bottomConnectionPoint = value;
                RaisePropertyChanged(nameof(BottomConnectionPoint));
            }
        }

        public int BottomConnectionXPosition
        {
            get { return _bottomConnectionXPosition; }
            set
            {
                if (_bottomConnectionXPosition == value) return;
                _bottomConnectionXPosition = value;
                RaisePropertyChanged(nameof(BottomConnectionXPosition));
                // Replaces the calculator so the bottom point moves to the new offset. Because of
                // this, BottomConnectionPoint must exist before this setter first runs.
                BottomConnectionPoint.PositionCalculator = new PositionCalculator(_bottomConnectionXPosition);
            }
        }

        public ViewDiagramModel DiagramModel => (ViewDiagramModel)_diagramModel;

        public IViewElementContainerDefinition ViewDefinition => DiagramModel.OwnerModelDefinition as IViewElementContainerDefinition;

        public List<ViewDiagramNodeConnection> OutboundConnections
        {
            get
            {
                var connections = new List<ViewDiagramNodeConnection>();

                foreach (var connectionPoint in ConnectionPoints)
                {
                    // Keeps only ViewDiagramNodeConnection instances whose source is this node.
                    connections.AddRange(connectionPoint.Connections.Where(o => o.FromConnectionPoint.Connectable == this).OfType<ViewDiagramNodeConnection>());
                }

                return connections;
            }
        }

        public List<ViewDiagramNodeConnection> InboundConnections
        {
            get
            {
                var connections = new List<ViewDiagramNodeConnection>();

                foreach (var connectionPoint in ConnectionPoints)
                {
                    // Keeps only ViewDiagramNodeConnection instances whose target is this node.
                    connections.AddRange(connectionPoint.Connections.Where(o => o.ToConnectionPoint.Connectable == this).OfType<ViewDiagramNodeConnection>());
                }

                return connections;
            }
        }

        /// <summary>
        /// Gives a new node a freshly generated GUID identifier.
        /// </summary>
        protected ViewDiagramNode(ViewDiagramModel diagramModel)
            : this(GuidIdentifier.NewGuid, diagramModel)
        {
        }

        protected ViewDiagramNode(Identifier identifier, ViewDiagramModel diagramModel)
        {
            _diagramModel = diagramModel;

            Id = identifier;
            // The points are created before BottomConnectionXPosition is set, because that setter
            // writes to BottomConnectionPoint.
            BottomConnectionPoint = new ViewDiagramNodeConnectionPoint(this, Edge.Bottom);
            LeftConnectionPoint = new ViewDiagramNodeConnectionPoint(this, Edge.Left);

            // The value 20 differs from the field's default of 0, so the setter goes past its
            // equality check and installs the PositionCalculator.
            BottomConnectionXPosition = 20;

            ConnectionPoints.Add(BottomConnectionPoint);
            ConnectionPoints.Add(LeftConnectionPoint);

            // _isVisible starts false, so this assignment raises IsVisible changed and makes new
            // nodes visible by default.
            IsVisible = true;
        }

        /// <summary>
        /// The serializer service builds the concrete node from the element, and the shared
        /// attributes are then applied on top. Bounds is required, while Description, ZOrder
        /// (default 0) and Data are optional. Any failure is logged and rethrown.
        /// </summary>
        public static ViewDiagramNode FromXml(XElement element, ViewDiagramModel diagramModel)
        {
            try
            {
                var node = ServiceFactory.Current.GetSingleton<IViewDiagramNodeXmlSerializer>().Deserialize(element, diagramModel);

                node.Description = element.OptionalAttribute(nameof(Description));
                node.ZOrder = element.OptionalAttribute(nameof(ZOrder), 0d);

                // The Rect type converter parses the same string format that ToXml writes with
                // ConvertToString.
                var converter = TypeDescriptor.GetConverter(typeof(Rect));
                node.Bounds = (Rect)converter.ConvertFromString(element.RequiredAttribute(nameof(Bounds)));

                node.Data = element.OptionalAttribute(nameof(Data));
                // The "ID" attribute, when present, is parsed into an Identifier and replaces the
                // identifier the node was created with.
                node.Id = element.OptionalAttribute<string>("ID").IfNotNull(Identifier.Parse);

                return node;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deserializing node");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Equality depends only on Id, so two distinct instances that carry the same identifier
        /// compare equal, whatever their IIdentifierProvider type.
        /// </summary>
        public bool Equals(IIdentifierProvider other)
        {
            if (ReferenceEquals(null, other)) return false;

            return Id == other.Id;
        }

        public void Dispose()
        {
        }

        public XElement ToXml()
        {
            try
            {
                var element = ServiceFactory.Current.GetSingleton<IViewDiagramNodeXmlSerializer>().Serialize(this);

                element.SetAttributeValue(nameof(Description), Description);

                var converter = TypeDescriptor.GetConverter(typeof(Rect));
                // Written with the Rect converter so that FromXml can parse it back.
                element.SetAttributeValue(nameof(Bounds), converter.ConvertToString(Bounds));
                element.SetAttributeValue(nameof(ZOrder), Convert.ToString(ZOrder));
                element.SetAttributeValue(nameof(Data), Convert.ToString(Data));
                element.SetAttributeValue("ID", Convert.ToString(Id));
                // Parent is cast to IIdentifierProvider for its Id; a node without a parent gets
                // an empty value. FromXml does not read this attribute.
                element.SetAttributeValue("Parent", Convert.ToString(Parent.IfNotNull(o => ((IIdentifierProvider)o).Id)));

                return element;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "serializing node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Builds a dotted path by following the first inbound node up to a node with no parents.
        /// For example, a root named Order with child Lines and grandchild Qty gives
        /// "Order.Lines.Qty" for Qty.
        /// </summary>
        public string GetQualifiedName()
        {
            try
            {
                var qualifiedName = Name;

                if (InboundConnectedNodes.Any())
                {
                    qualifiedName = $"{InboundConnectedNodes.First().GetQualifiedName()}.{Name}";
                }

                return qualifiedName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting qualified name for node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Rejects a null identifier through Guard before assigning. The Id setter raises a change
        /// event only when the value actually differs.
        /// </summary>
        public void ChangeId(Identifier newId)
        {
            try
            {
                Guard.NullArgument(newId, nameof(newId));
                Id = newId;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "changing identifier on [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            return $"Name: {Name}, Description: {Description}";
        }

        /// <summary>
        /// Defaults to no compatible children; subtypes override this and the two checks below to
        /// allow children.
        /// </summary>
        public virtual bool SupportsCompatibleChildren(IOperatingContext operatingContext)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether ViewDiagramNode [{0}] supports compatible children", this);
                throw;
            }
        }

        /// <summary>
        /// The default offers no view elements that could be added as children.
        /// </summary>
        public virtual IEnumerable<IViewElementDefinition> FindCompatibleViewElements(IOperatingContext operatingContext)
        {
            try
            {
                return Enumerable.Empty<IViewElementDefinition>();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving compatible view elements");
                throw;
            }
        }

        /// <summary>
        /// The default rejects every element; IsCompatibleChildNode and CanConnectNode both rely on
        /// this method.
        /// </summary>
        public virtual bool IsCompatibleChildViewElement(IViewElementDefinition potentialChildViewElement, IOperatingContext operatingContext)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether View Element [{0}] is compatible with ViewDiagramNode [{1}]", potentialChildViewElement, this);
                throw;
            }
        }

        /// <summary>
        /// Only a node that implements IViewElementProvider can qualify; its ViewElement is passed
        /// to the virtual element check, and any other node yields false.
        /// </summary>
        public bool IsCompatibleChildNode(ViewDiagramNode potentialChildNode, IOperatingContext operatingContext)
        {
            try
            {
                return potentialChildNode is IViewElementProvider provider && IsCompatibleChildViewElement(provider.ViewElement, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether View Element Provider is compatible with ViewDiagramNode [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The compatibility check runs first. After that, this node's bottom point must be able to
        /// originate a connection and the target node must accept one.
        /// </summary>
        public bool CanConnectNode(ViewDiagramNode nodeToConnect, IOperatingContext operatingContext)
        {
            try
            {
                if (!IsCompatibleChildNode(nodeToConnect, operatingContext))
                {
                    return false;
                }

                return BottomConnectionPoint.CanOriginateNewConnections && nodeToConnect.CanReceiveNewConnections;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if can connect [{0}] to [{1}]", this, nodeToConnect);
                throw;
            }
        }

        [NotifyPropertyChangedInvocator]
        public void RaisePropertyChanged(string propertyName)
        {
            try
            {
                // Goes through the base OnPropertyChanged; any exception from a handler is logged
                // with the property name and rethrown.
                OnPropertyChanged(propertyName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "raising property changed event for [{0}]", propertyName);
                throw;
            }
        }

        /// <summary>
        /// Walks up through inbound nodes and sets IsCollapsed to false on every ancestor. The
        /// IsCollapsed setter then makes each ancestor's children visible, which brings this node
        /// into view; the node's own collapsed state is left unchanged.
        /// </summary>
        public void ExpandParents()
        {
            try
            {
                UpdateRecursive(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "expanding parents of [{0}]", this);
                throw;
            }

            void UpdateRecursive(ViewDiagramNode o)
            {
                foreach (var node in o.InboundConnectedNodes)
                {
                    node.IsCollapsed = false;
                    UpdateRecursive(node);
                }

                // Inbound connections are refreshed after their source nodes have been expanded.
                foreach (var connection in o.InboundConnections)
                {
                    connection.RaiseVisibilityChanged();
                }
            }
        }

        /// <summary>
        /// Places the bottom connection point on the bottom edge at a fixed offset from the left.
        /// For example, with Left 100, Bottom 60 and offset 20, the point is (120, 60).
        /// </summary>
        private class PositionCalculator : IPositionCalculator
        {
            private readonly int _xPosition;

            public PositionCalculator(int xPosition)
            {
                _xPosition = xPosition;
            }

            public Point GetPosition(Rect bounds)
            {
                return new Point(bounds.Left + _xPosition, bounds.Bottom);
            }
        }
    }
}
