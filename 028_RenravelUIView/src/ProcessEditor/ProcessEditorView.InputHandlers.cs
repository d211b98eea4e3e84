/*
 * Turns pointer and keyboard input on the process diagram surface into view model updates. A
 * finished node move, or a connection end moved onto a different node, runs the view model's
 * drag-completed command with the current mouse position. The left button chooses between panning
 * and marquee selection. Marquee drags select top-level nodes and connections, clear nested nodes,
 * and then push the resulting selection to the view model through the selection-changed handler.
 * Return in the search box runs the search command.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Renravel.Common.Extension;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Process;
    using Mindscape.WpfDiagramming;
    using Mindscape.WpfDiagramming.Foundation;
    using Prism.Commands;
    using Application = System.Windows.Application;
    using Point = System.Windows.Point;
    using Rect = System.Windows.Rect;
    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    /// Interaction logic for ProcessEditorView.xaml.
    /// </summary>
    public partial class ProcessEditorView : IProcessEditorView
    {
        /// <summary>
        /// Code to to set nodes to drag completed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Drag event arguments.</param>
        [SuppressMessage( "Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling is OK here..." )]
        private void DiagramSurface_BoxThumb_DragCompleted( object sender, DragCompletedEventArgs e )
        {
            // A move counts only if it travelled more than 5 units along either axis, so a 3 by 4
            // drag is ignored. The second test returns false for any source other than a
            // connection relocator thumb, so it only matters when a connection end was dragged.
            if(
                ( e.OriginalSource is MoveThumb
                    && ( Math.Abs( e.HorizontalChange ) > 5 || Math.Abs( e.VerticalChange ) > 5 ) )
                || this.ConnectionRelocatorConnectablesChanged( e ) )
            {
                // The position is stored before Execute, so it is already current when the command
                // runs.
                this.ViewModel.CurrentMousePosition = this.DiagramSurface.GetMousePosition();
                this.ViewModel.NodeDragCompletedCommand.Execute();
            }
        }

        /// <summary>
        /// Trap left mouse down to set marquee mode.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            // Other buttons leave DragAction unchanged, so the surface keeps whatever mode the
            // last left press set.
            if( e.ChangedButton == MouseButton.Left )
            {
                // Control with left drag pans the surface; a plain left drag draws a selection
                // marquee.
                if( Keyboard.Modifiers.HasFlag( ModifierKeys.Control ) )
                {
                    this.DiagramSurface.DragAction = DiagramSurfaceDragAction.PanSurface;
                }
                else
                {
                    this.DiagramSurface.DragAction = DiagramSurfaceDragAction.DrawMarquee;
                }
            }
        }

        /// <summary>
        /// Callback to handle the drag completed event of the marquee.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        [SuppressMessage( "Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Reviewed - suppression is OK here." )]
        private void DiagramSurface_MarqueeDragCompleted( object sender, MarqueeDragCompletedEventArgs e )
        {
            // A node is hit when its bounds overlap the marquee at all, not only when it lies
            // fully inside.
            bool Test( DiagramNodeElement node ) => node.Node.Bounds.IntersectsWith( e.Marquee );

            // Nodes with a parent are nested and are deselected even when hit, so a marquee
            // selects only top-level nodes.
            foreach( DiagramNodeElement node in this.DiagramSurface.NodeElements.Where( Test ).Where( node => node.Node.Parent != null ) )
            {
                node.IsSelected = false;
            }

            bool SecondTest( DiagramNodeElement node ) => node.Node.Bounds.IntersectsWith( e.Marquee );

            foreach( DiagramNodeElement node in this.DiagramSurface.NodeElements.Where( SecondTest ).Where( node => node.Node.Parent == null ) )
            {
                node.IsSelected = true;
            }

            // Connections are judged only when both ends are nodes; any other connection keeps its
            // selection state.
            foreach( DiagramConnectionElement connectionElement in this.DiagramSurface.ConnectionElements )
            {
                if( connectionElement.FromConnectionPoint.Connectable is DiagramNode fromNode
                    && connectionElement.ToConnectionPoint.Connectable is DiagramNode toNode )
                {
                    // A connection is selectable only when both of its nodes are top-level; if
                    // either end is nested, it is deselected.
                    if( fromNode.Parent == null && toNode.Parent == null )
                    {
                        // Each segment is tested through the rectangle spanned by its two end
                        // points. A hit on any segment selects the connection, and a connection
                        // with no hit keeps its current state.
                        foreach( DiagramConnectionSegment segment in connectionElement.Connection.Segments )
                        {
                            Rect connectionRect = new Rect( segment.StartPoint, segment.EndPoint );
                            if( connectionRect.IntersectsWith( e.Marquee ) )
                            {
                                connectionElement.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        connectionElement.IsSelected = false;
                    }
                }
            }

            // The surface is passed as sender because the handler ignores any other sender type.
            // This copies the final marquee selection to the view model.
            this.DiagramSurface_SelectedElements_Changed( this.DiagramSurface, EventArgs.Empty );

            e.Handled = true;
        }

        /// <summary>
        /// Callback to handle the drag delta event of the marquee.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_MarqueeDragDelta( object sender, MarqueeDragDeltaEventArgs e )
        {
            // Catches nodes that are still selected but have fallen outside the marquee as it
            // shrinks or moves.
            bool ContainsTest( DiagramNodeElement node ) => node.IsSelected && !e.ContainedNodeElements.Contains( node );

            // Runs on every drag step, so selection follows the marquee live under the same
            // top-level-only rule as the completed drag.
            foreach( DiagramNodeElement node in e.ContainedNodeElements.Where( node => node.Node.Parent != null ) )
            {
                node.IsSelected = false;
            }

            foreach( DiagramNodeElement node in e.ContainedNodeElements.Where( node => node.Node.Parent == null ) )
            {
                node.IsSelected = true;
            }

            foreach( DiagramNodeElement node in this.DiagramSurface.NodeElements.Where( ContainsTest ) )
            {
                node.IsSelected = false;
            }

            foreach( DiagramConnectionElement connectionElement in this.DiagramSurface.ConnectionElements )
            {
                // Unlike the completed drag, connection selection here simply mirrors whether the
                // surface reports the connection as contained.
                connectionElement.IsSelected = e.ContainedElements.Contains( connectionElement );
            }

            this.DiagramSurface_SelectedElements_Changed( this.DiagramSurface, EventArgs.Empty );

            e.Handled = true;
        }

        /// <summary>
        /// Traps the return key for searches.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Key event arguments.</param>
        private void SearchQueryTextBox_PreviewKeyDown( object sender, KeyEventArgs e )
        {
            // The key event is not marked handled, so Return still reaches the text box after the
            // search starts.
            if( e.Key == Key.Return )
            {
                this.ViewModel.SearchCommand.Execute();
            }
        }
    }
}
