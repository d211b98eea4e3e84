// Stand-in for Mindscape WpfDiagramming (namespace Mindscape.WpfDiagramming): the diagram model, connection points and edges.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Mindscape.WpfDiagramming.Foundation;

namespace Mindscape.WpfDiagramming
{
    public enum Edge
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>A place on a node's edge where connections start or end.</summary>
    public class DiagramConnectionPoint : IDiagramConnectionPoint
    {
        private readonly List<IDiagramConnection> _connections = new List<IDiagramConnection>();

        public DiagramConnectionPoint(IDiagramConnectable connectable, Edge edge)
            : this(connectable, edge, 0)
        {
        }

        public DiagramConnectionPoint(IDiagramConnectable connectable, Edge edge, ConnectionPointDirection flowDirection)
            : this(connectable, edge, 0)
        {
            FlowDirection = flowDirection;
        }

        public DiagramConnectionPoint(IDiagramConnectable connectable, Edge edge, int index)
        {
            Connectable = connectable;
            Edge = edge;
            Index = index;
            FlowDirection = (ConnectionPointDirection)(int)edge;
        }

        public IDiagramConnectable Connectable { get; }
        public Edge Edge { get; }
        public int Index { get; }
        public ConnectionPointDirection FlowDirection { get; }

        public IEnumerable<IDiagramConnection> Connections => _connections;

        /// <summary>Places the point on its node; without one the point sits in the middle of its edge.</summary>
        public IPositionCalculator PositionCalculator { get; set; }

        /// <summary>Where the point is in the diagram.</summary>
        public Point Position
        {
            get
            {
                var bounds = (Connectable as IDiagramPositionable)?.Bounds ?? Rect.Empty;
                if (bounds.IsEmpty)
                    return new Point();
                if (PositionCalculator != null)
                    return PositionCalculator.GetPosition(bounds);
                switch (Edge)
                {
                    case Edge.Left: return new Point(bounds.Left, bounds.Top + bounds.Height / 2);
                    case Edge.Top: return new Point(bounds.Left + bounds.Width / 2, bounds.Top);
                    case Edge.Right: return new Point(bounds.Right, bounds.Top + bounds.Height / 2);
                    default: return new Point(bounds.Left + bounds.Width / 2, bounds.Bottom);
                }
            }
        }

        public virtual bool CanOriginateNewConnections => Connectable != null && Connectable.CanOriginateNewConnections;

        public virtual void AddConnection(IDiagramConnection connection)
        {
            if (!_connections.Contains(connection))
                _connections.Add(connection);
        }

        public virtual void RemoveConnection(IDiagramConnection connection)
        {
            _connections.Remove(connection);
        }
    }

    /// <summary>
    /// A diagram: its nodes and connections. Adding a connection lists it on both its connection points; removing it
    /// takes it off again.
    /// </summary>
    public class Diagram : IDiagramModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Diagram()
        {
            Nodes = new ObservableCollection<IDiagramNode>();
            Connections = new ObservableCollection<IDiagramConnection>();
            Nodes.CollectionChanged += OnNodesChanged;
            Connections.CollectionChanged += OnConnectionsChanged;
        }

        public ObservableCollection<IDiagramNode> Nodes { get; }
        public ObservableCollection<IDiagramConnection> Connections { get; }
        public IDiagramNodeRemover NodeRemover { get; set; }
        public IDiagramConnectionRemover ConnectionRemover { get; set; }
        public IDiagramConnectionRelocator ConnectionRelocator { get; set; }
        public IDiagramConnectionBuilder DefaultConnectionBuilder { get; set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var node in (e.OldItems ?? new object[0]).OfType<DiagramModelElement>())
                node.Diagram = null;
            foreach (var node in (e.NewItems ?? new object[0]).OfType<DiagramModelElement>())
                node.Diagram = this;
        }

        private void OnConnectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var connection in (e.OldItems ?? new object[0]).OfType<DiagramConnection>())
                connection.Detach();
            foreach (var connection in (e.NewItems ?? new object[0]).OfType<DiagramConnection>())
                connection.Attach(this);
        }
    }
}

namespace Mindscape.WpfDiagramming
{
    /// <summary>Whether a node property is shown in the diagram's property grid.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyBrowsableAttribute : Attribute
    {
        public PropertyBrowsableAttribute(bool browsable) { Browsable = browsable; }
        public bool Browsable { get; }
    }
}

namespace Mindscape.WpfDiagramming
{
    public enum NodeTextPositionType
    {
        Inside
    }

    /// <summary>Marks the node property shown as the node's text, and where the text is drawn.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NodeTextAttribute : Attribute
    {
        public NodeTextAttribute(NodeTextPositionType position) { Position = position; }
        public NodeTextPositionType Position { get; }
    }
}
