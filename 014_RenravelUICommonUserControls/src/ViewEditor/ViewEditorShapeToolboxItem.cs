/*
 * A diagram toolbox item that carries a ViewElementItemContainer. Each time the container is set,
 * it gets a new ViewDiagramNodeBuilder. On its first Loaded event, it finds the enclosing IView
 * and its own ToolThumb. It hooks the thumb's drag and drop events and registers their removal in
 * the view model's CleanupActions. Drag start, drag completion and drop are re-raised as a
 * bubbling ToolboxItemDragging event on the view element, with the state Started or Completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using Renravel.UI.Common.UserControls.Shapes;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.Common.UserControls.ViewEditor
{
    public class ViewEditorShapeToolboxItem : ShapeToolboxItem
    {
        /// <summary>
        /// The change callback replaces Builder, so the item always creates nodes for its current
        /// container.
        /// </summary>
        public static readonly DependencyProperty ViewElementItemContainerProperty = DependencyProperty.Register("ViewElementItemContainer", typeof(ViewElementItemContainer), typeof(ViewEditorShapeToolboxItem), new PropertyMetadata(null, PropertySetCallback));

        public static readonly RoutedEvent ToolboxItemDraggingEvent = EventManager.RegisterRoutedEvent("ToolboxItemDragging", RoutingStrategy.Bubble, typeof(EventHandler<ToolboxItemDraggingEventArgs>), typeof(ViewEditorShapeToolboxItem));

        /// <summary>
        /// These three fields are set in OnLoaded; the drag handlers use _element.
        /// </summary>
        private IView _view;
        private UIElement _element;
        private ToolThumb _toolThumb;

        public ViewEditorShapeToolboxItem()
        {
            Loaded += OnLoaded;
        }

        static void PropertySetCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ViewEditorShapeToolboxItem)o).Builder = new ViewDiagramNodeBuilder { ViewElementItemContainer = (ViewElementItemContainer)e.NewValue};
        }

        public event EventHandler<ToolboxItemDraggingEventArgs> ToolboxItemDragging
        {
            add { AddHandler(ToolboxItemDraggingEvent, value); }
            remove { RemoveHandler(ToolboxItemDraggingEvent, value); }
        }

        public ViewElementItemContainer ViewElementItemContainer
        {
            get { return (ViewElementItemContainer)GetValue(ViewElementItemContainerProperty); }
            set { SetValue(ViewElementItemContainerProperty, value); }
        }

        /// <summary>
        /// Detaches itself so the lookup and subscriptions happen only once, even if the item is
        /// loaded again.
        /// </summary>
        private void OnLoaded(object o, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            _view = this.FindParentOfType<IView>();
            _element = (UIElement)_view;
            _toolThumb = this.FindChildOfType<ToolThumb>();
            _toolThumb.DragStarted += OnToolThumbDragStarted;
            _toolThumb.DragCompleted += OnToolThumbDragCompleted;
            _toolThumb.ToolDropped += OnToolThumbToolDropped;
            // The cleanup lambda captures this local, so it unsubscribes from the thumb found
            // here.
            var toolThumb = _toolThumb;
            _view.ViewModel.CleanupActions.Add(() =>
            {
                toolThumb.DragStarted -= OnToolThumbDragStarted;
                toolThumb.DragCompleted -= OnToolThumbDragCompleted;
                toolThumb.ToolDropped -= OnToolThumbToolDropped;
            });
            // The cursor visual gets the item's DataContext, so bindings work while it follows the
            // pointer during a drag.
            var item = (ShapeToolboxItem)o;
            var cursorControl = (Control)item.CursorVisual;
            if (cursorControl != null)
            {
                cursorControl.DataContext = item.DataContext;
            }
        }

        /// <summary>
        /// A drop reports Completed, the same state a finished drag reports.
        /// </summary>
        private void OnToolThumbToolDropped(object sender, ToolDroppedEventArgs e)
        {
            // The event is raised on the enclosing view rather than on this item, so it bubbles
            // from the view upward.
            _element.RaiseEvent(new ToolboxItemDraggingEventArgs { RoutedEvent = ToolboxItemDraggingEvent, ToolboxItem = this, DragState = ToolboxItemDragState.Completed });
        }

        private void OnToolThumbDragCompleted(object o, DragCompletedEventArgs e)
        {
            _element.RaiseEvent(new ToolboxItemDraggingEventArgs { RoutedEvent = ToolboxItemDraggingEvent, ToolboxItem = this, DragState = ToolboxItemDragState.Completed });
        }

        private void OnToolThumbDragStarted(object o, DragStartedEventArgs e)
        {
            _element.RaiseEvent(new ToolboxItemDraggingEventArgs { RoutedEvent = ToolboxItemDraggingEvent, ToolboxItem = this, DragState = ToolboxItemDragState.Started });
        }
    }

    /// <summary>
    /// Carries the item being dragged and whether its drag started or completed.
    /// </summary>
    public class ToolboxItemDraggingEventArgs : RoutedEventArgs
    {
        private ShapeToolboxItem _item;
        private ToolboxItemDragState _dragState;
        public ShapeToolboxItem ToolboxItem { get { return _item; } set { _item = value; } }
        public ToolboxItemDragState DragState { get { return _dragState; } set { _dragState = value; } }
    }
}
