/*
 * Draws the insertion marker shown while dragging over a list: a line along the edge of the target
 * item where the drop would go, with a small filled triangle at each end pointing inward.
 * DropTargetAdorners.Insertion exposes the adorner as a Type, matching the Type-valued
 * DropInfo.DropTargetAdorner. The insertion adorner reads the DropInfo built for the current
 * pointer position. It draws nothing unless the target is an ItemsControl and a target item
 * container was found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvneVex.UI.Controls;
using EvneVex.UI.Extensions;
using Microsoft;

namespace EvneVex.UI.Behaviors
{
    // Since drop target adorners are typically created by the drop target, we'll put
    // a static class here ready to avoid having to hardcode the type name strings all over the place.
    public static class DropTargetAdorners
    {
        public static Type Insertion { get; } = typeof(DropTargetInsertionAdorner);
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        private static readonly PathGeometry _triangle;

        /// <summary>
        /// The triangle runs from (5,0) to (0,-5) to (0,5), so its tip points along +x, 5 units
        /// from its base. It is frozen once so that every adorner instance can share it.
        /// </summary>
        static DropTargetInsertionAdorner()
        {
            var ls2 = new LineSegment(new Point(0, -5), false);
            ls2.Freeze();
            var ls1 = new LineSegment(new Point(0, +5), false);
            ls1.Freeze();

            var pf = new PathFigure();
            pf.StartPoint = new Point(5, 0);
            pf.Segments.Add(ls2);
            pf.Segments.Add(ls1);
            pf.Freeze();

            _triangle = new PathGeometry();
            _triangle.Figures.Add(pf);
            _triangle.Freeze();
        }

        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo) {}

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!(this.DropInfo.VisualTarget is ItemsControl itemsControl))
            {
                return;
            }

            if ((this.DropInfo.VisualTargetItem == null
                ? itemsControl
                : ItemsControl.ItemsControlFromItemContainer(this.DropInfo.VisualTargetItem)) == null)
            {
                return;
            }

            // A grouped target throws here rather than drawing.
            if (this.DropInfo.TargetGroup != null)
            {
                // You need to take care of group, sorry
                throw new NotImplementedException("Grouping support not yet verified.");
            }

            UIElement targetItemContainer = this.DropInfo.VisualTargetItem;
            if (targetItemContainer == null)
            {
                return;
            }

            // Tree items are measured by header only, so the marker sits at the header's edge and
            // not below the whole subtree.
            Size itemSize = targetItemContainer is TreeViewItem tvi ? tvi.GetHeaderSize() : targetItemContainer.RenderSize;
            // The item's rect is expressed in the adorned element's coordinates, which is where
            // drawing happens.
            var rect = new Rect(targetItemContainer.TranslatePoint(new Point(), this.AdornedElement), itemSize);
            Point pnt1;
            Point pnt2;
            double rotation = 0;
            // Without a ScrollViewer the line's end is not clamped.
            var scrollViewerWidth = this.DropInfo.TargetScrollViewer?.ViewportWidth ?? double.MaxValue;
            if (this.DropInfo.VisualTargetOrientation == System.Windows.Controls.Orientation.Vertical)
            {
                // The rect is shifted by the difference between the full and header widths, so its
                // right edge stays at the container's right edge. For example, width 200 and
                // header 150 shift X by 50; the shift is zero for non-tree items.
                rect.X += (targetItemContainer.RenderSize.Width - itemSize.Width);

                if (this.DropInfo.RelativeDropPosition == RelativeDropPosition.After)
                {
                    rect.Y += itemSize.Height;
                }

                // The line is clamped to the visible area: it starts at no less than 0 and ends at
                // no more than the viewport width. For example, a right edge of 300 in a 250-wide
                // viewport ends at 250.
                var lineStartX = Math.Max(0, rect.X);
                var lineEndX = Math.Min(rect.Right, scrollViewerWidth);
                pnt1 = new Point(lineStartX, rect.Y);
                pnt2 = new Point(lineEndX, rect.Y);
            }
            else
            {
                if (this.DropInfo.RelativeDropPosition == RelativeDropPosition.After)
                {
                    rect.X += itemSize.Width;
                }

                // In horizontal layout the marker is a vertical line at the item's left or right
                // edge, and the triangles are turned 90 degrees.
                rotation = 90;
                pnt1 = new Point(rect.X, rect.Top);
                pnt2 = new Point(rect.X, rect.Bottom);
            }

            drawingContext.DrawLine(this.Pen, pnt1, pnt2);
            // At the start the triangle points along the line; at the end it is turned 180
            // degrees, so both tips face inward.
            this.DrawTriangle(drawingContext, pnt1, rotation);
            this.DrawTriangle(drawingContext, pnt2, (180 + rotation));
        }

        private void DrawTriangle(DrawingContext drawingContext, Point origin, double rotation)
        {
            // Translating and then rotating turns the triangle about its own base point; the two
            // Pops undo both transforms in reverse order.
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(rotation));
            drawingContext.DrawGeometry(Pen.Brush, null, _triangle);
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
