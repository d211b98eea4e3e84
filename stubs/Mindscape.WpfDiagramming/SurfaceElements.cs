// Stand-in for Mindscape WpfDiagramming's diagram elements and the DiagramSurface members the studio calls: the surface
// keeps one element per node and connection of its diagram (shown on its canvas), their selection, zoom, viewport,
// drag action and dirty flag; the thumbs that move nodes and relocate connection ends.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Mindscape.WpfDiagramming.Foundation;

namespace Mindscape.WpfDiagramming
{
    public enum DiagramSurfaceDragAction
    {
        DragOperation,
        RubberBandSelect,
        DrawMarquee,
        PanSurface
    }

    /// <summary>Shows one node or connection of a surface's diagram (its content); can be selected.</summary>
    public abstract class DiagramElement : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(DiagramElement),
                new PropertyMetadata(false, (d, e) => ((DiagramElement)d).Surface?.OnSelectionChanged()));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        internal DiagramSurface Surface { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Surface != null)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) IsSelected = !IsSelected;
                else Surface.SelectedElement = this;
            }
        }
    }

    public partial class DiagramNodeElement
    {
        internal DiagramNodeElement(IDiagramNode node)
        {
            Content = node;
            SetBinding(Canvas.LeftProperty, new Binding("Bounds.X") { Source = node });
            SetBinding(Canvas.TopProperty, new Binding("Bounds.Y") { Source = node });
            SetBinding(WidthProperty, new Binding("Bounds.Width") { Source = node });
            SetBinding(HeightProperty, new Binding("Bounds.Height") { Source = node });
        }

        public DiagramNodeElement()
        {
        }
    }

    /// <summary>Shows one connection: its content is the connection.</summary>
    public class DiagramConnectionElement : DiagramElement
    {
        public IDiagramConnection Connection => Content as IDiagramConnection;
        public IDiagramConnectionPoint FromConnectionPoint => Connection?.FromConnectionPoint;
        public IDiagramConnectionPoint ToConnectionPoint => Connection?.ToConnectionPoint;
    }

    /// <summary>The thumb on a node element that moves the node.</summary>
    public class MoveThumb : Thumb
    {
    }

    /// <summary>The thumb at a connection's end that moves the end to another connection point.</summary>
    public class ConnectionRelocatorThumb : Thumb
    {
        public DiagramConnectionElement ConnectionElement { get; set; }
    }

    public partial class MarqueeDragDeltaEventArgs
    {
        /// <summary>The node elements whose bounds lie inside the marquee.</summary>
        public IList<DiagramNodeElement> ContainedNodeElements { get; internal set; } = new List<DiagramNodeElement>();

        /// <summary>The node and connection elements inside the marquee (a connection when both its ends are).</summary>
        public IList<DiagramElement> ContainedElements { get; internal set; } = new List<DiagramElement>();
    }

    public partial class DiagramSurface
    {
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(DiagramSurface), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IsDirtyProperty =
            DependencyProperty.Register(nameof(IsDirty), typeof(bool), typeof(DiagramSurface), new PropertyMetadata(false));

        private IDiagramModel shownDiagram;
        private DiagramElement selectedElement;

        /// <summary>One element per node and connection of the diagram, kept in step with it.</summary>
        public ObservableCollection<DiagramElement> DiagramElements { get; } = new ObservableCollection<DiagramElement>();

        public IEnumerable<DiagramNodeElement> NodeElements => DiagramElements.OfType<DiagramNodeElement>();

        public IEnumerable<DiagramConnectionElement> ConnectionElements => DiagramElements.OfType<DiagramConnectionElement>();

        public IEnumerable<DiagramElement> SelectedElements => DiagramElements.Where(element => element.IsSelected).ToList();

        /// <summary>The nodes and connections shown by the selected elements.</summary>
        public IEnumerable<object> SelectedItems => SelectedElements.Select(element => element.Content).ToList();

        /// <summary>Setting an element selects it alone; null clears the selection.</summary>
        public DiagramElement SelectedElement
        {
            get => selectedElement != null && selectedElement.IsSelected ? selectedElement : SelectedElements.FirstOrDefault();
            set
            {
                selectedElement = value;
                foreach (var element in DiagramElements.Where(element => element != value))
                    element.IsSelected = false;
                if (value != null) value.IsSelected = true;
                OnSelectionChanged();
            }
        }

        /// <summary>The node or connection of the selected element; setting one selects its element.</summary>
        public object SelectedItem
        {
            get => SelectedElement?.Content;
            set => SelectedElement = value == null ? null : DiagramElements.FirstOrDefault(element => element.Content == value);
        }

        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            private set => SetValue(IsDirtyProperty, value);
        }

        public DiagramSurfaceDragAction DragAction { get; set; }

        public ISnapLineDrawing SnapLineDrawing { get; set; }

        public object Formatter { get; set; }

        public void SetDirty() => IsDirty = true;

        public void ClearDirty() => IsDirty = false;

        /// <summary>Marks the point an undo would return to; this stand-in keeps no undo history.</summary>
        public void TakeSnapshot()
        {
        }

        /// <summary>The visible area in diagram coordinates.</summary>
        public Rect GetViewport()
        {
            var viewer = ScrollViewer;
            if (viewer == null) return new Rect(0, 0, ActualWidth / Zoom, ActualHeight / Zoom);
            return new Rect(viewer.HorizontalOffset / Zoom, viewer.VerticalOffset / Zoom, viewer.ViewportWidth / Zoom, viewer.ViewportHeight / Zoom);
        }

        /// <summary>Scrolls so the given area (diagram coordinates) starts at the top left of the view.</summary>
        public void SetViewport(Rect viewport)
        {
            ScrollViewer?.ScrollToHorizontalOffset(viewport.X * Zoom);
            ScrollViewer?.ScrollToVerticalOffset(viewport.Y * Zoom);
        }

        /// <summary>Converts bounds on the surface to diagram coordinates.</summary>
        public Rect GetLogicalBounds(Rect bounds)
        {
            var viewport = GetViewport();
            return new Rect(viewport.X + bounds.X / Zoom, viewport.Y + bounds.Y / Zoom, bounds.Width / Zoom, bounds.Height / Zoom);
        }

        /// <summary>The mouse position in diagram coordinates.</summary>
        public Point GetMousePosition() => GetLogicalBounds(new Rect(Mouse.GetPosition(this), new Size())).Location;

        public DiagramElement FindMouseOverElement() => DiagramElements.FirstOrDefault(element => element.IsMouseOver);

        /// <summary>Fills ContainedNodeElements/ContainedElements for a marquee drawn on the surface.</summary>
        internal void FindContainedElements(MarqueeDragDeltaEventArgs e)
        {
            var marquee = GetLogicalBounds(e.Marquee);
            e.ContainedNodeElements = NodeElements.Where(element => element.Node != null && marquee.Contains(element.Node.Bounds)).ToList();
            e.ContainedElements = e.ContainedNodeElements.Cast<DiagramElement>()
                .Concat(ConnectionElements.Where(element => element.Connection != null
                    && e.ContainedNodeElements.Any(node => node.Node == element.Connection.FromConnectionPoint?.Connectable)
                    && e.ContainedNodeElements.Any(node => node.Node == element.Connection.ToConnectionPoint?.Connectable)))
                .ToList();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DiagramProperty)
            {
                if (shownDiagram != null)
                {
                    shownDiagram.Nodes.CollectionChanged -= OnDiagramItemsChanged;
                    shownDiagram.Connections.CollectionChanged -= OnDiagramItemsChanged;
                }
                shownDiagram = Diagram;
                DiagramElements.Clear();
                if (shownDiagram != null)
                {
                    shownDiagram.Nodes.CollectionChanged += OnDiagramItemsChanged;
                    shownDiagram.Connections.CollectionChanged += OnDiagramItemsChanged;
                    foreach (var node in shownDiagram.Nodes) AddElement(node);
                    foreach (var connection in shownDiagram.Connections) AddElement(connection);
                }
            }
        }

        private void OnDiagramItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                DiagramElements.Clear();
                foreach (var node in shownDiagram.Nodes) AddElement(node);
                foreach (var connection in shownDiagram.Connections) AddElement(connection);
                return;
            }
            foreach (var item in e.OldItems ?? new object[0])
                DiagramElements.Remove(DiagramElements.FirstOrDefault(element => element.Content == item));
            foreach (var item in e.NewItems ?? new object[0])
                AddElement(item);
        }

        private void AddElement(object item)
        {
            DiagramElement element = item is IDiagramNode node
                ? new DiagramNodeElement(node)
                : (DiagramElement)new DiagramConnectionElement { Content = item };
            element.Surface = this;
            DiagramElements.Add(element);
        }
    }
}
