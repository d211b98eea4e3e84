using EvneVex.UI.Controls;
using System.Windows;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Classes that implement this interface provide information about the drop during a drag-and-drop operation.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// Gets the drag data.
        /// </summary>
        IDataObject Data { get; }

        /// <summary>
        /// Gets or sets the text to display to indicate to the user what the drop will do.
        /// Use this to customize the text the user will see in the drag and drop visualization
        /// to indicate what the drop will do.  For example, if you are dragging items from one list
        /// to another, this text could be set to something like, "Copy to this list" or "Move to this list".
        /// </summary>
        string DestinationText { get; set; }

        /// <summary>
        /// Gets drag information.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// Gets or sets the drag effects.
        /// </summary>
        EvneVexDragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets or sets whether the drop was handled.
        /// </summary>
        bool Handled { get; set; }

        /// <summary>
        /// Gets the drop position relative to the position of the drop item.
        /// </summary>
        RelativeDropPosition RelativeDropPosition { get; }

        /// <summary>
        /// Gets the drop target item.
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// Gets the index of the drop target item.  This value is only set when the drop
        /// position indicator will be displayed on top of a ListBoxItem, GridViewRow,
        /// or some other item in a control.  The value will be set to -1 when the
        /// drop indicator position is IsHorizontalInjectionIndicator on non-empty
        /// list controls, at the start or end of the list.
        ///
        /// This value might be useful if you need to know the actual target index of the
        /// collection to which the drop will be applied when your collection is a CompositeCollection.
        /// In that case, it will not be too hard to compute where your collection will end up in
        /// the overall index of your CompositeCollection.  In more simple scenarios, simple usage
        /// of the TargetCollection would be the better option.
        /// </summary>
        int TargetItemIndex { get; }

        /// <summary>
        /// Gets the target item index to use for a target collection managed by the
        /// EvneVex MVC infrastructure.  This value can be tricky to figure out because
        /// what you are supposed to do depends on what item the user is dragging
        /// and what the target item is.  This value is defined for you in all cases.
        /// You are usually supposed to insert the item being dragged before the
        /// item specified by this index if the item specified by this index is not
        /// expanded and the item is not expanded.  However, if the item specified
        /// by this index is expanded and the PositionalDropMode is ExpandInjectionIndicator
        /// (or None and auto expand on drag hover is on), then you should insert
        /// the item being dragged into the expanded item specified by this index
        /// instead of inserting it as a peer sibling of the item specified
        /// by this index.
        /// </summary>
        /// <remarks>
        /// You should be able to insert directly into this collection without accounting
        /// for other items that are being dragged.  For example, if 3 items total are being
        /// dragged, inserting them directly into the collection using this index will insert
        /// all 3 of them at the expected location...as long as you insert them in the correct
        /// order and don't adjust the TargetItemIndexForEvneVexTreeView to account for other
        /// items being dragged (which shouldn't be done, if you follow the documented clean approach).
        /// </remarks>
        int TargetItemIndexForEvneVexTreeView { get; }
    }
}
