namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Specifies the different ways you can tell the framework how to proceed based on the status
    /// of a drag operation.
    /// </summary>
    public enum DragAction
    {
        /// <summary>
        /// Continue with the drag action.  This usually means that the mouse button is still down.
        /// </summary>
        Continue,

        /// <summary>
        /// Complete the drop action.  This is usually done when the user releases the mouse button.
        /// </summary>
        Drop,

        /// <summary>
        /// Stop the drag, not completing the drop.
        /// </summary>
        Cancel
    }
}
