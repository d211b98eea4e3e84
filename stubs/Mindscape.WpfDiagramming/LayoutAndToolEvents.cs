// Stand-in for Mindscape WpfDiagramming's layout algorithm base, connection point thumb, and the routed events a
// diagram surface gets while a toolbox tool is dragged over it (QueryDropPosition) and after a tool's node was
// created (DiagramNodeToolDropped); the studio's view editor handles both.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mindscape.WpfDiagramming.Foundation;

namespace Mindscape.WpfDiagramming.Foundation
{
    /// <summary>Arranges the nodes of a diagram.</summary>
    public abstract class LayoutAlgorithmBase
    {
        public abstract void Run(IDiagramModel model);
    }

    /// <summary>The thumb on a connection point from which a new connection is dragged.</summary>
    public class ConnectionPointThumb : Thumb
    {
    }
}

namespace Mindscape.WpfDiagramming
{
    public class QueryDropPositionEventArgs : RoutedEventArgs
    {
        public QueryDropPositionEventArgs(RoutedEvent routedEvent, IInputElement inputElement, Rect desiredBounds)
            : base(routedEvent)
        {
            InputElement = inputElement;
            DesiredBounds = desiredBounds;
        }

        /// <summary>The element under the mouse (the diagram surface when over one).</summary>
        public IInputElement InputElement { get; }

        /// <summary>Where the dragged node would be placed, in the surface's coordinates.</summary>
        public Rect DesiredBounds { get; }
    }

    public class DiagramNodeToolDroppedEventArgs : RoutedEventArgs
    {
        public DiagramNodeToolDroppedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }

    public partial class ToolThumb
    {
        public static readonly RoutedEvent QueryDropPositionEvent = EventManager.RegisterRoutedEvent(
            "QueryDropPosition", RoutingStrategy.Bubble, typeof(EventHandler<QueryDropPositionEventArgs>), typeof(ToolThumb));

        /// <summary>While dragging over a diagram surface, asks it (and its handlers) about the drop position.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsDragging || !(Window.GetWindow(this) is UIElement root))
                return;
            var hit = root.InputHitTest(e.GetPosition(root)) as DependencyObject;
            while (hit != null && !(hit is DiagramSurface))
                hit = VisualTreeHelper.GetParent(hit);
            if (hit is DiagramSurface surface)
                surface.RaiseEvent(new QueryDropPositionEventArgs(QueryDropPositionEvent, surface, new Rect(e.GetPosition(surface), new Size(0, 0))));
        }
    }

    public partial class DiagramNodeTool
    {
        public static readonly RoutedEvent DiagramNodeToolDroppedEvent = EventManager.RegisterRoutedEvent(
            "DiagramNodeToolDropped", RoutingStrategy.Bubble, typeof(EventHandler<DiagramNodeToolDroppedEventArgs>), typeof(DiagramNodeTool));

        private bool isDroppedEventHooked;

        public DiagramNodeTool()
        {
            // Raised on the surface after the tool's builder has created the node (ToolDropped is handled on template apply).
            Loaded += (sender, args) =>
            {
                if (GetTemplateChild("PART_Thumb") is ToolThumb thumb && !isDroppedEventHooked)
                {
                    isDroppedEventHooked = true;
                    thumb.ToolDropped += (s, e) => e.Surface.RaiseEvent(new DiagramNodeToolDroppedEventArgs(DiagramNodeToolDroppedEvent));
                }
            };
        }
    }
}
