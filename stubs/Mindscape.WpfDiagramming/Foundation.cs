// Stand-in for Mindscape WpfDiagramming (namespace Mindscape.WpfDiagramming.Foundation): the diagram model's
// interfaces and the plain node, connection and event types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Mindscape.WpfDiagramming;

namespace Mindscape.WpfDiagramming.Foundation
{
    public interface IDiagramZOrderable
    {
        double ZOrder { get; set; }
    }

    public interface IDiagramPositionable
    {
        Rect Bounds { get; set; }
        IDiagramPositionable Parent { get; }
        event EventHandler BoundsChanged;
    }

    public interface IDiagramConnectable
    {
        IDiagramConnectionPoint DefaultConnectionPoint { get; }
        bool CanOriginateNewConnections { get; }
        bool CanReceiveNewConnections { get; }
    }

    public interface IDiagramElement : INotifyPropertyChanged
    {
        IDiagramModel Diagram { get; }
    }

    public interface IDiagramNode : IDiagramElement, IDiagramConnectable, IDiagramPositionable, IDiagramZOrderable
    {
        object Data { get; set; }
        IList<DiagramConnectionPoint> ConnectionPoints { get; }
    }

    public interface IDiagramConnectionPoint
    {
        IDiagramConnectable Connectable { get; }
        Edge Edge { get; }
        IEnumerable<IDiagramConnection> Connections { get; }
        bool CanOriginateNewConnections { get; }
        void AddConnection(IDiagramConnection connection);
        void RemoveConnection(IDiagramConnection connection);
    }

    public interface IDiagramConnection : IDiagramElement, IDiagramZOrderable
    {
        IDiagramConnectionPoint FromConnectionPoint { get; set; }
        IDiagramConnectionPoint ToConnectionPoint { get; set; }
        IList<DiagramConnectionSegment> Segments { get; }
    }

    public interface IDiagramModel
    {
        ObservableCollection<IDiagramNode> Nodes { get; }
        ObservableCollection<IDiagramConnection> Connections { get; }
        IDiagramNodeRemover NodeRemover { get; set; }
        IDiagramConnectionRemover ConnectionRemover { get; set; }
        IDiagramConnectionRelocator ConnectionRelocator { get; set; }
        IDiagramConnectionBuilder DefaultConnectionBuilder { get; set; }
    }

    public interface IDiagramNodeRemover
    {
        void RemoveNodes(IDiagramModel model, IList<IDiagramNode> nodes);
    }

    public interface IDiagramConnectionRemover
    {
        void RemoveConnections(IDiagramModel model, IList<IDiagramConnection> connections);
    }

    public interface IDiagramConnectionBuilder
    {
        void CreateConnection(IDiagramModel diagram, IDiagramConnectionPoint fromConnectionPoint, IDiagramConnectionPoint toConnectionPoint);
        bool CanCreateConnection(IDiagramModel diagram, IDiagramConnectionPoint connectionPoint, ConnectionDropTarget dropTarget);
    }

    public interface IDiagramConnectionRelocator
    {
        bool CanRelocateConnection(IDiagramModel diagram, IDiagramConnection connection, IDiagramConnectionPoint connectionPoint, ConnectionDropTarget dropTarget);
        void RelocateConnection(ConnectionRelocationInfo info);
        void UndoRelocation(ConnectionRelocationInfo info);
    }

    public interface IPathfinder
    {
        /// <summary>Gives the points a connection passes through between its two ends.</summary>
        IList<Point> FindPath(Point from, Edge fromEdge, Point to, Edge toEdge);
    }

    public interface IPositionCalculator
    {
        Point GetPosition(Rect bounds);
    }

    public enum ConnectionEnd
    {
        Source
    }

    public enum ConnectionPointDirection
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>Where a dragged connection end would land.</summary>
    public class ConnectionDropTarget
    {
        public ConnectionDropTarget(IDiagramConnectable connectable, IDiagramConnectionPoint connectionPoint, ConnectionEnd connectionEnd)
        {
            Connectable = connectable;
            ConnectionPoint = connectionPoint;
            ConnectionEnd = connectionEnd;
        }

        public IDiagramConnectable Connectable { get; }
        public IDiagramConnectionPoint ConnectionPoint { get; }
        public ConnectionEnd ConnectionEnd { get; }
    }

    /// <summary>The old and new ends of a connection being moved.</summary>
    public class ConnectionRelocationInfo
    {
        public ConnectionRelocationInfo(IDiagramConnection connection, IDiagramConnectionPoint oldSource, IDiagramConnectionPoint oldDestination, IDiagramConnectionPoint newSource, IDiagramConnectionPoint newDestination)
        {
            Connection = connection;
            OldSource = oldSource;
            OldDestination = oldDestination;
            NewSource = newSource;
            NewDestination = newDestination;
        }

        public IDiagramConnection Connection { get; }
        public IDiagramConnectionPoint OldSource { get; }
        public IDiagramConnectionPoint OldDestination { get; }
        public IDiagramConnectionPoint NewSource { get; }
        public IDiagramConnectionPoint NewDestination { get; }
    }

