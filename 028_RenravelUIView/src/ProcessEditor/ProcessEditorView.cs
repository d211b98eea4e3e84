/*
 * Sets up the process editor view around a diagram surface that is bound one-way to the view
 * model's DiagramModel. It connects surface events, keyboard shortcuts and commands back to the
 * view model. InitializeView must run after the view model is assigned, because it binds to that
 * instance and gives it commands for scrolling, viewport refresh and re-hooking node handlers. On
 * first load the surface gives each element its own bitmap cache and a drag-completed handler, and
 * it queues a viewport refresh that centres the diagram on its start node. Zoom changes restart a
 * shared timer, guarded by syncRoot, whose handler rescales the caches.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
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
    public partial class ProcessEditorView : IProcessEditorView
    {
        // Whether bitmap caching of diagram elements is enabled
        private readonly bool enableCaching;

        // Synchronization object
        private readonly object syncRoot;

        // Dispatcher timer used to refresh node caches
        private DispatcherTimer refreshCachesTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessEditorView"/> class.
        /// </summary>
        [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed - suppression is OK here." )]
        public ProcessEditorView()
        {
            // Both readonly fields are set before InitializeComponent, so they are ready for
            // anything that construction triggers.
            this.syncRoot = new object();
            // Caching is fixed on for every instance, which makes every enableCaching branch in
            // this class active.
            this.enableCaching = true;
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets relevant view model.
        /// </summary>
        public IProcessEditorViewModel ViewModel
        {
            // An explicit cast: a DataContext of another type throws InvalidCastException, and a
            // null DataContext returns null.
            get => (IProcessEditorViewModel)this.DataContext;
            set
            {
                // Assigning the same view model again is a no-op, so bindings are not told
                // twice.
                if( Equals( this.ViewModel, value ) )
                {
                    return;
                }

                this.DataContext = value;
                // Bindings are told of the new view model only after DataContext has been
                // replaced, so the getter returns the new value.
                this.OnViewModelChanged( this.ViewModel );
            }
        }

        /// <summary>
        /// Disposes of the view.
        /// </summary>
        public override void Dispose()
        {
            // The base view is disposed first; then the surface's Formatter is cleared.
            base.Dispose();

            this.DiagramSurface.Formatter = null;
        }

        /// <summary>
        /// Initializes the view.
        /// </summary>
        [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed - suppression is OK here." )]
        [SuppressMessage( "StyleCop.CSharp.SpacingRules", "SA1008:OpeningParenthesisMustBeSpacedCorrectly", Justification = "Reviewed - suppression is OK here." )]
        public override void InitializeView()
        {
            base.InitializeView();

            this.CreateDataBindings();

            // Hook up events delegates.
            this.DiagramSurface.Loaded += this.DiagramSurface_Loaded;

            // Ctrl+K runs auto layout for the whole diagram.
            this.InputBindings.Add(
                new KeyBinding(
                    new DelegateCommand(
                        this.DiagramSurface_AutoLayout ),
                    new KeyGesture( Key.K, ModifierKeys.Control ) ) );

            // Implement keyboard bindings
            this.CommandBindings.Add( new CommandBinding( ApplicationCommands.Copy, this.DiagramSurface_Copy ) );
            // Copy and paste use the standard routed commands, so their usual key gestures reach
            // these handlers when the view has focus.
            this.CommandBindings.Add( new CommandBinding( ApplicationCommands.Paste, this.DiagramSurface_Paste ) );

            // Double click to open the configuration editor
            this.DiagramSurface.AddHandler( UserControl.MouseDoubleClickEvent, new RoutedEventHandler( this.DiagramSurface_MouseDoubleClick ) );
            // Changes to the element collection keep caches, drag handlers and orphan
            // notifications current for elements added after load.
            this.DiagramSurface.DiagramElements.CollectionChanged += this.DiagramSurface_DiagramElements_CollectionChanged;

            this.ViewModel.ScrollIntoViewCommand = new DelegateCommand<IProcessNode>( this.DiagramSurface_ScrollIntoView );
            // The refresh command can run only once the surface has a scroll viewer, because the
            // refresh reads and sets the viewport.
            this.ViewModel.RefreshViewPortCommand = new DelegateCommand( this.DiagramSurface_RefreshViewport, this.DiagramSurface_CanRefreshViewport );
            // Lets the view model re-attach drag handlers and caches after it replaces elements
            // outside the collection-changed path.
            this.ViewModel.RefreshNodeEventsCommand = new DelegateCommand( this.HookupDiagramBoxThumbHandlers );
        }

        /// <summary>
        /// Returns a cached bitmap to be used to replace cached MovingThumb transformations.
        /// </summary>
        /// <returns>Cached bitmap to be used to replace cached MovingThumb transformations.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Reviewed - suppression is OK here." )]
        private static BitmapCache GetBitmapCache()
        {
            // Each call returns a new cache, so every element owns its cache and its RenderAtScale
            // can be changed on its own.
            return new BitmapCache {
                SnapsToDevicePixels = true
            };
        }

        /// <summary>
        /// Scroll a diagram node into view.
        /// </summary>
        /// <param name="node">ProcessNodeView diagram node.</param>
        private void DiagramSurface_ScrollIntoView( IProcessNode node )
        {
            // Queued at Background priority, so the scroll runs after pending higher-priority
            // dispatcher work such as layout.
            this.Dispatcher.QueueAction(
                DispatcherPriority.Background,
                () => {
                    if( node.IsStart && this.DiagramSurface.ScrollViewer != null )
                    {
                        // Like the other branch, this one checks ScrollViewer for null first.
                        Rect viewPort = this.DiagramSurface.GetViewport();
                        Rect bounds = node.Bounds;

                        // Nothing scrolls if the node already fits inside the viewport.
                        if( !viewPort.Contains( bounds ) )
                        {
                            // For the start node the value passed is half its top minus the
                            // viewport top. With bounds.Y 800 and viewPort.Y 100, it is 400 - 100
                            // = 300.
                            this.DiagramSurface.ScrollViewer.TranslateViewPort( 0, bounds.Y / 2 - viewPort.Y );
                        }
                    }
                    else if( this.DiagramSurface.ScrollViewer != null )
                    {
                        Rect viewPort = this.DiagramSurface.GetViewport();
                        Rect bounds = node.Bounds;

                        if( !viewPort.Contains( bounds ) )
                        {
                            // The value passed is the node top minus half the viewport height
                            // minus the viewport top. With bounds.Y 800, a viewport 400 high and
                            // its top at 100, it is 800 - 200 - 100 = 500.
                            this.DiagramSurface.ScrollViewer.TranslateViewPort( 0, bounds.Y - viewPort.Height / 2 - viewPort.Y );
                        }
                    }
                } );
        }

        /// <summary>
        /// Handles the loaded event of the diagram surface.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_Loaded( object sender, RoutedEventArgs e )
        {
            // Runs once, because the called method detaches this handler first.
            this.UnHookEventHandlers();
        }

        /// <summary>
        /// Unhooks event handlers.
        /// </summary>
        private void UnHookEventHandlers()
        {
            // Detaching first keeps a second Loaded event from repeating the setup below.
            this.DiagramSurface.Loaded -= this.DiagramSurface_Loaded;

            if( this.enableCaching )
            {
                // The zoom handler is attached only when caching is on, because its only job is
                // rescaling the bitmap caches.
                DiagramSurface.ZoomProperty.AddValueChangedHandler(
                    this.DiagramSurface,
                    this.DiagramSurface_Zoom_Changed );
            }

            // Queued at ApplicationIdle, so the viewport is refreshed only after layout has
            // settled and the viewport has real sizes.
            this.Dispatcher.QueueAction(
                DispatcherPriority.ApplicationIdle,
                this.DiagramSurface_RefreshViewport );
            this.HookupDiagramBoxThumbHandlers();
        }

        /// <summary>
        /// Hooks up box thumb event handlers.
        /// </summary>
        private void HookupDiagramBoxThumbHandlers()
        {
            foreach( DiagramElement element in this.DiagramSurface.DiagramElements )
            {
                if( this.enableCaching )
                {
                    // This replaces any earlier cache, so a rescaled RenderAtScale is lost until
                    // the next zoom refresh.
                    element.CacheMode = GetBitmapCache();
                }

                // Removing before adding leaves one handler per element when this runs again
                // through RefreshNodeEventsCommand.
                element.RemoveHandler( Thumb.DragCompletedEvent, new DragCompletedEventHandler( this.DiagramSurface_BoxThumb_DragCompleted ) );
                element.AddHandler( Thumb.DragCompletedEvent, new DragCompletedEventHandler( this.DiagramSurface_BoxThumb_DragCompleted ) );
            }
        }

        /// <summary>
        /// Caching code for highly zoomed views.
        /// </summary>
        private void DiagramSurface_Zoom_Changed()
        {
            // The timer field is shared with the refresh-caches handler, which stops it and clears
            // it under the same lock.
            lock( this.syncRoot )
            {
                // Debounce: every zoom change restarts the 500 ms countdown. Changes at 0, 200 and
                // 400 ms therefore give a single refresh at about 900 ms.
                if( this.refreshCachesTimer != null )
                {
                    this.refreshCachesTimer.Stop();
                    this.refreshCachesTimer.Start();
                }
                else
                {
                    // This DispatcherTimer constructor starts the timer at once; the handler later
                    // stops it and sets the field back to null.
                    this.refreshCachesTimer = new DispatcherTimer(
                        TimeSpan.FromMilliseconds( 500 ),
                        DispatcherPriority.Background,
                        this.DiagramSurface_RefreshCaches,
                        this.Dispatcher );
                }
            }
        }

        /// <summary>
        /// Paste operation.
        /// </summary>
        private void DiagramSurface_Paste()
        {
            // The view model creates the pasted items and returns them; the loop then makes them
            // the only selected elements.
            List<ISelectableElement> pastedObjects = this.ViewModel.PasteNodes();

            foreach( DiagramElement boxElement in this.DiagramSurface.DiagramElements )
            {
                DiagramNodeElement? nodeElement = boxElement as DiagramNodeElement;
                DiagramConnectionElement? connectionElement = boxElement as DiagramConnectionElement;

                // Node elements are matched by their Node and connection elements by their
                // Connection. Any other element is deselected.
                if( ( nodeElement != null && pastedObjects.Contains( nodeElement.Node as ISelectableElement ) )
                    || ( connectionElement != null && pastedObjects.Contains( connectionElement.Connection as ISelectableElement ) ) )
                {
                    boxElement.IsSelected = true;
                }
                else
                {
                    boxElement.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Apply auto layout.
        /// </summary>
        private void DiagramSurface_AutoLayout()
        {
            // The layout changes the model's nodes directly. The surface is then marked dirty and
            // the view model flagged, so the change counts as unsaved.
            new ProcessNodeLayoutManager( this.ViewModel.DiagramModel ).LayoutNodes();

            this.DiagramSurface.TakeSnapshot();
            this.DiagramSurface.SetDirty();
            this.ViewModel.IsDirty = true;
        }

        /// <summary>
        /// Callback to handle the diagram element collection changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed - suppression is OK here." )]
        private void DiagramSurface_DiagramElements_CollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e )
        {
            // Changes before the view is loaded are ignored; the Loaded path sets up caches and
            // handlers for those elements instead.
            if( this.IsLoaded )
            {
                this.ViewModel.CurrentMousePosition = this.DiagramSurface.GetMousePosition();
                this.ViewModel.RaiseChangeDetectedEvent();

                // Replace, Move and Reset get only the change notification above.
                if( e.Action == NotifyCollectionChangedAction.Add )
                {
                    // Only the first new item decides whether the node branch runs.
                    DiagramNodeElement? nodeElement = e.NewItems[0] as DiagramNodeElement;

                    if( nodeElement != null )
                    {
                        if( this.enableCaching )
                        {
                            // New nodes get a cache and a drag handler here, because the load-time
                            // hook-up covered only elements present at that time.
                            nodeElement.CacheMode = GetBitmapCache();
                        }

                        nodeElement.AddHandler(
                            Thumb.DragCompletedEvent,
                            new DragCompletedEventHandler( this.DiagramSurface_BoxThumb_DragCompleted ) );
                    }
                    else
                    {
                        // Adding a connection can change whether its target node is an orphan. If
                        // the target is a parent node, its nested children are notified as well.
                        foreach( IProcessNode node in e.NewItems.OfType<DiagramConnectionElement>().Select( connectionElement => connectionElement.Connection.ToConnectionPoint.Connectable ).OfType<IProcessNode>() )
                        {
                            node.RaiseIsOrphanChanged();

                            if( node is IParentNode )
                            {
                                foreach( INestableNode nestableNode in
                                    this.DiagramSurface.NodeElements.Select( el => el.Node ).OfType<INestableNode>().Where( nestableNode => nestableNode.Parent == node ) )
                                {
                                    nestableNode.RaiseIsOrphanChanged();
                                }
                            }
                        }
                    }
                }
                else if( e.Action == NotifyCollectionChangedAction.Remove )
                {
                    // Removing a connection notifies the same nodes as adding one: the target node
                    // and, for a parent node, its nested children.
                    foreach( IProcessNode node in e.OldItems.OfType<DiagramConnectionElement>().Select( connectionElement => connectionElement.Connection.ToConnectionPoint.Connectable ).OfType<IProcessNode>() )
                    {
                        node.RaiseIsOrphanChanged();

                        if( node is IParentNode )
                        {
                            foreach( INestableNode nestableNode in
                                this.DiagramSurface.NodeElements.Select( el => el.Node ).OfType<INestableNode>().Where( nestableNode => nestableNode.Parent == node ) )
                            {
                                nestableNode.RaiseIsOrphanChanged();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates data bindings.
        /// </summary>
        private void CreateDataBindings()
        {
            // Source is the view model present at this call, and one-way mode carries its
            // DiagramModel changes to the surface's Diagram.
            Binding binding = new Binding {
                Source = this.ViewModel,
                Path = new PropertyPath( nameof( IProcessEditorViewModel.DiagramModel ) ),
                Mode = BindingMode.OneWay,
                NotifyOnTargetUpdated = true
            };

            this.DiagramSurface.SetBinding( DiagramSurface.DiagramProperty, binding );
        }

        /// <summary>
        /// Trap double click event and open the configuration editor.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_MouseDoubleClick( object sender, RoutedEventArgs e )
        {
            // A double click anywhere on the surface runs the edit command, whatever element is
            // under the pointer.
            this.ViewModel.EditNodeCommand.Execute();
        }

        /// <summary>
        /// The viewport can be refreshed once the surface's template (its scroll viewer) is applied.
        /// </summary>
        private bool DiagramSurface_CanRefreshViewport() => this.DiagramSurface.ScrollViewer != null;

        /// <summary>
        /// Handles the Refresh Viewport initialization.
        /// </summary>
        private void DiagramSurface_RefreshViewport()
        {
            if( this.DiagramSurface.ScrollViewer != null )
            {
                // Centres the start node horizontally by moving all top-level nodes, then scrolls
                // or moves them vertically so it sits near the top.
                Rect viewport = this.DiagramSurface.GetViewport();
                double viewportHalfWidth = viewport.Width / 2;

                if( this.DiagramSurface.Diagram.Nodes.OfType<StartNode>().FirstOrDefault() is StartNode startNode )
                {
                    double startMidX = startNode.Bounds.X + startNode.Bounds.Width / 2;
                    // With a viewport 1000 wide and a start node at X 100 and 200 wide, the middle
                    // is 200 and every top-level node shifts right by 500 - 200 = 300.
                    double offsetX = viewportHalfWidth - startMidX;

                    foreach( ProcessNodeBase node in this.DiagramSurface.Diagram.Nodes.OfType<ProcessNodeBase>() )
                    {
                        // Only top-level nodes are moved; nodes with a parent keep their bounds.
                        if( node.Parent == null )
                        {
                            node.Bounds = new Rect( node.Bounds.X + offsetX, node.Bounds.Y, node.Bounds.Width, node.Bounds.Height );
                        }
                    }

                    // Read again because the nodes have moved; X, Width and Height now reflect the
                    // surface after the shift.
                    viewport = this.DiagramSurface.GetViewport();

                    // Start node top minus its height. With Y 300 and height 80 the result is 220,
                    // and the viewport top is set to 220.
                    double distanceToTravel = startNode.Bounds.Y - startNode.Bounds.Height;

                    if( distanceToTravel > 0 )
                    {
                        this.DiagramSurface.SetViewport( new Rect( viewport.X, distanceToTravel, viewport.Width, viewport.Height ) );
                    }
                    else
                    {
                        // if the distance to travel is negative, then move the nodes down
                        foreach( ProcessNodeBase node in this.DiagramSurface.Diagram.Nodes.OfType<ProcessNodeBase>() )
                        {
                            if( node.Parent == null )
                            {
                                // Subtracting a negative distance moves nodes down. With Y 50 and
                                // height 80 the distance is -30, so every top-level node moves
                                // down by 30.
                                node.Bounds = new Rect( node.Bounds.X, node.Bounds.Y - distanceToTravel, node.Bounds.Width, node.Bounds.Height );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert diagram selected elements to view model selected elements.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void DiagramSurface_SelectedElements_Changed( object sender, EventArgs e )
        {
            // Selection is pushed only when the sender is the surface, which is why the marquee
            // handlers pass the surface explicitly.
            if( sender is DiagramSurface surface )
            {
                DiagramElementConverter converter = new DiagramElementConverter();

                // A deferred LINQ query is assigned, so it reads surface.SelectedElements again
                // each time it is enumerated. Converted items that are not ISelectableElement are
                // dropped.
                this.ViewModel.SelectedElements =
                    surface
                        .SelectedElements
                        .Select( diagramElement => converter.ConvertBack( diagramElement, null, null, null ) )
                        .OfType<ISelectableElement>();
            }
        }

        /// <summary>
        /// Determines if the position of the node has changed.
        /// </summary>
        /// <param name="e">Arguments to test.</param>
        /// <returns>True if the position of the node has changed, otherwise false.</returns>
        [SuppressMessage( "Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed - suppression is OK here." )]
        private bool ConnectionRelocatorConnectablesChanged( DragCompletedEventArgs e )
        {
            if( e.OriginalSource is ConnectionRelocatorThumb thumb )
            {
                if( thumb.ConnectionElement.Connection is ProcessNodeConnection connection )
                {
                    // True only when a relocator thumb moved either end of a ProcessNodeConnection
                    // onto a connectable other than the one it had before.
                    if( connection.PreviousFromConnectionPoint.Connectable != connection.FromConnectionPoint.Connectable
                        || connection.PreviousToConnectionPoint.Connectable != connection.ToConnectionPoint.Connectable )
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
