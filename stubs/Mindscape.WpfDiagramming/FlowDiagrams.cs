// Stand-in for Mindscape WpfDiagramming (namespace Mindscape.WpfDiagramming.FlowDiagrams): flow diagram model,
// connections and connection points, the elbow pathfinder and the XML serializer of a diagram.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Mindscape.WpfDiagramming.Foundation;

namespace Mindscape.WpfDiagramming.FlowDiagrams
{
    public class FlowDiagramModel : Diagram
    {
    }

    public class FlowDiagramConnectionPoint : DiagramConnectionPoint
    {
        public FlowDiagramConnectionPoint(IDiagramConnectable connectable, Edge edge) : base(connectable, edge) { }
        public FlowDiagramConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection) : base(connectable, edge, flowDirection) { }
        public FlowDiagramConnectionPoint(IDiagramConnectable connectable, Edge edge, int index) : base(connectable, edge, index) { }
    }

    public class FlowDiagramConnection : DiagramConnection
    {
        public FlowDiagramConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint)
            : base(fromConnectionPoint, toConnectionPoint)
        {
        }

        public FlowDiagramConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint, IList<DiagramConnectionSegment> segments)
            : base(fromConnectionPoint, toConnectionPoint, segments)
        {
        }
    }

    /// <summary>Routes a connection with horizontal and vertical pieces only.</summary>
    public class ElbowPathfinder : IPathfinder
    {
        public IList<Point> FindPath(Point from, Edge fromEdge, Point to, Edge toEdge)
        {
            var path = new List<Point> { from };
            bool leavesHorizontally = fromEdge == Edge.Left || fromEdge == Edge.Right;
            if (from.X != to.X && from.Y != to.Y)
                path.Add(leavesHorizontally ? new Point(to.X, from.Y) : new Point(from.X, to.Y));
            path.Add(to);
            return path;
        }
    }

    /// <summary>
    /// Writes a diagram as &lt;Diagram&gt;&lt;Nodes/&gt;&lt;Connections/&gt;&lt;/Diagram&gt; and reads it back. Each node element
    /// carries ID, Bounds and ZOrder; each connection element ID, From/FromIndex and To/ToIndex (node id and the
    /// index of the connection point on that node) and its segments. Subclasses make the diagram, nodes and
    /// connections and give the ids.
    /// </summary>
    public abstract class FlowDiagramXmlSerializer
    {
        protected abstract string GetId(object sourceObject);

        protected abstract Diagram CreateDiagram();

        protected abstract DiagramNode CreateNode(XElement serializedElement);

        protected virtual XElement SerializeNodeCore(DiagramNode node)
        {
            return new XElement(node.GetType().Name);
        }

        protected virtual XElement SerializeConnectionCore(DiagramConnection connection)
        {
            return new XElement(connection.GetType().Name);
        }

        protected virtual DiagramConnection CreateConnection(XElement serializedElement, DiagramConnectionPoint source, DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments)
        {
            return new FlowDiagramConnection(source, destination, segments);
        }

        public XDocument Serialize(Diagram diagram)
        {
            var nodes = new XElement("Nodes");
            foreach (var node in diagram.Nodes.OfType<DiagramNode>())
            {
                var element = SerializeNodeCore(node);
                element.SetAttributeValue("ID", GetId(node));
                if (element.Attribute("Bounds") == null)
                    element.SetAttributeValue("Bounds", node.Bounds.ToString(CultureInfo.InvariantCulture));
                if (element.Attribute("ZOrder") == null)
                    element.SetAttributeValue("ZOrder", node.ZOrder.ToString(CultureInfo.InvariantCulture));
                nodes.Add(element);
            }

            var connections = new XElement("Connections");
            foreach (var connection in diagram.Connections.OfType<DiagramConnection>())
            {
                var element = SerializeConnectionCore(connection);
                element.SetAttributeValue("ID", GetId(connection));
                WriteEnd(element, "From", connection.FromConnectionPoint);
                WriteEnd(element, "To", connection.ToConnectionPoint);
                if (element.Attribute("ZOrder") == null)
                    element.SetAttributeValue("ZOrder", connection.ZOrder.ToString(CultureInfo.InvariantCulture));
                if (connection.Segments.Count > 0)
                    element.Add(new XElement("Segments", connection.Segments.Select(segment => new XElement("Segment",
                        new XAttribute("Start", segment.StartPoint.ToString(CultureInfo.InvariantCulture)),
                        new XAttribute("End", segment.EndPoint.ToString(CultureInfo.InvariantCulture))))));
                connections.Add(element);
            }

            return new XDocument(new XElement("Diagram", nodes, connections));
        }

        public Diagram Deserialize(XDocument document)
        {
            var diagram = CreateDiagram();
            var root = document.Root;
            var nodesById = new Dictionary<string, DiagramNode>();

            foreach (var element in root?.Element("Nodes")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var node = CreateNode(element);
                if (node == null)
                    continue;
                var bounds = (string)element.Attribute("Bounds");
                if (!string.IsNullOrEmpty(bounds))
                    node.Bounds = Rect.Parse(bounds);
                var zOrder = (string)element.Attribute("ZOrder");
                if (!string.IsNullOrEmpty(zOrder))
                    node.ZOrder = double.Parse(zOrder, CultureInfo.InvariantCulture);
                var id = (string)element.Attribute("ID");
                if (id != null)
                    nodesById[id] = node;
                diagram.Nodes.Add(node);
            }

            foreach (var element in root?.Element("Connections")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var source = ReadEnd(element, "From", nodesById);
                var destination = ReadEnd(element, "To", nodesById);
                var segments = (element.Element("Segments")?.Elements("Segment") ?? Enumerable.Empty<XElement>())
                    .Select(segment => new DiagramConnectionSegment(Point.Parse((string)segment.Attribute("Start")), Point.Parse((string)segment.Attribute("End"))))
                    .ToList();
                var connection = CreateConnection(element, source, destination, segments);
                if (connection == null)
                    continue;
                var zOrder = (string)element.Attribute("ZOrder");
                if (!string.IsNullOrEmpty(zOrder))
                    connection.ZOrder = double.Parse(zOrder, CultureInfo.InvariantCulture);
                diagram.Connections.Add(connection);
            }

            return diagram;
        }

        private void WriteEnd(XElement element, string name, DiagramConnectionPoint point)
        {
            if (element.Attribute(name) != null || !(point?.Connectable is DiagramNode node))
                return;
            element.SetAttributeValue(name, GetId(node));
            element.SetAttributeValue(name + "Index", node.ConnectionPoints.IndexOf(point));
        }

        private static DiagramConnectionPoint ReadEnd(XElement element, string name, IDictionary<string, DiagramNode> nodesById)
        {
            var id = (string)element.Attribute(name);
            if (id == null || !nodesById.TryGetValue(id, out var node))
                return null;
            int.TryParse((string)element.Attribute(name + "Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index);
            return index >= 0 && index < node.ConnectionPoints.Count ? node.ConnectionPoints[index] : null;
        }
    }
}