    /// <summary>A straight piece of a connection's route.</summary>
    public class DiagramConnectionSegment
    {
        public DiagramConnectionSegment(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    /// <summary>Base of nodes and connections: property change notification and the diagram holding them.</summary>
    public abstract class DiagramModelElement : IDiagramElement
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IDiagramModel Diagram { get; internal set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A node: bounds, z-order, data and its connection points.</summary>
    public class DiagramNode : DiagramModelElement, IDiagramNode
    {
        private readonly List<DiagramConnectionPoint> _connectionPoints = new List<DiagramConnectionPoint>();
        private Rect _bounds;
        private double _zOrder;
        private object _data;

        public event EventHandler BoundsChanged;

        public Rect Bounds
        {
            get => _bounds;
            set
            {
                if (_bounds == value)
                    return;
                _bounds = value;
                OnPropertyChanged(nameof(Bounds));
                OnBoundsChanged();
            }
        }

        public double ZOrder
        {
            get => _zOrder;
            set
            {
                if (_zOrder == value)
                    return;
                _zOrder = value;
                OnPropertyChanged(nameof(ZOrder));
            }
        }

        public object Data
        {
            get => _data;
            set
            {
                if (Equals(_data, value))
                    return;
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public virtual IDiagramPositionable Parent => null;

        public virtual IList<DiagramConnectionPoint> ConnectionPoints => _connectionPoints;

        public virtual IDiagramConnectionPoint DefaultConnectionPoint => ConnectionPoints.FirstOrDefault();

        public virtual bool CanOriginateNewConnections => true;

        public virtual bool CanReceiveNewConnections => true;

        protected virtual void OnBoundsChanged()
        {
            BoundsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A connection between two connection points. While it belongs to a diagram it is listed in the
    /// Connections of both its points.
    /// </summary>
    public class DiagramConnection : DiagramModelElement, IDiagramConnection
    {
        private DiagramConnectionPoint _fromConnectionPoint;
        private DiagramConnectionPoint _toConnectionPoint;
        private double _zOrder;

        public DiagramConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint)
            : this(fromConnectionPoint, toConnectionPoint, new List<DiagramConnectionSegment>())
        {
        }

        public DiagramConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint, IList<DiagramConnectionSegment> segments)
        {
            _fromConnectionPoint = fromConnectionPoint;
            _toConnectionPoint = toConnectionPoint;
            Segments = segments ?? new List<DiagramConnectionSegment>();
        }

        public virtual DiagramConnectionPoint FromConnectionPoint
        {
            get => _fromConnectionPoint;
            set => _fromConnectionPoint = Reattach(_fromConnectionPoint, value);
        }

        public virtual DiagramConnectionPoint ToConnectionPoint
        {
            get => _toConnectionPoint;
            set => _toConnectionPoint = Reattach(_toConnectionPoint, value);
        }

        IDiagramConnectionPoint IDiagramConnection.FromConnectionPoint
        {
            get => FromConnectionPoint;
            set => FromConnectionPoint = (DiagramConnectionPoint)value;
        }

        IDiagramConnectionPoint IDiagramConnection.ToConnectionPoint
        {
            get => ToConnectionPoint;
            set => ToConnectionPoint = (DiagramConnectionPoint)value;
        }

        public IList<DiagramConnectionSegment> Segments { get; }

        public virtual IPathfinder Pathfinder => null;

        public object Data { get; set; }

        /// <summary>Routes the connection between its two points with its pathfinder, replacing its segments.</summary>
        protected void ApplyPathfinding()
        {
            if (Pathfinder == null || FromConnectionPoint == null || ToConnectionPoint == null)
                return;
            var points = Pathfinder.FindPath(FromConnectionPoint.Position, FromConnectionPoint.Edge, ToConnectionPoint.Position, ToConnectionPoint.Edge);
            Segments.Clear();
            for (int i = 1; i < points.Count; i++)
                Segments.Add(new DiagramConnectionSegment(points[i - 1], points[i]));
            OnPropertyChanged(nameof(Segments));
        }

        public double ZOrder
        {
            get => _zOrder;
            set
            {
                if (_zOrder == value)
                    return;
                _zOrder = value;
                OnPropertyChanged(nameof(ZOrder));
            }
        }

        internal void Attach(IDiagramModel diagram)
        {
            Diagram = diagram;
            FromConnectionPoint?.AddConnection(this);
            if (ToConnectionPoint != FromConnectionPoint)
                ToConnectionPoint?.AddConnection(this);
        }

        internal void Detach()
        {
            FromConnectionPoint?.RemoveConnection(this);
            ToConnectionPoint?.RemoveConnection(this);
            Diagram = null;
        }

        private DiagramConnectionPoint Reattach(DiagramConnectionPoint oldPoint, DiagramConnectionPoint newPoint)
        {
            if (Diagram != null && oldPoint != null && oldPoint != newPoint && oldPoint != OtherEnd(oldPoint))
                oldPoint.RemoveConnection(this);
            if (Diagram != null && newPoint != null && !newPoint.Connections.Contains(this))
                newPoint.AddConnection(this);
            return newPoint;
        }

        private DiagramConnectionPoint OtherEnd(DiagramConnectionPoint point) => point == _fromConnectionPoint ? _toConnectionPoint : _fromConnectionPoint;
    }
}
