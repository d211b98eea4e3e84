using EvneVex.UI.Controls;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Classes that implement this interface provide information about a drag that is
    /// in progress.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// Gets the drag data.
        /// </summary>
        IDataObject Data { get; }

        /// <summary>
        /// Gets the drag source element's data context.
        /// </summary>
        IDragSourceViewModel SourceViewModel { get; }

        /// <summary>
        /// Gets the position of the mouse in the drag source when the drag was started.
        /// </summary>
        Point DragStartPosition { get; }

        /// <summary>
        /// When the item being dragged was clicked, this property specifies the
        /// position of the mouse in the item being dragged.
        /// </summary>
        Point PositionInDraggedItem { get; }

        /// <summary>
        /// When the item being dragged belongs to a collection that was bound to
        /// some ItemsControl, SourceCollection will be set to that collection,
        /// otherwise it will be null.  For example, if the item being dragged
        /// was dragged from a ListBox, the SourceCollection will be the collection
        /// that was bound to the ListBox's ItemsSource property.
        /// </summary>
        IEnumerable SourceCollection { get; }

        /// <summary>
        /// If the SourceItem belongs to a grouping bound to some ItemsControl, SourceGroup
        /// will be set to the group to which the SourceItem belongs.  For example, if the
        /// item being dragged came from a ListBox whose ItemsSource binding had a
        /// GroupDescription applied, SourceGroup would be set to the CollectionViewGroup
        /// to which the item being dragged belongs.
        /// </summary>
        CollectionViewGroup SourceGroup { get; }

        /// <summary>
        /// When the item being dragged belongs to a collection that was bound to
        /// some ItemsControl, SourceItemIndex will be set to that item's index
        /// in the collection, otherwise it will be -1.
        /// </summary>
        int SourceItemIndex { get; }

        /// <summary>
        /// Gets the item that is being dragged.  Multi-select works for ListBox, ListView, and any
        /// other ItemsControl that use ListBoxItems, ListViewItems or some other selectable item
        /// container that supports multi-select.  It does not have to do with the
        /// ExtendedSelection ListBox property.
        /// </summary>
        object SourceItem { get; }

        /// <summary>
        /// Gets all the items being dragged.  Multi-select works for ListBox, ListView, and any
        /// other ItemsControl that use ListBoxItems, ListViewItems or some other selectable item
        /// container that supports multi-select.  It does not have to do with the
        /// ExtendedSelection ListBox property.
        /// </summary>
        IEnumerable SourceItems { get; }

        /// <summary>
        /// Gets the actual visual that is being dragged.
        /// </summary>
        UIElement DragSource { get; }

        /// <summary>
        /// Gets the ListBoxItem, GridViewRowPresenter, or other container that contains the item
        /// being dragged.  This property would be null for a TreeView.
        /// </summary>
        UIElement ItemContainer { get; }

        /// <summary>
        /// Gets the element to use to represent the item being dragged in a drag adorner.
        /// </summary>
        UIElement VisualForDragAdorner { get; }
    }
}
