using Renravel.Common.Extension;
using MiriRa.Entity;
using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewEditor;
using Renravel.UI.Common.Utility;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Renravel.Infrastructure.UserInterface;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// Provides base logic for a view element editor view manager class.
    /// </summary>
    public abstract class ViewElementContainerEditorViewManagerBase
    {
        private readonly ViewElementContainerEditorView view;
        private readonly ViewElementContainerEditorViewModelBase viewModel;
        private DispatcherTimer previewLoadingTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementContainerEditorViewManagerBase"/> class.
        /// </summary>
        /// <param name="view">
        /// The 'view' object to be managed.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementContainerEditorViewManagerBase(ViewElementContainerEditorView view)
        {
            this.view = view;

            // The preview reports clicked elements back through this callback as a comma separated
            // list of locators; see HandleLivePreviewClickedEvent.
            this.view.LivePreview.ElementLocatorCallbackAction = this.HandleLivePreviewClickedEvent;

            // Capture the generator installed by the preview control before replacing it, so the
            // wrapper below can still delegate to it.
            var elementLocatorScriptGenerator = this.view.LivePreview.ElementLocatorScriptGenerator;

            // Element location only happens while Ctrl is held; a plain click yields a null script
            // so ordinary interaction with the preview page is left alone.
            this.view.LivePreview.ElementLocatorScriptGenerator =
                point => Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? elementLocatorScriptGenerator(point) : null;

            // The view-model is read once here, so the view must already carry its view-model when
            // the manager is constructed.
            this.viewModel = this.view.ViewModel;
        }

        /// <summary>
        /// Gets the view object being managed.
        /// </summary>
        protected ViewElementContainerEditorView View
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.view;
        }

        /// <summary>
        /// Gets the view-model object associated with the view.
        /// </summary>
        protected ViewElementContainerEditorViewModelBase ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.viewModel;
        }

        /// <summary>
        /// Initializes the view manager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Initialize()
        {
            // Setup a timer so that the preview loading animation only becomes
            // visible when loading takes longer than a short period of time.
            this.previewLoadingTimer = this.View.Dispatcher.CreateTimer(
                1500,
                () =>
                {
                    // The timer only fires when a reload has run past its delay, so the indicator
                    // appears only for slow loads; stopping it makes this a one-shot that must be
                    // restarted per load.
                    this.View.PreviewLoadingIndicator.Visibility = Visibility.Visible;
                    this.previewLoadingTimer.Stop();
                },
                false);

            // Register for view-model property changed notifications.
            this.ViewModel.PropertyChanged += this.HandleViewModelPropertyChangedEvent;

            // Register event handlers.
            this.View.LivePreview.PageLoaded += this.HandlePageLoadedEvent;
            this.ViewModel.LivePreviewUpdateRequested += this.HandleLivePreviewUpdateRequestedEvent;

            // The delegate is kept in a local so the cleanup action can remove the very same
            // instance that was added.
            var toolboxItemDraggingEventHandler =
                new EventHandler<ToolboxItemDraggingEventArgs>(this.HandleToolboxItemDraggingEvent);

            this.View.AddHandler(
                ViewEditorShapeToolboxItem.ToolboxItemDraggingEvent,
                toolboxItemDraggingEventHandler);

            // Add cleanup actions...
            this.ViewModel.CleanupActions.Add(() =>
            {
                // Unregister for view-model property changed notifications.
                this.ViewModel.PropertyChanged -= this.HandleViewModelPropertyChangedEvent;

                // Unregister event handlers.
                this.View.LivePreview.PageLoaded -= this.HandlePageLoadedEvent;
                this.ViewModel.LivePreviewUpdateRequested -= this.HandleLivePreviewUpdateRequestedEvent;

                this.View.RemoveHandler(
                    ViewEditorShapeToolboxItem.ToolboxItemDraggingEvent,
                    toolboxItemDraggingEventHandler);
            });
        }

        /// <summary>
        /// Handles 'non-handled, no context switch mouse down' events.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void HandleNonHandleNoContextSwitchMouseDownEvent(object sender, MouseButtonEventArgs eventArgs)
        {
            // Intentionally left blank.
        }

        /// <summary>
        /// Shuts down and restarts the preview browser control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestartBrowser()
        {
            this.View.LivePreview.RestartBrowser();
        }

        /// <summary>
        /// Unselects all diagram nodes.
        /// </summary>
        public abstract void UnselectAllNodes();

        /// <summary>
        /// Selects a single diagram node that meets the specified criteria.
        /// </summary>
        /// <param name="predicate">
        /// A predicate function.
        /// </param>
        /// <returns>
        /// True if the node was selected, false if not.
        /// </returns>
        public abstract bool SelectNode(Func<ViewDiagramNode, bool> predicate);

        /// <summary>
        /// Handles PropertyChanged events raised by the associated view-model object.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleViewModelPropertyChangedEvent(object sender, PropertyChangedEventArgs eventArgs)
        {
            var viewModel = (ViewElementContainerEditorViewModelBase)sender;
            var propertyName = eventArgs.PropertyName;

            if (propertyName == viewModel.GetPropertyName(model => model.PreviewLoading))
            {
                // Manage the visibility of the preview loading indicator.
                if (viewModel.PreviewLoading)
                {
                    // Before the first preview has ever loaded there is nothing to show, so the
                    // indicator appears at once instead of after the delay.
                    if (!viewModel.HasInitialPreviewLoaded)
                    {
                        this.View.Dispatcher.Invoke(
                            () => this.View.PreviewLoadingIndicator.Visibility = Visibility.Visible);
                    }
                    else
                    {
                        // Later reloads only start the delayed timer; a quick load clears
                        // PreviewLoading and stops it before the indicator shows.
                        this.previewLoadingTimer.Start();
                    }
                }
                else
                {
                    // Stop first so a pending timer tick cannot make the indicator visible again
                    // after it is hidden below.
                    this.previewLoadingTimer.Stop();

                    this.View.Dispatcher.Invoke(
                        () => this.View.PreviewLoadingIndicator.Visibility = Visibility.Hidden);

                    // Preview content is released only after loading has finished, so a view-model
                    // disposed mid-load cleans up once the load completes.
                    if (this.ViewModel.IsDisposed)
                    {
                        // Cleanup view preview resources.
                        this.ViewModel.CleanupPreviewContent();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="DiagramSurface"/> instance.
        /// </summary>
        /// <param name="diagramModel">
        /// The diagram model associated with the surface.
        /// </param>
        /// <param name="diagramName">
        /// The diagram name.
        /// </param>
        /// <returns>
        /// A <see cref="DiagramSurface"/> instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual DiagramSurface CreateDiagramSurface(ViewDiagramModel diagramModel, string diagramName = null)
        {
            // Get the diagram surface style from the view's resource dictionary.
            var diagramSurfaceStyle = (Style)this.View.FindResource(ViewElementContainerEditorView.DefaultDiagramSurfaceStyleKey);

            // NullSnapLineDrawing replaces the surface's snap line drawing while nodes are
            // dragged.
            var diagramSurface =
                new DiagramSurface
                {
                    Style = diagramSurfaceStyle,
                    SnapLineDrawing = new NullSnapLineDrawing(),
                    Diagram = diagramModel
                };

            // Register event handlers.
            diagramSurface.PreviewMouseDown += this.HandleDiagramMouseDownEvent;

            // Handlers are kept in locals so the cleanup action can remove the same instances.
            var queryDropPositionEventHandler =
                new EventHandler<QueryDropPositionEventArgs>(this.HandleDiagramQueryDropPositionEvent);

            // The final true registers for events already marked handled, so drop checks still run
            // after the diagramming tools handle them.
            diagramSurface.AddHandler(
                ToolThumb.QueryDropPositionEvent,
                queryDropPositionEventHandler,
                true);

            var diagramNodeToolDroppedEventHandler =
                new EventHandler<DiagramNodeToolDroppedEventArgs>(this.HandleDiagramNodeToolDroppedEvent);

            diagramSurface.AddHandler(
                DiagramNodeTool.DiagramNodeToolDroppedEvent,
                diagramNodeToolDroppedEventHandler,
                true);

            // The lambda closes over this surface, so one manager can serve several surfaces and
            // each handler knows its own.
            var collectionChangedEventHandler =
                new NotifyCollectionChangedEventHandler(
                    (collectionChangedEventSender, collectionChangedEventArgs) =>
                        this.HandleDiagramElementsChangedEvent(diagramSurface));

            ((INotifyCollectionChanged)diagramSurface.DiagramElements).CollectionChanged += collectionChangedEventHandler;

            // This value-changed handler is not removed in the cleanup action below.
            DiagramSurface.IsDirtyProperty
                .AddValueChangedHandler(diagramSurface, () => this.HandleDiagramIsDirtyChangedEvent(diagramSurface));

            diagramSurface.SelectedElementsChanged += this.HandleSelectedElementsChangedEvent;

            // Add cleanup actions...
            this.ViewModel.CleanupActions.Add(() =>
            {
                // Detaching the diagram and formatter at cleanup releases the model held by the
                // surface.
                diagramSurface.Diagram = null;
                diagramSurface.Formatter = null;

                // Unregister event handlers.
                diagramSurface.PreviewMouseDown -= this.HandleDiagramMouseDownEvent;

                diagramSurface.RemoveHandler(
                    ToolThumb.QueryDropPositionEvent,
                    queryDropPositionEventHandler);

                diagramSurface.RemoveHandler(
                    DiagramNodeTool.DiagramNodeToolDroppedEvent,
                    diagramNodeToolDroppedEventHandler);

                ((INotifyCollectionChanged)diagramSurface.DiagramElements).CollectionChanged -= collectionChangedEventHandler;

                diagramSurface.SelectedElementsChanged -= this.HandleSelectedElementsChangedEvent;
            });

            return diagramSurface;
        }

        /// <summary>
        /// Handles mouse down events that occur on the specified diagram surface.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleDiagramMouseDownEvent(object sender, MouseButtonEventArgs eventArgs)
        {
            var diagramSurface = (DiagramSurface)sender;

            // Remove selection if the mouse is not over a diagram node element.
            if (!diagramSurface.NodeElements.Any(element => element.IsMouseOver))
            {
                // Clicking empty space clears the selection; clicks on a node keep it so the node
                // can be dragged.
                diagramSurface.SelectedItem = null;
            }

            if (eventArgs.ChangedButton == MouseButton.Left)
            {
                // When the [Ctrl] key is being pressed it will be possible to
                // select (and manage) multiple diagram elements...
                diagramSurface.DragAction =
                    Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
                        ? DiagramSurfaceDragAction.RubberBandSelect
                        : DiagramSurfaceDragAction.DragOperation;
            }
        }

        /// <summary>
        /// Handles selected element events that have occurred.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void HandleSelectedElementsChangedEvent(object sender, EventArgs eventArgs)
        {
            var diagramSurface = (DiagramSurface)sender;

            // Switching to the live preview tab on every selection change lets the preview show
            // the selected nodes.
            this.View.LivePreviewTab.IsSelected = true;
            this.ViewModel.SelectedNodes = diagramSurface.SelectedItems.OfType<ViewDiagramNode>();
        }

        /// <summary>
        /// Scrolls the diagram surface so that the specified node element becomes visible.
        /// </summary>
        /// <param name="diagramSurface">
        /// The diagram surface to be scrolled.
        /// </param>
        /// <param name="elementToView">
        /// The node element to be brought into view.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ScrollIntoView(DiagramSurface diagramSurface, DiagramNodeElement elementToView)
        {
            // Queued at background priority so layout of a newly added node has finished and its
            // bounds are current before they are measured.
            this.View.Dispatcher.QueueAction(
                DispatcherPriority.Background,
                () =>
                {
                    // The scroll viewer can still be null when the surface template has not been
                    // applied yet; scrolling is then skipped.
                    if (diagramSurface.ScrollViewer != null)
                    {
                        var viewport = diagramSurface.GetViewport();
                        var elementBounds = elementToView.Node.Bounds;

                        if (!viewport.Contains(elementBounds))
                        {
                            // Scrolls vertically only, placing the element's top edge about
                            // mid-viewport. Example: viewport Y 100, height 400, element Y 900
                            // gives an offset of 900 - 200 - 100 = 600.
                            diagramSurface.ScrollViewer.TranslateViewPort(
                                0,
                                elementBounds.Y - viewport.Height / 2 - viewport.Y);
                        }
                    }
                });
        }

        /// <summary>
        /// Handles element locator callbacks raised when the live preview is clicked.
        /// </summary>
        /// <param name="elementLocators">
        /// A comma separated list of located element identifiers.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLivePreviewClickedEvent(string elementLocators)
        {
            // Empty entries are dropped, so an empty or ",," string selects nothing. Locators are
            // tried in order and the first one matching a node wins.
            foreach (var elementLocator in elementLocators.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The regex is greedy, so everything up to and including the last hyphen is
                // stripped: "a-b-Name" becomes "Name".
                var elementName = Regex.Replace(elementLocator, "^.*\\-", string.Empty);

                if (this.SelectNode(element => element.BehaviorAccessElementName == elementName))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Handles 'PreviewPageLoaded' events raised by the preview WebView control.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePageLoadedEvent(object sender, RoutedEventArgs eventArgs)
        {
            // Setting this raises PropertyChanged, which hides the loading indicator and stops the
            // delay timer.
            this.ViewModel.PreviewLoading = false;
        }

        /// <summary>
        /// Handles 'LivePreviewUpdateRequested' events raised by the viewModel object.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLivePreviewUpdateRequestedEvent(object sender, WebViewNavigationRequestEventArgs eventArgs)
        {
            this.View.LivePreview.LoadPreviewContent(
                    eventArgs.PreviewContent,
                    eventArgs.ContentTheme,
                    eventArgs.ContentLocale,
                    eventArgs.DesiredHeight,
                    eventArgs.DesiredWidth);
        }

        /// <summary>
        /// Handles 'ToolboxItemDragging' events raised by the view.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolboxItemDraggingEvent(object sender, ToolboxItemDraggingEventArgs eventArgs)
        {
            if (eventArgs.DragState == ToolboxItemDragState.Started)
            {
                // The dragged item is remembered so drop position checks can build a candidate
                // node from it; any state other than Start clears it.
                this.ViewModel.ToolboxItemBeingDragged = (ViewEditorShapeToolboxItem)eventArgs.ToolboxItem;
            }
            else
            {
                this.ViewModel.ToolboxItemBeingDragged = null;
            }
        }

        /// <summary>
        /// Handles 'QueryDropPosition' events raised by the diagram surface.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDiagramQueryDropPositionEvent(object sender, QueryDropPositionEventArgs eventArgs)
        {
            // The cursor is reset to an arrow unless a check below denies the drop, including when
            // nothing from the toolbox is being dragged.
            var isDropDenied = false;

            // Initialize a bounding rectange representing the diagram element
            // being dragged around on the diagram surface...
            if (eventArgs.InputElement is DiagramSurface diagramSurface &&
                this.ViewModel.ToolboxItemBeingDragged != null)
            {
                // The dragged shape is treated as a 290 by 35 rectangle at the desired location,
                // converted to logical diagram coordinates to compare with node bounds.
                var elementBoundsF =
                    diagramSurface.GetLogicalBounds(
                        new Rect(
                            eventArgs.DesiredBounds.Location,
                            new Size(290, 35)));

                var diagramModel = (ViewDiagramModel)diagramSurface.Diagram;

                // A throwaway node instance is built only to ask compatibility questions; it is
                // not added to the diagram.
                var draggedNodeInstance =
                    ViewDiagramNodeBuilder.CreateNodeInstance(
                        diagramModel,
                        null,
                        this.ViewModel.ToolboxItemBeingDragged.ViewElementItemContainer,
                        null);

                // Try to locate a parent node...
                var parentNode =
                    diagramSurface.NodeElements
                        .Select(nodeElement => nodeElement.Node)
                        .OfType<ViewDiagramNode>()
                        .Where(node => node.IsVisible)
                        .FirstOrDefault(node => elementBoundsF.IntersectsWith(node.Bounds));

                if (parentNode != null)
                {
                    // Determine validity of the proposed action ...
                    if (!parentNode.IsCompatibleChildNode(draggedNodeInstance, this.ViewModel.OperatingContext))
                    {
                        // If the target rejects the item, its first inbound connected node is
                        // tried, since a drop there can insert a sibling under that node.
                        var firstSourceNodeConnection = parentNode.InboundConnectedNodes.FirstOrDefault();

                        if (firstSourceNodeConnection == null ||
                            !firstSourceNodeConnection.IsCompatibleChildNode(
                                    draggedNodeInstance,
                                    this.ViewModel.OperatingContext))
                        {
                            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.No);
                            isDropDenied = true;
                        }
                    }
                }
                else
                {
                    // With no overlapping node the item would land at the top level, so the
                    // diagram model itself decides.
                    if (!diagramModel.IsCompatibleChildNode(draggedNodeInstance, this.ViewModel.OperatingContext))
                    {
                        System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.No);
                        isDropDenied = true;
                    }
                }
            }

            if (!isDropDenied)
            {
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
            }
        }

        /// <summary>
        /// Handles 'DiagramNodeToolDropped' events raised by the diagram surface.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDiagramNodeToolDroppedEvent(object sender, DiagramNodeToolDroppedEventArgs eventArgs)
        {
            var diagramSurface = (DiagramSurface)sender;

            // Assume the last node element is the new instance from the tool...
            var newNodeElement = diagramSurface.NodeElements.Last();
            ViewDiagramNode parentNode = null;

            // Determine whether the new node overlaps an existing one...
            var diagramModel = (ViewDiagramModel)diagramSurface.Diagram;

            var nodesInOverlapArea =
                diagramSurface.Diagram.Nodes
                    .OfType<ViewDiagramNode>()
                    .Where(node => node.IsVisible);

            // The first visible node whose bounds intersect the new node becomes its parent; the
            // new node itself is skipped because it always overlaps itself.
            foreach (var node in nodesInOverlapArea)
            {
                if (node != newNodeElement.Node)
                {
                    if (node.Bounds.IntersectsWith(newNodeElement.Node.Bounds))
                    {
                        parentNode = node;
                        break;
                    }
                }
            }

            if (parentNode != null && parentNode != newNodeElement.Node)
            {
                // A collapsed parent, or holding Ctrl, inserts the new node after the target under
                // the target's own parent instead of nesting it, when the target has one.
                if (parentNode.IsCollapsed || Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    if (parentNode.InboundConnectedNodes.Any())
                    {
                        // [ctrl] inserts sibling...
                        this.ViewModel.InsertChildAfterNode(diagramModel, parentNode, (ViewDiagramNode)newNodeElement.Node);
                    }
                    else
                    {
                        // Add to parent...
                        this.ViewModel.AddChildToNode(diagramModel, parentNode, (ViewDiagramNode)newNodeElement.Node);
                    }
                }
                else
                {
                    // Add to parent...
                    this.ViewModel.AddChildToNode(diagramModel, parentNode, (ViewDiagramNode)newNodeElement.Node);
                }

                // Ensure the node element is visibile...
                this.ScrollIntoView(diagramSurface, newNodeElement);
            }
            else
            {
                // ApplyDiagramNodeCompatibility is still called for a top-level drop; the new
                // element is selected in either branch.
                if (parentNode == null &&
                    diagramModel.ApplyDiagramNodeCompatibility(
                            (ViewDiagramNode)newNodeElement.Node,
                            this.ViewModel.OperatingContext))
                {
                    diagramSurface.SelectedElement = newNodeElement;
                }
                else
                {
                    diagramSurface.SelectedElement = newNodeElement;
                }
            }
        }

        /// <summary>
        /// Handles element changed events raised by the diagram surface.
        /// </summary>
        /// <param name="diagramSurface">
        /// The <see cref="DiagramSurface"/> that raised the event.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDiagramElementsChangedEvent(DiagramSurface diagramSurface)
        {
            // Changes raised before the surface is loaded come from populating it and are not
            // reported as user edits.
            if (diagramSurface.IsLoaded)
            {
                this.ViewModel.ChangeMonitor.RaiseChangeDetectedEvent();
                this.ViewModel.BeginArrangeDiagram();
            }
        }

        /// <summary>
        /// Handles IsDirty value updated events raised by the diagram surface.
        /// </summary>
        /// <param name="diagramSurface">
        /// The <see cref="DiagramSurface"/> that raised the event.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDiagramIsDirtyChangedEvent(DiagramSurface diagramSurface)
        {
            // The dirty flag is cleared after reporting so the next edit raises a fresh change;
            // the IsDirty change from ClearDirty itself fails the check and does nothing.
            if (diagramSurface.IsDirty && diagramSurface.IsLoaded)
            {
                this.ViewModel.ChangeMonitor.RaiseChangeDetectedEvent();
                this.ViewModel.BeginArrangeDiagram();

                diagramSurface.ClearDirty();
            }
        }
    }
}
