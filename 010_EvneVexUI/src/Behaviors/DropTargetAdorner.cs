using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Base of the adorners drawn over a drop target while dragging; hit testing is off so the
    /// adorner never takes the drop itself.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            this.DropInfo = dropInfo;
            this.IsHitTestVisible = false;
            this.Pen = new Pen(SystemColors.HighlightBrush, 2);
            this.Pen.Freeze();
        }

        public DropInfo DropInfo { get; }

        public Pen Pen { get; set; }
    }
}
