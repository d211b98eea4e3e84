// Stand-in for Mindscape WpfDiagramming's DiagramSurface selection and marquee events (the studio's process editor
// and namespace explorer handle them): dragging with the left button over the surface's background draws a marquee.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Mindscape.WpfDiagramming
{
    public partial class MarqueeDragDeltaEventArgs : EventArgs
    {
        public MarqueeDragDeltaEventArgs(Rect marquee) { Marquee = marquee; }
        public Rect Marquee { get; }
        public bool Handled { get; set; }
    }

    public class MarqueeDragCompletedEventArgs : EventArgs
    {
        public MarqueeDragCompletedEventArgs(Rect marquee) { Marquee = marquee; }
        public Rect Marquee { get; }
        public bool Handled { get; set; }
    }

    public partial class DiagramSurface
    {
        private Point? marqueeStart;

        public event PropertyChangedEventHandler SelectedElementChanged;
        public event EventHandler SelectedElementsChanged;
        public event EventHandler<MarqueeDragDeltaEventArgs> MarqueeDragDelta;
        public event EventHandler<MarqueeDragCompletedEventArgs> MarqueeDragCompleted;

        /// <summary>Raises SelectedElementChanged and SelectedElementsChanged after the selection changed.</summary>
        protected internal void OnSelectionChanged()
        {
            SelectedElementChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedElement"));
            SelectedElementsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            marqueeStart = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (marqueeStart is Point start && e.LeftButton == MouseButtonState.Pressed)
            {
                var args = new MarqueeDragDeltaEventArgs(new Rect(start, e.GetPosition(this)));
                FindContainedElements(args);
                MarqueeDragDelta?.Invoke(this, args);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (marqueeStart is Point start)
            {
                marqueeStart = null;
                MarqueeDragCompleted?.Invoke(this, new MarqueeDragCompletedEventArgs(new Rect(start, e.GetPosition(this))));
            }
        }
    }
}
