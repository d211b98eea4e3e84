using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// ViewModels that want to support drag behaviors should implement this interface.
    /// </summary>
    public interface IDragSourceViewModel
    {
        /// <summary>
        /// You must implement this method to inform the framework what drag and drop
        /// effects are supported by this drag source.
        /// </summary>
        /// <returns>The drag and drop effects supported by this drag source.</returns>
        EvneVexDragDropEffects GetAllowedDragEffects();

        /// <summary>
        /// You must implement this method to inform the framework what data is associated with the drag operation.
        /// </summary>
        /// <returns>The data associated with the drag operation.</returns>
        System.Windows.IDataObject GetDragData();

        /// <summary>
        /// Provides the data associated with this drag source to be used for visualization purposes, for
        /// example in the data template for an adorner that displays while you are dragging one or more
        /// items inside of an ItemsControl.
        /// </summary>
        /// <remarks>
        /// The purpose of having a special object for visualization instead of just using the source ViewModel
        /// is that sometimes you want the drag visualization to look different than the source items.  For
        /// example, when you drag a tab off of a tab control, you usually don't want to see a duplicate of
        /// the whole tab control; in that case using something like the Name of the item would be more appropriate,
        /// or such a case when dragging a Conversation ViewModel you can't just use the conversation view model
        /// for the visualization because conversations are not currently attached to a drag behavior...you need
        /// to use a line item view model or something instead...again, this would only be used for drag visualization,
        /// not for providing the drag data.
        /// </remarks>
        object GetViewModelForDragVisualization();

        /// <summary>
        /// You must implement this method to set the cursor for the current drag state.  For example,
        /// set the newly supplied e.Effects property to Cursors.Copy when the mouse cursor is over
        /// a ViewModel that will accept a copy.
        /// </summary>
        /// <param name="e">
        /// Identifies the dragging mouse cursor state (e.Effects) and provides a	method
		/// by which to change it.
        /// </param>
        void GiveDragFeedback(EvneVexGiveFeedbackEventArgs e);

        /// <summary>
        /// If you call base.QueryContinueDrag(e), you must check e.Action after calling the base method
        /// to see if the drag and drop infrastructure has determined that a drag should be
        /// ended either because the user has released the left mouse button, or e.Action is set to
        /// DragAction.Cancel.  If you find that the Action is set to Cancel, you must
        /// call DragCancelled() and not raise a DragCopyCompleted or DragMoveCompleted event.
        /// If you don't check that the base QueryContinueDrag(e) method handles
        /// the DragAction.Cancel action appropriately, this drag source may not work
        /// well with various drag targets.
        /// </summary>
        /// <param name="e">Indicates whether to end the drag and drop operation.</param>
        void QueryContinueDrag(EvneVexQueryContinueDragEventArgs e);

        /// <summary>
        /// Raised by the infrastructure when a drag was cancelled.
        /// </summary>
        void DragCancelled();

        /// <summary>
        /// Raised by the infrastructure when a drag was completed with a valid drop
        /// target after copying completed.
        /// </summary>
        /// <remarks>
        /// If you choose to implement this function to remove the source of drag
        /// items from a before a copy, you may need to implmenet your own undo
        /// mechanism if your mouse cursor goes over a ViewModels that won't allow
        /// a drop.  In that case, just don't call base.DragMoveCompleted().
        /// </remarks>
        /// <param name="sourceItems">The source items of the drag drop event.</param>
        void DragCopyCompleted(System.Collections.IEnumerable sourceItems);

        /// <summary>
        /// Raised by the infrastructure when a drag was completed with a valid drop
        /// target after linking completed.
        /// </summary>
        /// <remarks>
        /// If you choose to implement this function to remove the source of drag
        /// items from a before a link, you may need to implmenet your own undo
        /// mechanism if your mouse cursor goes over a ViewModels that won't allow
        /// a drop.  In that case, just don't call base.DragMoveCompleted().
        /// </remarks>
        /// <param name="sourceItems">The source items of the drag drop event.</param>
        void DragLinkCompleted(System.Collections.IEnumerable sourceItems);

        /// <summary>
        /// Raised by the infrastructure when a drag was completed with a valid drop
        /// target after moving completed.
        /// </summary>
        /// <remarks>
        /// If you choose to implement this function to remove the source of drag
        /// items from a before a move, you may need to implmenet your own undo
        /// mechanism if your mouse cursor goes over a ViewModels that won't allow
        /// a drop.  In that case, just don't call base.DragMoveCompleted().
        /// </remarks>
        /// <param name="sourceItems">The source items of the drag drop event.</param>
        void DragMoveCompleted(System.Collections.IEnumerable sourceItems);
    }
}
