namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Specifies the allowed scrolling modes when a view model is the drag source.
    /// </summary>
    public enum DragDropScrollingMode
    {
        /// <summary>
        /// No scrolling is allowed.
        /// </summary>
        None,

        /// <summary>
        /// Only allow horizontal scrolling.
        /// </summary>
        HorizontalOnly,

        /// <summary>
        /// Only allow vertical scrolling.
        /// </summary>
        VerticalOnly,

        /// <summary>
        /// Allow both horizontal and vertical scrolling.
        /// </summary>
        Both,
    }
}
