// Stand-in for Mindscape WpfDiagramming's WPF controls: the diagram surface (a scroll viewer over the diagram's nodes),
// node elements, the toolbox tool whose thumb is dragged onto a surface to create a node, and snap-line drawing.
// Classes are partial so other parts' callers can add the members they use in new files.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Mindscape.WpfDiagramming.Foundation;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Mindscape.WpfDiagramming.Foundation
{
    public interface ISnapSpecifier { }

    public interface ISnapLineDrawing
    {
        Drawing Draw(ISnapSpecifier horizontalSnap, ISnapSpecifier verticalSnap, Rect bounds, double zoom);
    }

    /// <summary>Creates a node in a diagram at the given bounds.</summary>
    public interface IDiagramNodeBuilder
    {
        Size DefaultSize { get; }
        void CreateNode(IDiagramModel diagram, Rect bounds);
    }
}

namespace Mindscape.WpfDiagramming
{
    public class DiagramScrollViewer : ScrollViewer
    {
        /// <summary>Moves the visible area by the given amounts.</summary>
        public void TranslateViewPort(double dx, double dy)
        {
            ScrollToHorizontalOffset(HorizontalOffset + dx);
            ScrollToVerticalOffset(VerticalOffset + dy);
        }
    }

    /// <summary>Shows a diagram's nodes (template part PART_ScrollViewer).</summary>
    public partial class DiagramSurface : Control
    {
        public static readonly DependencyProperty DiagramProperty =
            DependencyProperty.Register(nameof(Diagram), typeof(IDiagramModel), typeof(DiagramSurface), new PropertyMetadata(null));

        static DiagramSurface()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramSurface), new FrameworkPropertyMetadata(typeof(DiagramSurface)));
        }

        public IDiagramModel Diagram
        {
            get => (IDiagramModel)GetValue(DiagramProperty);
            set => SetValue(DiagramProperty, value);
        }

        public DiagramScrollViewer ScrollViewer => GetTemplateChild("PART_ScrollViewer") as DiagramScrollViewer;
    }

    /// <summary>Shows one node: its content is the node.</summary>
    public partial class DiagramNodeElement : DiagramElement
    {
        public IDiagramNode Node => Content as IDiagramNode;
    }

    public class ToolDroppedEventArgs : EventArgs
    {
        public ToolDroppedEventArgs(DiagramSurface surface, Point position) { Surface = surface; Position = position; }
        public DiagramSurface Surface { get; }
        public Point Position { get; }
    }

    /// <summary>The part of a tool that is dragged; dropped over a surface it raises ToolDropped.</summary>
    public partial class ToolThumb : Thumb
    {
        public event EventHandler<ToolDroppedEventArgs> ToolDropped;

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool dragging = IsDragging;
            base.OnMouseLeftButtonUp(e);
            if (!dragging) return;
            var root = Window.GetWindow(this) as UIElement;
            var hit = root?.InputHitTest(e.GetPosition(root)) as DependencyObject;
            while (hit != null && !(hit is DiagramSurface))
                hit = VisualTreeHelper.GetParent(hit);
            if (hit is DiagramSurface surface)
                ToolDropped?.Invoke(this, new ToolDroppedEventArgs(surface, e.GetPosition(surface)));
        }
    }

    /// <summary>A toolbox item; dropping its thumb on a surface makes its builder create a node there.</summary>
    public partial class DiagramNodeTool : ContentControl
    {
        static DiagramNodeTool()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramNodeTool), new FrameworkPropertyMetadata(typeof(DiagramNodeTool)));
        }

        public IDiagramNodeBuilder Builder { get; set; }
        public bool IsDragResizeEnabled { get; set; }
        public object CursorVisual { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Thumb") is ToolThumb thumb)
                thumb.ToolDropped += (s, e) =>
                {
                    if (Builder != null && e.Surface.Diagram != null)
                        Builder.CreateNode(e.Surface.Diagram, new Rect(e.Position, Builder.DefaultSize));
                };
        }
    }
}
