/*
 * Handles the copy and paste commands and rescales the bitmap caches once the zoom debounce timer
 * fires. Copy and paste are passed to the view model and to the paste routine that sets the
 * selection. The timer handler sets every cache to the current zoom, then stops the shared timer
 * and clears it under syncRoot, so the next zoom change creates a new timer.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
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
    [SuppressMessage( "Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The amount of class coupling is ok." )]
    public partial class ProcessEditorView : IProcessEditorView
    {
        /// <summary>
        /// Paste operation.
        /// </summary>
        private void DiagramSurface_Paste( object sender, ExecutedRoutedEventArgs e )
        {
            // Adapts the routed command signature to the paste routine, which selects exactly the
            // pasted items.
            this.DiagramSurface_Paste();
        }

        /// <summary>
        /// Callback to handle caching invalidation timer.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_RefreshCaches( object sender, EventArgs e )
        {
            foreach( DiagramElement boxElement in this.DiagramSurface.DiagramElements )
            {
                if( boxElement.CacheMode is BitmapCache cacheMode )
                {
                    // The cache renders at the current zoom, so at zoom 2 it is drawn at twice the
                    // scale instead of being stretched.
                    cacheMode.RenderAtScale = this.DiagramSurface.Zoom;
                }

                lock( this.syncRoot )
                {
                    if( this.refreshCachesTimer != null )
                    {
                        this.refreshCachesTimer.Stop();
                        // Clearing the field makes the next zoom change build and start a new
                        // timer, instead of restarting this one.
                        this.refreshCachesTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Copy operation.
        /// </summary>
        private void DiagramSurface_Copy( object sender, ExecutedRoutedEventArgs e )
        {
            // The view model copies its current selection; the view passes nothing of its own.
            this.ViewModel.CopySelectedNodes();
        }
    }
}
